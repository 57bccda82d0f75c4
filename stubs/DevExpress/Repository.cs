// Stand-in for the DevExpress WinForms repository items (editor settings and events), built on System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// Settings and events of an editor. A standalone editor owns one and applies it whenever it changes;
    /// a grid column's item is copied (settings and handlers) into the editor the grid opens over a cell,
    /// and the events are raised with that editor as sender.
    /// </summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private bool _readOnly;

        public RepositoryItem()
        {
            Appearance = new AppearanceObject();
            Appearance.Changed += delegate { OnChanged(); };
        }

        public string Name { get; set; }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; OnChanged(); }
        }

        public AppearanceObject Appearance { get; private set; }

        public event EventHandler Enter;
        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public event CustomDisplayTextEventHandler CustomDisplayText;

        internal event EventHandler Changed;

        /// <summary>
        /// Empty in this stub, so nothing is deferred: each setter raises Changed at once. The
        /// library instead holds updates made between BeginInit and EndInit until EndInit.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        internal void OnChanged()
        {
            var handler = Changed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        internal virtual Control CreateEditor()
        {
            return new TextEdit();
        }

        internal virtual void Assign(RepositoryItem source)
        {
            Name = source.Name;
            _readOnly = source._readOnly;
            Enter = source.Enter;
            EditValueChanged = source.EditValueChanged;
            EditValueChanging = source.EditValueChanging;
            CustomDisplayText = source.CustomDisplayText;
            Appearance.Assign(source.Appearance);
        }

        internal void RaiseEnter(object editor)
        {
            var handler = Enter;
            if (handler != null) handler(editor, EventArgs.Empty);
        }

        internal void RaiseEditValueChanging(object editor, ChangingEventArgs e)
        {
            var handler = EditValueChanging;
            if (handler != null) handler(editor, e);
        }

        internal void RaiseEditValueChanged(object editor)
        {
            var handler = EditValueChanged;
            if (handler != null) handler(editor, EventArgs.Empty);
        }

        /// <summary>The value's text, as CustomDisplayText makes it.</summary>
        internal string GetDisplayText(object sender, object value)
        {
            // This stub has no DisplayFormat, so the text is the value converted in the current
            // culture before CustomDisplayText runs. The library's item formats it by its
            // DisplayFormat first.
            string text = value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
            var handler = CustomDisplayText;
            if (handler == null) return text;
            var e = new CustomDisplayTextEventArgs(value, text);
            handler(sender, e);
            return e.DisplayText ?? string.Empty;
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private int _maxLength;

        public RepositoryItemTextEdit()
        {
            Mask = new MaskProperties();
        }

        public int MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; OnChanged(); }
        }

        public MaskProperties Mask { get; private set; }

        internal override void Assign(RepositoryItem source)
        {
            var s = source as RepositoryItemTextEdit;
            if (s != null)
            {
                _maxLength = s._maxLength;
                Mask.EditMask = s.Mask.EditMask;
            }
            base.Assign(source);
        }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private TextEditStyles _textEditStyle;

        public RepositoryItemButtonEdit()
        {
            Buttons = new List<EditorButton> { new EditorButton() };
        }

        /// <summary>
        /// This is a plain List rather than the library's EditorButtonCollection. Adding or
        /// removing a button raises no Changed event, so an editor that owns this item is not
        /// refreshed.
        /// </summary>
        public List<EditorButton> Buttons { get; private set; }

        public TextEditStyles TextEditStyle
        {
            get { return _textEditStyle; }
            set { _textEditStyle = value; OnChanged(); }
        }

        public event ButtonPressedEventHandler ButtonClick;

        internal override Control CreateEditor()
        {
            return new ButtonEdit();
        }

        internal override void Assign(RepositoryItem source)
        {
            var s = source as RepositoryItemButtonEdit;
            if (s != null)
            {
                _textEditStyle = s._textEditStyle;
                Buttons.Clear();
                Buttons.AddRange(s.Buttons);
                ButtonClick = s.ButtonClick;
            }
            base.Assign(source);
            OnChanged();
        }

        internal void RaiseButtonClick(object editor, ButtonPressedEventArgs e)
        {
            var handler = ButtonClick;
            if (handler != null) handler(editor, e);
        }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public RepositoryItemComboBox()
        {
            Items = new ComboBoxItemCollection();
        }

        public ComboBoxItemCollection Items { get; private set; }

        public ShowDropDown ShowDropDown { get; set; }

        internal override Control CreateEditor()
        {
            return new ComboBoxEdit();
        }

        internal override void Assign(RepositoryItem source)
        {
            var s = source as RepositoryItemComboBox;
            if (s != null)
            {
                ShowDropDown = s.ShowDropDown;
                Items.Assign(s.Items);
            }
            base.Assign(source);
        }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private decimal _minValue, _maxValue;

        public RepositoryItemSpinEdit()
        {
            IsFloatValue = true;
        }

        /// <summary>Kept only: the spin edit shows whole numbers.</summary>
        public bool IsFloatValue { get; set; }

        public decimal MinValue
        {
            get { return _minValue; }
            set { _minValue = value; OnChanged(); }
        }

        public decimal MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; OnChanged(); }
        }

        internal override Control CreateEditor()
        {
            return new SpinEdit();
        }

        internal override void Assign(RepositoryItem source)
        {
            var s = source as RepositoryItemSpinEdit;
            if (s != null)
            {
                IsFloatValue = s.IsFloatValue;
                _minValue = s._minValue;
                _maxValue = s._maxValue;
            }
            base.Assign(source);
        }
    }

    public class RepositoryItemHyperLinkEdit : RepositoryItemButtonEdit
    {
        private string _caption;
        private BorderStyles _borderStyle;

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; OnChanged(); }
        }

        public BorderStyles BorderStyle
        {
            get { return _borderStyle; }
            set { _borderStyle = value; OnChanged(); }
        }
    }

    public class RepositoryItemGridLookUpEdit : RepositoryItemButtonEdit
    {
        public GridView View { get; set; }
    }
}
