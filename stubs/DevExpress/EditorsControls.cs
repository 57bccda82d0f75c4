// Stand-in for the DevExpress WinForms editor helper types (buttons, item lists, event arguments), built on System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// Only four ButtonPredefines values are defined in this stub. DevExpress has many more, among
    /// them Close, Plus and Minus.
    /// </summary>
    public enum ButtonPredefines { Glyph, Ellipsis, DropDown, Combo }

    public enum BorderStyles { Default, NoBorder, Simple }

    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public enum ShowDropDown { Single, Double, Never }

    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis)
        {
        }

        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; set; }
    }

    /// <summary>The items of a combo box; the owning ComboBoxEdit shows them.</summary>
    public class ComboBoxItemCollection : IEnumerable
    {
        private readonly List<object> _items = new List<object>();

        internal event EventHandler Changed;

        public int Count
        {
            get { return _items.Count; }
        }

        public object this[int index]
        {
            get { return _items[index]; }
        }

        public int Add(object item)
        {
            _items.Add(item);
            OnChanged();
            return _items.Count - 1;
        }

        public void Insert(int index, object item)
        {
            _items.Insert(index, item);
            OnChanged();
        }

        public void AddRange(object[] items)
        {
            _items.AddRange(items);
            OnChanged();
        }

        public void AddRange(ICollection items)
        {
            foreach (object item in items) _items.Add(item);
            OnChanged();
        }

        public void Clear()
        {
            _items.Clear();
            OnChanged();
        }

        public bool Contains(object item)
        {
            return _items.Contains(item);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal void Assign(ComboBoxItemCollection source)
        {
            _items.Clear();
            _items.AddRange(source._items);
            OnChanged();
        }

        private void OnChanged()
        {
            var handler = Changed;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; set; }
    }

    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    public class CustomDisplayTextEventArgs : EventArgs
    {
        public CustomDisplayTextEventArgs(object value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }

        public object Value { get; private set; }
        public string DisplayText { get; set; }
    }

    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button)
        {
            Button = button;
        }

        public EditorButton Button { get; private set; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class BaseContainerValidateEditorEventArgs : EventArgs
    {
        public BaseContainerValidateEditorEventArgs(object value)
        {
            Value = value;
            Valid = true;
        }

        public object Value { get; set; }
        public string ErrorText { get; set; }
        public bool Valid { get; set; }
    }

    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType { None, Default, Information, Warning, Critical }
}

namespace DevExpress.XtraEditors.Mask
{
    public class MaskProperties
    {
        /// <summary>Kept only; the editors do not enforce masks.</summary>
        public string EditMask { get; set; }
    }
}
