// Stand-in for the DevExpress WinForms forms, labels, buttons, panels, list box and message box, built on System.Windows.Forms.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// This is a plain Form: no skin or look-and-feel is applied, unlike the library's XtraForm.
    /// </summary>
    public class XtraForm : Form
    {
    }

    public enum NavigatorButtonsTextLocation { None, Center, Begin, End }

    /// <summary>Shows a standard MessageBox.</summary>
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text)
        {
            return ShowCore(null, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string text, string caption)
        {
            return ShowCore(null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return ShowCore(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowCore(null, text, caption, buttons, icon);
        }

        private static DialogResult ShowCore(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return owner == null
                ? MessageBox.Show(text, caption, buttons, icon)
                : MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }

    /// <summary>The one ToolTip component behind the ToolTip properties and the grid's error hints.</summary>
    internal static class ToolTips
    {
        internal static readonly ToolTip Shared = new ToolTip();
    }

    /// <summary>A Label that paints its text with the Appearance settings (word wrap, alignment, colours).</summary>
    public class LabelControl : Label
    {
        public LabelControl()
        {
            Appearance = new AppearanceObject();
            Appearance.Changed += delegate
            {
                if (!Appearance.ForeColor.IsEmpty) ForeColor = Appearance.ForeColor;
                if (!Appearance.BackColor.IsEmpty) BackColor = Appearance.BackColor;
                Invalidate();
            };
        }

        public AppearanceObject Appearance { get; private set; }

        /// <summary>
        /// base.OnPaint is not called, so handlers attached to this label's Paint event are never
        /// raised, unlike the library's LabelControl.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            TextFormatFlags flags = Appearance.TextOptions.WordWrap == WordWrap.Wrap ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine;
            switch (Appearance.TextOptions.HAlignment)
            {
                case HorzAlignment.Center: flags |= TextFormatFlags.HorizontalCenter; break;
                case HorzAlignment.Far: flags |= TextFormatFlags.Right; break;
            }
            if (AutoEllipsis) flags |= TextFormatFlags.EndEllipsis;
            if (!UseMnemonic) flags |= TextFormatFlags.NoPrefix;
            var bounds = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
            TextRenderer.DrawText(e.Graphics, Text, Font, bounds, Enabled ? ForeColor : SystemColors.GrayText, flags);
        }
    }

    public class SimpleButton : Button
    {
        private string _toolTip;

        /// <summary>Shown by the shared ToolTip component when the pointer rests on the button.</summary>
        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                _toolTip = value;
                ToolTips.Shared.SetToolTip(this, value);
            }
        }
    }

    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        private BorderStyles _borderStyle;

        public PanelControl()
        {
            BorderStyle = BorderStyles.Default;
        }

        public new BorderStyles BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                _borderStyle = value;
                // NoBorder removes the border. Every other style, Default included, gives the same
                // single-line border, where the library draws each style in its own way.
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class XtraScrollableControl : Panel
    {
        public XtraScrollableControl()
        {
            AutoScroll = true;
        }
    }

    /// <summary>
    /// A link: Text is the target (opened on click), Properties.Caption the text shown (Text when there is no caption).
    /// </summary>
    public class HyperLinkEdit : Control
    {
        /// <summary>
        /// Built on Control rather than on an editor, so unlike the library's HyperLinkEdit it has
        /// no caret and the link text cannot be edited in place.
        /// </summary>
        public HyperLinkEdit()
        {
            Properties = new RepositoryItemHyperLinkEdit();
            Properties.Changed += delegate
            {
                if (!Properties.Appearance.BackColor.IsEmpty) BackColor = Properties.Appearance.BackColor;
                Invalidate();
            };
            Cursor = Cursors.Hand;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        public RepositoryItemHyperLinkEdit Properties { get; private set; }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string shown = string.IsNullOrEmpty(Properties.Caption) ? Text : Properties.Caption;
            using (var font = new Font(Font, FontStyle.Underline))
            {
                TextRenderer.DrawText(e.Graphics, shown, font, ClientRectangle, Enabled ? Color.Blue : SystemColors.GrayText,
                    TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            if (Properties.BorderStyle != BorderStyles.NoBorder)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (string.IsNullOrEmpty(Text)) return;
            try
            {
                Process.Start(Text);
            }
            catch (Exception)
            {
                // No browser: the click does nothing.
            }
        }
    }
}
