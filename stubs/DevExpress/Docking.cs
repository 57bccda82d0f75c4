// Stand-in for the DevExpress WinForms dock manager and dock panels, built on System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }

    public enum DockVisibility { Visible, Hidden, AutoHide }

    public class VisibilityChangedEventArgs : EventArgs
    {
        public VisibilityChangedEventArgs(DockVisibility visibility)
        {
            Visibility = visibility;
        }

        public DockVisibility Visibility { get; private set; }
    }

    public delegate void VisibilityChangedEventHandler(object sender, VisibilityChangedEventArgs e);

    /// <summary>Records the dock panels of a form; on EndInit it adds any root panel that has no parent to Form.</summary>
    public class DockManager : Component, ISupportInitialize
    {
        public DockManager()
        {
            RootPanels = new List<DockPanel>();
            TopZIndexControls = new StringCollection();
        }

        public DockManager(IContainer container) : this()
        {
            if (container != null) container.Add(this);
        }

        public ContainerControl Form { get; set; }

        public List<DockPanel> RootPanels { get; private set; }

        /// <summary>Kept only.</summary>
        public StringCollection TopZIndexControls { get; private set; }

        public void BeginInit() { }

        public void EndInit()
        {
            if (Form == null) return;
            foreach (DockPanel panel in RootPanels)
            {
                if (panel.Parent == null) Form.Controls.Add(panel);
            }
        }
    }

    public class DockPanelOptions
    {
        public DockPanelOptions()
        {
            ShowCloseButton = true;
        }

        /// <summary>Kept only: the caption has no buttons.</summary>
        public bool ShowCloseButton { get; set; }
    }

    /// <summary>
    /// A Panel docked to an edge with its Text as a caption strip at the top. Visibility Visible and AutoHide
    /// show it (AutoHide does not collapse it), Hidden hides it; each change raises VisibilityChanged.
    /// </summary>
    public class DockPanel : Panel
    {
        private const int CaptionHeight = 20;
        private DockingStyle _dock = DockingStyle.Float;
        private DockVisibility _visibility = DockVisibility.Visible;

        public DockPanel()
        {
            Options = new DockPanelOptions();
            Padding = new Padding(0, CaptionHeight, 0, 0);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public new DockingStyle Dock
        {
            get { return _dock; }
            set
            {
                _dock = value;
                switch (value)
                {
                    case DockingStyle.Top: base.Dock = DockStyle.Top; break;
                    case DockingStyle.Bottom: base.Dock = DockStyle.Bottom; break;
                    case DockingStyle.Left: base.Dock = DockStyle.Left; break;
                    case DockingStyle.Right: base.Dock = DockStyle.Right; break;
                    case DockingStyle.Fill: base.Dock = DockStyle.Fill; break;
                    default: base.Dock = DockStyle.None; break;
                }
            }
        }

        public Guid ID { get; set; }

        public DockPanelOptions Options { get; private set; }

        public Size OriginalSize { get; set; }

        public DockVisibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility == value) return;
                _visibility = value;
                Visible = value != DockVisibility.Hidden;
                var handler = VisibilityChanged;
                if (handler != null) handler(this, new VisibilityChangedEventArgs(value));
            }
        }

        public event VisibilityChangedEventHandler VisibilityChanged;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var caption = new Rectangle(0, 0, Width, CaptionHeight);
            e.Graphics.FillRectangle(SystemBrushes.ControlLight, caption);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(4, 0, Width - 8, CaptionHeight), SystemColors.ControlText,
                TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>The content area of a DockPanel: a Panel that fills the panel below its caption.</summary>
    public class ControlContainer : Panel
    {
        public ControlContainer()
        {
            base.Dock = DockStyle.Fill;
        }
    }
}
