// Stand-in for the DevExpress WinForms grid views (rows, focus, in-place editing, events), built on System.Windows.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component, ISupportInitialize
    {
        public GridControl GridControl { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// BeginInit and EndInit do nothing in this stub, so changes made between them take effect
        /// at once; in DevExpress, BeginInit holds back the view's layout updates until EndInit.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>
    /// Rows and columns of the grid's data source. A row handle is the row's index in the data source list
    /// (DataTable rows in order, or list items); the rows shown are those CustomRowFilter keeps.
    /// Editing: a click on a cell (or F2 / Enter) raises ShowingEditor; unless cancelled, an editor made from
    /// the column's ColumnEdit (a TextEdit when none; a bool cell without ColumnEdit toggles at once) is placed
    /// over the cell, loaded with the cell value, and the item's Enter is raised. Each change in the editor
    /// raises the item's EditValueChanging and EditValueChanged (sender = editor). When the editor closes
    /// (Enter, focus leaving it, another cell chosen, CloseEditor) after a change: ValidatingEditor
    /// (Valid false keeps the editor open and shows ErrorText), the value is written to the row, the editor
    /// closes and CellValueChanged is raised. Escape or HideEditor closes it without writing.
    /// </summary>
    public class ColumnView : BaseView
    {
        private const int Invalid = int.MinValue;

        private IList _list;
        private PropertyDescriptorCollection _itemProperties;
        /// <summary>
        /// Row handles here are data source indices in list order, and filtering only drops some of
        /// them. In DevExpress, a data row's handle is its position in the view after sorting and
        /// filtering, and GetDataSourceRowIndex maps it back to the list index.
        /// </summary>
        private readonly List<int> _rows = new List<int>();
        private int _focusedHandle = Invalid;
        private GridColumn _focusedColumn;
        private int _syncing;

        private Control _editor;
        private IInPlaceEditor _activeEditor;
        private int _editHandle;
        private GridColumn _editColumn;
        private bool _modified, _closing;

        public ColumnView()
        {
            Columns = new GridColumnCollection(this);
        }

        public GridColumnCollection Columns { get; private set; }

        public event CancelEventHandler ShowingEditor;
        public event CellValueChangedEventHandler CellValueChanged;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event RowFilterEventHandler CustomRowFilter;

        private DataGridView Cells
        {
            get
            {
                var grid = GridControl;
                return grid != null && grid.MainView == this ? grid.Cells : null;
            }
        }

        private IEnumerable<GridColumn> VisibleColumns
        {
            get { return Columns.Where(c => c.VisibleIndex >= 0).OrderBy(c => c.VisibleIndex); }
        }

        #region Rows and values

        public int FocusedRowHandle
        {
            get { return _focusedHandle; }
            set
            {
                if (!TryCloseEditor() || !_rows.Contains(value)) return;
                SetFocusedHandle(value);
                SyncCurrentCell();
            }
        }

        public GridColumn FocusedColumn
        {
            get { return _focusedColumn ?? VisibleColumns.FirstOrDefault(); }
            set
            {
                if (!TryCloseEditor()) return;
                _focusedColumn = value;
                SyncCurrentCell();
            }
        }

        /// <summary>The row object: a DataRowView for a DataTable, else the list item; null for an invalid handle.</summary>
        public object GetRow(int rowHandle)
        {
            return _list != null && rowHandle >= 0 && rowHandle < _list.Count ? _list[rowHandle] : null;
        }

        public DataRow GetDataRow(int rowHandle)
        {
            var view = GetRow(rowHandle) as DataRowView;
            return view == null ? null : view.Row;
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            object row = GetRow(rowHandle);
            if (row == null || fieldName == null) return null;
            var view = row as DataRowView;
            if (view != null) return view.Row.Table.Columns.Contains(fieldName) ? view.Row[fieldName] : null;
            PropertyDescriptor property = TypeDescriptor.GetProperties(row).Find(fieldName, false);
            return property == null ? null : property.GetValue(row);
        }

        public object GetFocusedRowCellValue(string fieldName)
        {
            return GetRowCellValue(FocusedRowHandle, fieldName);
        }

        /// <summary>Writes the value (converted to the field's type) and raises CellValueChanged.</summary>
        public void SetRowCellValue(int rowHandle, string fieldName, object value)
        {
            if (GetRow(rowHandle) == null) return;
            WriteCell(rowHandle, fieldName, value);
            if (_editor != null && !_modified && _editHandle == rowHandle && _editColumn.FieldName == fieldName)
                _activeEditor.Load(GetRowCellValue(rowHandle, fieldName));
            GridColumn column = Columns[fieldName];
            if (column != null) RaiseCellValueChanged(rowHandle, column, value);
            InvalidateCells();
        }

        public void SetFocusedRowCellValue(string fieldName, object value)
        {
            SetRowCellValue(FocusedRowHandle, fieldName, value);
        }

        /// <summary>Reads the data source again, applies CustomRowFilter and repaints.</summary>
        public void RefreshData()
        {
            _rows.Clear();
            int count = _list == null ? 0 : _list.Count;
            for (int i = 0; i < count; i++)
            {
                var e = new RowFilterEventArgs(i);
                var handler = CustomRowFilter;
                if (handler != null) handler(this, e);
                if (!e.Handled || e.Visible) _rows.Add(i);
            }
            if (_editor != null && !_rows.Contains(_editHandle)) HideEditor();
            UpdateRowCount();
            SetFocusedHandle(_rows.Contains(_focusedHandle) ? _focusedHandle : (_rows.Count > 0 ? _rows[0] : Invalid));
            SyncCurrentCell();
            InvalidateCells();
            PlaceEditor();
        }

        public void RefreshRow(int rowHandle)
        {
            var cells = Cells;
            int index = _rows.IndexOf(rowHandle);
            if (cells != null && index >= 0 && index < cells.RowCount) cells.InvalidateRow(index);
        }

        #endregion

        #region Editing

        /// <summary>The editor open over the focused cell (TextEdit, ButtonEdit, ComboBoxEdit or SpinEdit), or null.</summary>
        public Control ActiveEditor
        {
            get { return _editor; }
        }

        /// <summary>The open editor's value; setting it changes the editor as the user would (ignored when read-only).</summary>
        public object EditingValue
        {
            get { return _activeEditor == null ? null : _activeEditor.EditValue; }
            set { if (_activeEditor != null && !_activeEditor.Item.ReadOnly) _activeEditor.ChangeByUser(value); }
        }

        /// <summary>Opens the editor on the focused cell (see the class summary).</summary>
        public void ShowEditor()
        {
            if (_editor != null) return;
            GridColumn column = FocusedColumn;
            int handle = FocusedRowHandle;
            if (column == null || GetRow(handle) == null || !column.OptionsColumn.AllowEdit) return;
            var showing = new CancelEventArgs();
            var handler = ShowingEditor;
            if (handler != null) handler(this, showing);
            if (showing.Cancel) return;

            object value = GetRowCellValue(handle, column.FieldName);
            RepositoryItem item = column.ColumnEdit;
            // A bool column without ColumnEdit gets no in-place editor in this stub: the cell
            // flips at once through ValidatingEditor, and no editor Enter, EditValueChanging or
            // EditValueChanged is raised. DevExpress opens a check editor in such a cell.
            if (item == null && FieldType(column.FieldName) == typeof(bool))
            {
                if (column.OptionsColumn.ReadOnly) return;
                object toggled = !(value is bool && (bool)value);
                if (ValidateAndWrite(handle, column, ref toggled, GridControl)) RaiseCellValueChanged(handle, column, toggled);
                return;
            }

            Control editor = (item ?? new RepositoryItemTextEdit()).CreateEditor();
            var inPlace = (IInPlaceEditor)editor;
            inPlace.InPlace = true;
            if (item != null) inPlace.Item.Assign(item);
            if (column.OptionsColumn.ReadOnly) inPlace.Item.ReadOnly = true;
            inPlace.Load(value);
            inPlace.UserChanged += delegate { _modified = true; };
            _editor = editor;
            _activeEditor = inPlace;
            _editHandle = handle;
            _editColumn = column;
            _modified = false;

            var grid = GridControl;
            if (grid != null)
            {
                editor.Font = grid.Cells.Font;
                // Adding a list control may make the DataGridView rebind and move its current cell (Mono): ignored.
                _syncing++;
                try
                {
                    grid.Controls.Add(editor);
                    editor.BringToFront();
                }
                finally
                {
                    _syncing--;
                }
                SyncCurrentCell();
                PlaceEditor();
            }
            editor.Leave += OnEditorLeave;
            editor.Focus();
            inPlace.Item.RaiseEnter(editor);
        }

        /// <summary>Writes a changed value (after ValidatingEditor) and closes the editor; an invalid value keeps it open.</summary>
        public void CloseEditor()
        {
            TryCloseEditor();
        }

        /// <summary>Closes the editor without writing its value.</summary>
        public void HideEditor()
        {
            var editor = _editor;
            if (editor == null) return;
            _editor = null;
            _activeEditor = null;
            _editColumn = null;
            _modified = false;
            editor.Leave -= OnEditorLeave;
            ToolTips.Shared.Hide(editor);
            var cells = Cells;
            if (editor.ContainsFocus && cells != null) cells.Focus();
            editor.Visible = false;
            var grid = GridControl;
            // Disposed later: this may run inside one of the editor's own event handlers.
            if (grid != null && grid.IsHandleCreated) grid.BeginInvoke((Action)editor.Dispose);
            else editor.Dispose();
        }

        /// <summary>Reloads the open editor's settings from the column's item and, if asked, its value from the cell.</summary>
        public void RefreshEditor(bool updateEditorValue)
        {
            if (_editor == null) return;
            if (_editColumn.ColumnEdit != null)
            {
                _activeEditor.Item.Assign(_editColumn.ColumnEdit);
                if (_editColumn.OptionsColumn.ReadOnly) _activeEditor.Item.ReadOnly = true;
            }
            if (updateEditorValue)
            {
                _activeEditor.Load(GetRowCellValue(_editHandle, _editColumn.FieldName));
                _modified = false;
            }
        }

        internal bool TryCloseEditor()
        {
            if (_editor == null) return true;
            if (_closing) return false;
            object value = _activeEditor.EditValue; // commits text still being typed (spin edit)
            if (!_modified)
            {
                HideEditor();
                return true;
            }
            _closing = true;
            try
            {
                int handle = _editHandle;
                GridColumn column = _editColumn;
                if (!ValidateAndWrite(handle, column, ref value, _editor))
                {
                    _editor.Focus();
                    return false;
                }
                HideEditor();
                RaiseCellValueChanged(handle, column, value);
                return true;
            }
            finally
            {
                _closing = false;
            }
        }

        private bool ValidateAndWrite(int handle, GridColumn column, ref object value, Control errorTarget)
        {
            var e = new BaseContainerValidateEditorEventArgs(value);
            var handler = ValidatingEditor;
            if (handler != null) handler(this, e);
            if (!e.Valid)
            {
                ShowError(e.ErrorText, errorTarget);
                return false;
            }
            try
            {
                WriteCell(handle, column.FieldName, e.Value);
            }
            catch (Exception ex)
            {
                ShowError(ex.InnerException != null ? ex.InnerException.Message : ex.Message, errorTarget);
                return false;
            }
            value = e.Value;
            return true;
        }

        private static void ShowError(string text, Control target)
        {
            if (string.IsNullOrEmpty(text)) text = "Invalid value";
            if (target != null && target.IsHandleCreated && target.Visible)
                ToolTips.Shared.Show(text, target, 0, target.Height, 5000);
        }

        private void RaiseCellValueChanged(int handle, GridColumn column, object value)
        {
            var handler = CellValueChanged;
            if (handler != null) handler(this, new CellValueChangedEventArgs(handle, column, value));
            InvalidateCells();
        }

        private void OnEditorLeave(object sender, EventArgs e)
        {
            var editor = (Control)sender;
            Action close = () =>
            {
                // The focus went to another window (e.g. a dialog opened by ButtonClick): the editor stays open.
                Form active = Form.ActiveForm;
                if (_editor == editor && !editor.ContainsFocus && (active == null || active == editor.FindForm()))
                    TryCloseEditor();
            };
            var grid = GridControl;
            if (grid != null && grid.IsHandleCreated) grid.BeginInvoke(close);
            else close();
        }

        internal bool ProcessKey(Keys key)
        {
            if (_editor != null)
            {
                var combo = _editor as ComboBox;
                if (combo != null && combo.DroppedDown) return false;
                if (key == Keys.Enter) { TryCloseEditor(); return true; }
                if (key == Keys.Escape) { HideEditor(); return true; }
                return false;
            }
            var cells = Cells;
            if (cells != null && cells.Focused && (key == Keys.F2 || key == Keys.Enter))
            {
                ShowEditor();
                return true;
            }
            return false;
        }

        internal void PlaceEditor()
        {
            var cells = Cells;
            if (_editor == null || cells == null) return;
            int row = _rows.IndexOf(_editHandle), column = ColumnIndex(_editColumn);
            if (row < 0 || column < 0 || row >= cells.RowCount) return;
            Rectangle bounds = cells.GetCellDisplayRectangle(column, row, false);
            if (bounds.Width <= 0 || bounds.Height <= 0) return;
            bounds.Offset(cells.Location);
            _editor.Bounds = bounds;
        }

        #endregion

        #region The DataGridView

        internal void OnDataSourceChanged()
        {
            HideEditor();
            var bindingList = _list as IBindingList;
            if (bindingList != null) bindingList.ListChanged -= OnListChanged;
            object source = GridControl == null ? null : GridControl.DataSource;
            var listSource = source as IListSource;
            _list = listSource != null ? listSource.GetList() : source as IList;
            _itemProperties = null;
            bindingList = _list as IBindingList;
            if (bindingList != null) bindingList.ListChanged += OnListChanged;

            if (Columns.Count == 0 && _list != null)
            {
                _syncing++;
                try
                {
                    int index = 0;
                    foreach (PropertyDescriptor property in ItemProperties)
                    {
                        var column = new GridColumn { FieldName = property.Name, Name = "col" + property.Name, Caption = property.DisplayName };
                        column.SetVisibleIndex(index++);
                        Columns.Add(column);
                    }
                }
                finally
                {
                    _syncing--;
                }
            }
            _focusedHandle = Invalid;
            BuildColumns();
            RefreshData();
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged) InvalidateCells();
            else if (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemDeleted
                     || e.ListChangedType == ListChangedType.ItemMoved || e.ListChangedType == ListChangedType.Reset) RefreshData();
            else _itemProperties = null;
        }

        private PropertyDescriptorCollection ItemProperties
        {
            get
            {
                if (_itemProperties != null && _itemProperties.Count > 0) return _itemProperties;
                if (_list == null) return PropertyDescriptorCollection.Empty;
                var typed = _list as ITypedList;
                if (typed != null) return _itemProperties = typed.GetItemProperties(null);
                var indexer = _list.GetType().GetProperty("Item", new[] { typeof(int) });
                Type itemType = indexer == null ? null : indexer.PropertyType;
                if ((itemType == null || itemType == typeof(object)) && _list.Count > 0 && _list[0] != null) itemType = _list[0].GetType();
                return _itemProperties = itemType == null ? PropertyDescriptorCollection.Empty : TypeDescriptor.GetProperties(itemType);
            }
        }

        private Type FieldType(string fieldName)
        {
            PropertyDescriptor property = fieldName == null ? null : ItemProperties.Find(fieldName, false);
            return property == null ? null : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        }

        private void WriteCell(int rowHandle, string fieldName, object value)
        {
            object row = GetRow(rowHandle);
            var view = row as DataRowView;
            if (view != null)
            {
                DataColumn column = view.Row.Table.Columns[fieldName];
                if (column != null) view.Row[column] = ConvertTo(value, column.DataType) ?? DBNull.Value;
                return;
            }
            PropertyDescriptor property = row == null ? null : TypeDescriptor.GetProperties(row).Find(fieldName, false);
            if (property != null && !property.IsReadOnly) property.SetValue(row, ConvertTo(value, property.PropertyType));
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || value is DBNull) return null;
            if (type.IsInstanceOfType(value)) return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                var text = value as string;
                return text != null ? Enum.Parse(target, text) : Enum.ToObject(target, value);
            }
            return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
        }

        internal void OnLayoutChanged()
        {
            if (_editor != null && !_editColumn.Visible) HideEditor();
            if (_syncing == 0) BuildColumns();
        }

        internal void MoveColumn(GridColumn column, int index)
        {
            List<GridColumn> order = VisibleColumns.Where(c => c != column).ToList();
            if (index >= 0) order.Insert(Math.Min(index, order.Count), column);
            else column.SetVisibleIndex(-1);
            for (int i = 0; i < order.Count; i++) order[i].SetVisibleIndex(i);
            OnLayoutChanged();
        }

        private void BuildColumns()
        {
            var cells = Cells;
            if (cells == null) return;
            _syncing++;
            try
            {
                cells.Rows.Clear();
                cells.Columns.Clear();
                foreach (GridColumn column in VisibleColumns)
                {
                    DataGridViewColumn shown = column.ColumnEdit == null && FieldType(column.FieldName) == typeof(bool)
                        ? (DataGridViewColumn)new DataGridViewCheckBoxColumn()
                        : new DataGridViewTextBoxColumn();
                    shown.HeaderText = column.Caption;
                    shown.Tag = column;
                    shown.SortMode = DataGridViewColumnSortMode.NotSortable;
                    shown.FillWeight = Math.Max(1, column.Width);
                    cells.Columns.Add(shown);
                }
                if (cells.Columns.Count > 0) cells.RowCount = _rows.Count;
            }
            finally
            {
                _syncing--;
            }
            SyncCurrentCell();
            PlaceEditor();
        }

        private void UpdateRowCount()
        {
            var cells = Cells;
            if (cells == null || cells.Columns.Count == 0 || cells.RowCount == _rows.Count) return;
            _syncing++;
            try { cells.RowCount = _rows.Count; }
            finally { _syncing--; }
        }

        private int ColumnIndex(GridColumn column)
        {
            var cells = Cells;
            if (cells == null || column == null) return -1;
            for (int i = 0; i < cells.Columns.Count; i++)
            {
                if (cells.Columns[i].Tag == column) return i;
            }
            return -1;
        }

        private void SetFocusedHandle(int handle)
        {
            if (handle == _focusedHandle) return;
            int previous = _focusedHandle;
            _focusedHandle = handle;
            var handler = FocusedRowChanged;
            if (handler != null) handler(this, new FocusedRowChangedEventArgs(previous, handle));
        }

        private void SyncCurrentCell()
        {
            var cells = Cells;
            if (cells == null || cells.Columns.Count == 0) return;
            int row = _rows.IndexOf(_focusedHandle);
            int column = Math.Max(0, ColumnIndex(FocusedColumn));
            if (row < 0 || row >= cells.RowCount) return;
            var current = cells.CurrentCell;
            if (current != null && current.RowIndex == row && current.ColumnIndex == column) return;
            _syncing++;
            try { cells.CurrentCell = cells[column, row]; }
            catch (InvalidOperationException) { }
            finally { _syncing--; }
        }

        internal void InvalidateCells()
        {
            var cells = Cells;
            if (cells != null) cells.Invalidate();
        }

        internal void OnCurrentCellChanged()
        {
            var cells = Cells;
            if (_syncing > 0 || cells == null || cells.CurrentCell == null) return;
            int row = cells.CurrentCell.RowIndex;
            if (row < 0 || row >= _rows.Count) return;
            var column = cells.Columns[cells.CurrentCell.ColumnIndex].Tag as GridColumn;
            int handle = _rows[row];
            if (_editor != null && (handle != _editHandle || column != _editColumn) && !TryCloseEditor())
            {
                // The value in the editor is invalid: the focus goes back to its cell.
                if (cells.IsHandleCreated) cells.BeginInvoke((Action)SyncCurrentCell);
                return;
            }
            _focusedColumn = column;
            SetFocusedHandle(handle);
        }

        internal void OnCellClick(int row, int column)
        {
            if (row < 0 || column < 0 || _editor != null) return;
            ShowEditor();
        }

        /// <summary>The raw value of a shown cell (CellFormatting turns it into the text shown).</summary>
        internal object CellValue(int row, int column)
        {
            var cells = Cells;
            if (cells == null || row < 0 || row >= _rows.Count || column < 0) return null;
            var gridColumn = cells.Columns[column].Tag as GridColumn;
            object value = gridColumn == null ? null : GetRowCellValue(_rows[row], gridColumn.FieldName);
            if (cells.Columns[column] is DataGridViewCheckBoxColumn) return value is bool && (bool)value;
            return value;
        }

        internal virtual void RaiseCustomDrawCell(RowCellCustomDrawEventArgs e)
        {
        }

        /// <summary>The cell's text (the column item's CustomDisplayText) and colours, through CustomDrawCell.</summary>
        internal void FormatCell(DataGridViewCellFormattingEventArgs e)
        {
            var cells = Cells;
            if (cells == null || e.RowIndex < 0 || e.RowIndex >= _rows.Count || e.ColumnIndex < 0) return;
            var column = cells.Columns[e.ColumnIndex].Tag as GridColumn;
            if (column == null) return;
            int handle = _rows[e.RowIndex];
            object value = GetRowCellValue(handle, column.FieldName);
            string text = column.ColumnEdit != null
                ? column.ColumnEdit.GetDisplayText(column.ColumnEdit, value)
                : (value == null || value is DBNull ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture));
            var appearance = new AppearanceObject();
            appearance.Assign(column.AppearanceCell);
            var draw = new RowCellCustomDrawEventArgs(handle, column, value, text, appearance);
            RaiseCustomDrawCell(draw);
            if (cells.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) e.Value = value is bool && (bool)value;
            else e.Value = draw.DisplayText;
            // Only ForeColor and BackColor of the appearance reach the cell here; other appearance
            // settings, such as its font, are not applied, unlike DevExpress.
            if (!appearance.ForeColor.IsEmpty)
            {
                e.CellStyle.ForeColor = appearance.ForeColor;
                e.CellStyle.SelectionForeColor = appearance.ForeColor;
            }
            if (!appearance.BackColor.IsEmpty) e.CellStyle.BackColor = appearance.BackColor;
            e.FormattingApplied = true;
        }

        #endregion
    }

    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowOnlyInEditor }

    /// <summary>
    /// Unlike the DevExpress event args, these carry no Graphics, Bounds or Handled, so a
    /// CustomDrawCell handler cannot paint the cell itself; only DisplayText and the appearance
    /// colours it sets are used.
    /// </summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(int rowHandle, GridColumn column, object cellValue, string displayText, AppearanceObject appearance)
        {
            RowHandle = rowHandle;
            Column = column;
            CellValue = cellValue;
            DisplayText = displayText;
            Appearance = appearance;
        }

        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object CellValue { get; private set; }
        public string DisplayText { get; set; }
        public AppearanceObject Appearance { get; private set; }
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
        }

        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object Value { get; private set; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; private set; }
        public int FocusedRowHandle { get; private set; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    /// <summary>Visible is used only when Handled is set; otherwise the row is shown.</summary>
    public class RowFilterEventArgs : EventArgs
    {
        public RowFilterEventArgs(int listSourceRow)
        {
            ListSourceRow = listSourceRow;
            Visible = true;
        }

        public int ListSourceRow { get; private set; }
        public bool Visible { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void RowFilterEventHandler(object sender, RowFilterEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Views.Base;

    public enum DrawFocusRectStyle { CellFocus, RowFocus, None }

    public class GridView : ColumnView
    {
        public GridView()
        {
            OptionsCustomization = new GridOptionsCustomization();
            OptionsView = new GridOptionsView();
            OptionsSelection = new GridOptionsSelection();
            OptionsBehavior = new GridOptionsBehavior();
        }

        /// <summary>Raised for every cell painted; Appearance.ForeColor / BackColor and DisplayText are applied.</summary>
        public event RowCellCustomDrawEventHandler CustomDrawCell;

        /// <summary>
        /// Stored only: nothing in this stub reads it, so the focus rectangle is not drawn by this
        /// style, unlike DevExpress.
        /// </summary>
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public GridOptionsCustomization OptionsCustomization { get; private set; }
        public GridOptionsView OptionsView { get; private set; }
        public GridOptionsSelection OptionsSelection { get; private set; }
        public GridOptionsBehavior OptionsBehavior { get; private set; }

        internal override void RaiseCustomDrawCell(RowCellCustomDrawEventArgs e)
        {
            var handler = CustomDrawCell;
            if (handler != null) handler(this, e);
        }
    }

    /// <summary>Kept only: columns are never moved, filtered, grouped or sorted by the user.</summary>
    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; }
        public bool AllowFilter { get; set; }
        public bool AllowGroup { get; set; }
        public bool AllowSort { get; set; }
    }

    /// <summary>Kept only: there is no group panel.</summary>
    public class GridOptionsView
    {
        public bool ShowGroupPanel { get; set; }
    }

    public class GridOptionsSelection
    {
        /// <summary>
        /// Both are stored but never read here, so they do not turn the focused cell's or row's
        /// highlighting on or off as they do in DevExpress.
        /// </summary>
        public bool EnableAppearanceFocusedCell { get; set; }
        public bool EnableAppearanceFocusedRow { get; set; }
    }

    /// <summary>Kept only: rows are never added or deleted through the grid.</summary>
    public class GridOptionsBehavior
    {
        public DefaultBoolean AllowAddRows { get; set; }
        public DefaultBoolean AllowDeleteRows { get; set; }
    }
}
