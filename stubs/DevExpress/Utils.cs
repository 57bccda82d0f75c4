// Stand-in for the DevExpress WinForms appearance types (DevExpress.Utils), built on System.Windows.Forms.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum WordWrap { Default, Wrap, NoWrap }

    public enum HorzAlignment { Default, Near, Center, Far }

    public enum DefaultBoolean { True, False, Default }

    /// <summary>
    /// Colours and text options of a control, an editor or a grid cell. Empty colours are not applied;
    /// the owner applies the settings whenever one of them changes.
    /// </summary>
    public class AppearanceObject
    {
        private Color _foreColor = Color.Empty;
        private Color _backColor = Color.Empty;

        public AppearanceObject()
        {
            TextOptions = new TextOptions(this);
            Options = new AppearanceOptions();
        }

        internal event EventHandler Changed;

        public Color ForeColor
        {
            get { return _foreColor; }
            // Setting a colour here leaves Options.UseForeColor and UseBackColor as they were,
            // whereas the library turns the matching Use flag on.
            set { _foreColor = value; OnChanged(); }
        }

        public Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; OnChanged(); }
        }

        public TextOptions TextOptions { get; private set; }

        public AppearanceOptions Options { get; private set; }

        internal HorizontalAlignment HorizontalAlignment
        {
            get
            {
                switch (TextOptions.HAlignment)
                {
                    case HorzAlignment.Center: return HorizontalAlignment.Center;
                    case HorzAlignment.Far: return HorizontalAlignment.Right;
                    default: return HorizontalAlignment.Left;
                }
            }
        }

        internal void OnChanged()
        {
            var handler = Changed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        internal void Assign(AppearanceObject source)
        {
            _foreColor = source._foreColor;
            _backColor = source._backColor;
            TextOptions.Assign(source.TextOptions);
            Options.UseBackColor = source.Options.UseBackColor;
            Options.UseForeColor = source.Options.UseForeColor;
            Options.UseTextOptions = source.Options.UseTextOptions;
            OnChanged();
        }
    }

    public class TextOptions
    {
        private readonly AppearanceObject _owner;
        private WordWrap _wordWrap;
        private HorzAlignment _hAlignment;

        internal TextOptions(AppearanceObject owner)
        {
            _owner = owner;
        }

        public WordWrap WordWrap
        {
            get { return _wordWrap; }
            set { _wordWrap = value; _owner.OnChanged(); }
        }

        public HorzAlignment HAlignment
        {
            get { return _hAlignment; }
            set { _hAlignment = value; _owner.OnChanged(); }
        }

        internal void Assign(TextOptions source)
        {
            _wordWrap = source._wordWrap;
            _hAlignment = source._hAlignment;
        }
    }

    /// <summary>The Use* flags are kept; a non-empty colour or a non-default option applies without them.</summary>
    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseTextOptions { get; set; }
    }
}
