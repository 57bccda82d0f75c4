// Stand-in for the DevExpress WinForms grid control and its columns, built on System.Windows.Forms (a DataGridView).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// Shows its DataSource (a DataTable or a list of objects) through its MainView in a read-only DataGridView;
    /// the view edits cells with editors it places over them.
    /// </summary>
    public class GridControl : UserControl, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;

        private BaseView _mainView;
        private object _dataSource;

        public GridControl()
        {
            Cells = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                EditMode = DataGridViewEditMode.EditProgrammatically,
                VirtualMode = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                MultiSelect = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersWidth = 24,
                BackgroundColor = SystemColors.Window,
            };
            Cells.RowTemplate.Height = 24;
            Cells.DefaultCellStyle.SelectionBackColor = Color.FromArgb(210, 225, 250);
            Cells.DefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
            Cells.CellValueNeeded += (s, e) => { var v = View; if (v != null) e.Value = v.CellValue(e.RowIndex, e.ColumnIndex); };
            Cells.CellFormatting += (s, e) => { var v = View; if (v != null) v.FormatCell(e); };
            Cells.CurrentCellChanged += (s, e) => { var v = View; if (v != null) v.OnCurrentCellChanged(); };
            Cells.CellClick += (s, e) => { var v = View; if (v != null) v.OnCellClick(e.RowIndex, e.ColumnIndex); };
            Cells.Scroll += (s, e) => { var v = View; if (v != null) v.PlaceEditor(); };
            Cells.ColumnWidthChanged += (s, e) => { var v = View; if (v != null) v.PlaceEditor(); };
            Cells.SizeChanged += (s, e) => { var v = View; if (v != null) v.PlaceEditor(); };
            Controls.Add(Cells);
            // Its own binding context: a parent creating one later would make the DataGridView rebind (Mono).
            BindingContext = new BindingContext();

            RepositoryItems = new List<RepositoryItem>();
            ViewCollection = new List<BaseView>();
            EmbeddedNavigator = new ControlNavigator();
        }

        internal DataGridView Cells { get; private set; }

        internal ColumnView View
        {
            get { return _mainView as ColumnView; }
        }

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                var view = View;
                if (view != null) view.OnDataSourceChanged();
            }
        }

        public BaseView MainView
        {
            get { return _mainView; }
            set
            {
                if (_mainView == value) return;
                var old = View;
                if (old != null) old.HideEditor();
                _mainView = value;
                if (value == null) return;
                value.GridControl = this;
                var view = View;
                if (view != null) view.OnDataSourceChanged();
            }
        }

        public List<RepositoryItem> RepositoryItems { get; private set; }

        public List<BaseView> ViewCollection { get; private set; }

        /// <summary>Kept only: no navigator bar is shown.</summary>
        public bool UseEmbeddedNavigator { get; set; }

        public ControlNavigator EmbeddedNavigator { get; private set; }

        public void BeginInit() { }
        public void EndInit() { }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            var view = View;
            if (view != null && view.ProcessKey(keyData)) return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }

    public class ControlNavigator
    {
        public ControlNavigator()
        {
            Buttons = new NavigatorButtons();
        }

        public NavigatorButtonsTextLocation TextLocation { get; set; }
        public NavigatorButtons Buttons { get; private set; }
    }

    public class NavigatorButtons
    {
        public NavigatorButton CancelEdit { get; } = new NavigatorButton();
        public NavigatorButton Edit { get; } = new NavigatorButton();
        public NavigatorButton EndEdit { get; } = new NavigatorButton();
        public NavigatorButton First { get; } = new NavigatorButton();
        public NavigatorButton Last { get; } = new NavigatorButton();
        public NavigatorButton Next { get; } = new NavigatorButton();
        public NavigatorButton NextPage { get; } = new NavigatorButton();
        public NavigatorButton Prev { get; } = new NavigatorButton();
        public NavigatorButton PrevPage { get; } = new NavigatorButton();
    }

    public class NavigatorButton
    {
        public NavigatorButton()
        {
            Visible = true;
        }

        public bool Visible { get; set; }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>
    /// A column bound to FieldName. A new column is hidden (VisibleIndex -1) until Visible or VisibleIndex is set;
    /// columns the view makes from its data source are visible. Setting VisibleIndex inserts the column at that
    /// place among the visible ones.
    /// </summary>
    public class GridColumn
    {
        private string _fieldName, _caption;
        private int _visibleIndex = -1;
        private int _width = 75;
        private RepositoryItem _columnEdit;

        public GridColumn()
        {
            AppearanceCell = new AppearanceObject();
            AppearanceCell.Changed += delegate { if (View != null) View.InvalidateCells(); };
            OptionsColumn = new OptionsColumn();
        }

        internal ColumnView View { get; set; }

        public string Name { get; set; }

        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; OnLayoutChanged(); }
        }

        public string Caption
        {
            get { return _caption ?? _fieldName; }
            set { _caption = value; OnLayoutChanged(); }
        }

        /// <summary>Relative width: the columns share the grid's width in proportion.</summary>
        public int Width
        {
            get { return _width; }
            set { _width = value; OnLayoutChanged(); }
        }

        public RepositoryItem ColumnEdit
        {
            get { return _columnEdit; }
            set { _columnEdit = value; OnLayoutChanged(); }
        }

        public bool Visible
        {
            get { return _visibleIndex >= 0; }
            set { if (value != Visible) VisibleIndex = value ? int.MaxValue : -1; }
        }

        public int VisibleIndex
        {
            get { return _visibleIndex; }
            set
            {
                if (View != null) View.MoveColumn(this, value);
                else _visibleIndex = value < 0 ? -1 : value;
            }
        }

        public AppearanceObject AppearanceCell { get; private set; }

        public OptionsColumn OptionsColumn { get; private set; }

        public ShowButtonModeEnum ShowButtonMode { get; set; }

        internal void SetVisibleIndex(int index)
        {
            _visibleIndex = index;
        }

        private void OnLayoutChanged()
        {
            if (View != null) View.OnLayoutChanged();
        }
    }

    public class OptionsColumn
    {
        public OptionsColumn()
        {
            AllowEdit = true;
        }

        /// <summary>False: no editor opens on the column's cells.</summary>
        public bool AllowEdit { get; set; }

        /// <summary>True: the editor opens read-only.</summary>
        public bool ReadOnly { get; set; }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly ColumnView _view;

        internal GridColumnCollection(ColumnView view)
        {
            _view = view;
        }

        /// <summary>The column with this field name, or null.</summary>
        public GridColumn this[string fieldName]
        {
            get { return this.FirstOrDefault(c => c.FieldName == fieldName); }
        }

        public void AddRange(GridColumn[] columns)
        {
            foreach (GridColumn column in columns) Add(column);
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            base.InsertItem(index, item);
            item.View = _view;
            _view.OnLayoutChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].View = null;
            base.RemoveItem(index);
            _view.OnLayoutChanged();
        }

        protected override void ClearItems()
        {
            foreach (GridColumn column in this) column.View = null;
            base.ClearItems();
            _view.OnLayoutChanged();
        }
    }
}
