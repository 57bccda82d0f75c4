// Stand-in for the DevExpress WinForms editors (text, button, combo box and spin edits), built on System.Windows.Forms.
using System;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>What the grid needs from an editor it places over a cell.</summary>
    internal interface IInPlaceEditor
    {
        /// <summary>The editor's own Properties (a copy of the column's repository item).</summary>
        RepositoryItem Item { get; }
        /// <summary>The value the editor holds (after EditValueChanging).</summary>
        object EditValue { get; }
        /// <summary>Shows a value without raising any event.</summary>
        void Load(object value);
        /// <summary>Changes the value as the user would (EditValueChanging, EditValueChanged).</summary>
        void ChangeByUser(object value);
        event EventHandler UserChanged;
        bool InPlace { get; set; }
    }

    /// <summary>
    /// The edit value of an editor: every change the control reports goes through the repository item's
    /// EditValueChanging (sender = the editor; Cancel restores the old value, a replaced NewValue is kept)
    /// and then EditValueChanged.
    /// </summary>
    internal sealed class EditValueCore
    {
        private readonly Control _owner;
        private readonly Func<RepositoryItem> _item;
        private readonly Action<object> _show;
        private int _generation;

        internal int Loading;
        internal object Value;
        internal bool InPlace;
        internal event EventHandler UserChanged;

        internal EditValueCore(Control owner, Func<RepositoryItem> item, Action<object> show)
        {
            _owner = owner;
            _item = item;
            _show = show;
        }

        internal void Load(object value)
        {
            _generation++;
            Value = value;
            Show(value);
        }

        internal void Show(object value)
        {
            Loading++;
            try { _show(value); }
            finally { Loading--; }
        }

        /// <summary>Runs a change reported by the control; false when it was refused.</summary>
        internal bool Change(object newValue)
        {
            if (Loading > 0) return false;
            int generation = _generation;
            var e = new ChangingEventArgs(Value, newValue);
            _item().RaiseEditValueChanging(_owner, e);
            // A handler that reloaded the editor (e.g. RefreshEditor(true)) has settled the value itself.
            if (generation != _generation) return false;
            if (e.Cancel)
            {
                Show(Value);
                return false;
            }
            Value = e.NewValue;
            if (!Equals(e.NewValue, newValue)) Show(Value);
            _item().RaiseEditValueChanged(_owner);
            var handler = UserChanged;
            if (handler != null) handler(_owner, EventArgs.Empty);
            return true;
        }

        internal static string ToText(object value)
        {
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class TextEdit : TextBox, IInPlaceEditor
    {
        private readonly RepositoryItemTextEdit _properties;
        internal readonly EditValueCore Core;

        public TextEdit() : this(new RepositoryItemTextEdit())
        {
        }

        internal TextEdit(RepositoryItemTextEdit properties)
        {
            _properties = properties;
            Core = new EditValueCore(this, () => _properties, v => Text = EditValueCore.ToText(v));
            Core.Value = string.Empty;
            _properties.Changed += delegate { ApplyProperties(); };
            ApplyProperties();
        }

        public RepositoryItemTextEdit Properties
        {
            get { return _properties; }
        }

        internal virtual void ApplyProperties()
        {
            ReadOnly = _properties.ReadOnly;
            // A MaxLength of 0 falls back here to the TextBox default of 32767 characters, while
            // in DevExpress a MaxLength of 0 means the text has no length limit.
            MaxLength = _properties.MaxLength > 0 ? _properties.MaxLength : 32767;
            if (!_properties.Appearance.ForeColor.IsEmpty) ForeColor = _properties.Appearance.ForeColor;
            if (!_properties.Appearance.BackColor.IsEmpty) BackColor = _properties.Appearance.BackColor;
            TextAlign = _properties.Appearance.HorizontalAlignment;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            Core.Change(Text);
            base.OnTextChanged(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (!Core.InPlace) _properties.RaiseEnter(this);
        }

        RepositoryItem IInPlaceEditor.Item { get { return _properties; } }
        object IInPlaceEditor.EditValue { get { return Core.Value; } }
        void IInPlaceEditor.Load(object value) { Core.Load(value); }
        void IInPlaceEditor.ChangeByUser(object value) { Text = EditValueCore.ToText(value); }
        event EventHandler IInPlaceEditor.UserChanged { add { Core.UserChanged += value; } remove { Core.UserChanged -= value; } }
        bool IInPlaceEditor.InPlace { get { return Core.InPlace; } set { Core.InPlace = value; } }
    }

    /// <summary>A TextEdit with one button on its right edge that raises Properties.ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        private readonly Button _button;

        public ButtonEdit() : this(new RepositoryItemButtonEdit())
        {
        }

        internal ButtonEdit(RepositoryItemButtonEdit properties) : base(properties)
        {
            // Only one button is ever built. Its click passes only the first entry of
            // Properties.Buttons, and its caption follows only that entry's Kind. A DevExpress
            // ButtonEdit draws one button for each entry in Properties.Buttons.
            _button = new EditorButtonControl { Dock = DockStyle.Right, Width = 22, Cursor = Cursors.Default };
            _button.Click += delegate { PerformClick(Properties.Buttons.Count > 0 ? Properties.Buttons[0] : null); };
            Controls.Add(_button);
            ApplyProperties();
        }

        public new RepositoryItemButtonEdit Properties
        {
            get { return (RepositoryItemButtonEdit)base.Properties; }
        }

        /// <summary>Raises Properties.ButtonClick as a press of the button would.</summary>
        public void PerformClick(EditorButton button)
        {
            Properties.RaiseButtonClick(this, new ButtonPressedEventArgs(button));
        }

        internal override void ApplyProperties()
        {
            base.ApplyProperties();
            // DisableTextEditor and HideTextEditor both just make the text box read-only here, so
            // the text stays visible. In DevExpress, HideTextEditor hides the text area and shows
            // only the buttons.
            if (Properties.TextEditStyle != TextEditStyles.Standard) ReadOnly = true;
            if (_button != null)
            {
                bool ellipsis = Properties.Buttons.Count == 0 || Properties.Buttons[0].Kind == ButtonPredefines.Ellipsis;
                _button.Text = ellipsis ? "..." : "v";
            }
        }

        /// <summary>The button is a child of the editor, so pressing it does not leave the editor.</summary>
        private sealed class EditorButtonControl : Button
        {
            public EditorButtonControl()
            {
                TabStop = false;
            }
        }
    }

    /// <summary>
    /// A ComboBox whose list is Properties.Items (kept in step with it). SelectedIndexChanged is raised when
    /// the selection changes by the user or by code, never while the item list is being rebuilt; clearing
    /// the items drops the selection silently.
    /// </summary>
    public class ComboBoxEdit : ComboBox, IInPlaceEditor
    {
        private readonly RepositoryItemComboBox _properties = new RepositoryItemComboBox();
        private readonly EditValueCore _core;
        private int _lastIndex = -1;

        public ComboBoxEdit()
        {
            _core = new EditValueCore(this, () => _properties, ShowValue);
            _properties.Changed += delegate { ApplyProperties(); };
            _properties.Items.Changed += delegate { SyncItems(); };
            ApplyProperties();
        }

        public RepositoryItemComboBox Properties
        {
            get { return _properties; }
        }

        public new event EventHandler SelectedIndexChanged;

        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set
            {
                int index = value == null ? -1 : base.Items.IndexOf(value);
                if (index >= 0 || value == null) SelectedIndex = index;
            }
        }

        private void ApplyProperties()
        {
            DropDownStyle = _properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            // Properties.ReadOnly takes effect only while the editor is in place. A standalone
            // combo box still lets the user change the selection, unlike a DevExpress ComboBoxEdit
            // with ReadOnly set, which refuses changes.
            if (_core.InPlace) Enabled = !_properties.ReadOnly;
            if (!_properties.Appearance.ForeColor.IsEmpty) ForeColor = _properties.Appearance.ForeColor;
            if (!_properties.Appearance.BackColor.IsEmpty) BackColor = _properties.Appearance.BackColor;
        }

        private void SyncItems()
        {
            _core.Loading++;
            try
            {
                BeginUpdate();
                base.Items.Clear();
                foreach (object item in _properties.Items) base.Items.Add(item);
                EndUpdate();
                if (_core.InPlace)
                {
                    ShowValue(_core.Value);
                }
                else
                {
                    int index = _core.Value == null ? -1 : base.Items.IndexOf(_core.Value);
                    base.SelectedIndex = index;
                    if (index < 0) _core.Value = null;
                    _lastIndex = index;
                }
            }
            finally
            {
                _core.Loading--;
            }
        }

        /// <summary>Selects the item equal to the value, else the item whose text is the value's display text.</summary>
        private void ShowValue(object value)
        {
            int index = value == null ? -1 : base.Items.IndexOf(value);
            if (index < 0 && value != null)
            {
                string text = _properties.GetDisplayText(this, value);
                for (int i = 0; i < base.Items.Count && index < 0; i++)
                {
                    if (EditValueCore.ToText(base.Items[i]) == text) index = i;
                }
            }
            base.SelectedIndex = index;
            _lastIndex = index;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (_core.Loading > 0) return;
            int index = base.SelectedIndex;
            if (index == _lastIndex) return;
            if (!_core.Change(index >= 0 ? base.Items[index] : null)) return;
            _lastIndex = base.SelectedIndex;
            var handler = SelectedIndexChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (!_core.InPlace) _properties.RaiseEnter(this);
        }

        RepositoryItem IInPlaceEditor.Item { get { return _properties; } }
        object IInPlaceEditor.EditValue { get { return _core.Value; } }
        void IInPlaceEditor.Load(object value) { _core.Load(value); }

        void IInPlaceEditor.ChangeByUser(object value)
        {
            int index = value == null ? -1 : base.Items.IndexOf(value);
            if (index >= 0) SelectedIndex = index;
            else if (_core.Change(value)) _lastIndex = base.SelectedIndex;
        }

        event EventHandler IInPlaceEditor.UserChanged { add { _core.UserChanged += value; } remove { _core.UserChanged -= value; } }

        bool IInPlaceEditor.InPlace
        {
            get { return _core.InPlace; }
            set { _core.InPlace = value; ApplyProperties(); }
        }
    }

    /// <summary>
    /// A NumericUpDown limited by Properties.MinValue / MaxValue (both 0: no limit). ReadOnly also stops the
    /// spin buttons. Value is decimal.
    /// </summary>
    public class SpinEdit : NumericUpDown, IInPlaceEditor
    {
        private readonly RepositoryItemSpinEdit _properties = new RepositoryItemSpinEdit();
        private readonly EditValueCore _core;

        public SpinEdit()
        {
            _core = new EditValueCore(this, () => _properties, v => Value = Clamp(ToDecimal(v)));
            _properties.Changed += delegate { ApplyProperties(); };
            ApplyProperties();
        }

        public RepositoryItemSpinEdit Properties
        {
            get { return _properties; }
        }

        private void ApplyProperties()
        {
            _core.Loading++;
            try
            {
                decimal min = _properties.MinValue, max = _properties.MaxValue;
                if (min == 0 && max == 0)
                {
                    min = decimal.MinValue;
                    max = decimal.MaxValue;
                }
                else if (max < min)
                {
                    max = min;
                }
                Minimum = decimal.MinValue;
                Maximum = max;
                Minimum = min;
                // Values are always shown with no decimal places in this stub, whereas a
                // DevExpress SpinEdit accepts fractional values by default.
                DecimalPlaces = 0;
                ReadOnly = _properties.ReadOnly;
                TextAlign = _properties.Appearance.HorizontalAlignment;
                if (!_properties.Appearance.ForeColor.IsEmpty) ForeColor = _properties.Appearance.ForeColor;
                if (!_properties.Appearance.BackColor.IsEmpty) BackColor = _properties.Appearance.BackColor;
            }
            finally
            {
                _core.Loading--;
            }
            // A standalone spin edit's value follows the clamping; an in-place one keeps the cell's value until edited.
            if (!_core.InPlace) _core.Value = Value;
        }

        private decimal Clamp(decimal value)
        {
            return Math.Max(Minimum, Math.Min(Maximum, value));
        }

        private static decimal ToDecimal(object value)
        {
            return value == null || value is DBNull ? 0m : Convert.ToDecimal(value, CultureInfo.CurrentCulture);
        }

        protected override void OnValueChanged(EventArgs e)
        {
            _core.Change(Value);
            base.OnValueChanged(e);
        }

        public override void UpButton()
        {
            if (!_properties.ReadOnly) base.UpButton();
        }

        public override void DownButton()
        {
            if (!_properties.ReadOnly) base.DownButton();
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (!_core.InPlace) _properties.RaiseEnter(this);
        }

        RepositoryItem IInPlaceEditor.Item { get { return _properties; } }

        object IInPlaceEditor.EditValue
        {
            get
            {
                // Typed text becomes the value first.
                ValidateEditText();
                return _core.Value;
            }
        }

        void IInPlaceEditor.Load(object value) { _core.Load(value); }
        void IInPlaceEditor.ChangeByUser(object value) { Value = Clamp(ToDecimal(value)); }
        event EventHandler IInPlaceEditor.UserChanged { add { _core.UserChanged += value; } remove { _core.UserChanged -= value; } }
        bool IInPlaceEditor.InPlace { get { return _core.InPlace; } set { _core.InPlace = value; } }
    }
}
