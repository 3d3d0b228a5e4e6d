// Stand-in for the DevExpress WinForms suite (no registry serves it): the grid, built on
// DataGridView. A row handle is the row's index; negative handles address no row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Localization;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// The grid control; its MainView decides the columns and reports the mouse and edits.
    /// </summary>
    public class GridControl : DataGridView
    {
        private BaseView _mainView;
        private object _editedRow;

        public GridControl()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            EditMode = DataGridViewEditMode.EditOnEnter;
            BackgroundColor = SystemColors.Window;
            ViewCollection = new List<BaseView>();
            DataError += (s, e) => e.ThrowException = false;
        }

        public BaseView MainView
        {
            get { return _mainView; }
            set
            {
                _mainView = value;
                if (value != null)
                    value.GridControl = this;
            }
        }

        public List<BaseView> ViewCollection { get; private set; }

        protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
        {
            _editedRow = Rows[e.RowIndex].DataBoundItem;
            base.OnCellBeginEdit(e);
        }

        /// <summary>
        /// An open edit whose row no longer holds the object it began on (the list was replaced)
        /// is dropped rather than written into the new object.
        /// </summary>
        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
        {
            if (IsCurrentCellInEditMode && CurrentCell.OwningRow.DataBoundItem != _editedRow)
                CancelEdit();
            return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
        }

        /// <summary>
        /// A right press goes to the MainView alone, so the selection is left to its handlers.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && _mainView != null)
                _mainView.OnMouseDown(e);
            else
                base.OnMouseDown(e);
        }
    }
}

namespace DevExpress.XtraGrid.Localization
{
    public enum GridStringId
    {
        MenuColumnBestFit
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class RowObjectEventArgs : EventArgs
    {
        public RowObjectEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int RowHandle { get; private set; }
        public object Row { get; private set; }
    }

    public delegate void RowObjectEventHandler(object sender, RowObjectEventArgs e);

    public abstract class BaseView : Component, ISupportInitialize
    {
        private GridControl _gridControl;

        public string Name { get; set; }

        public GridControl GridControl
        {
            get { return _gridControl; }
            set
            {
                if (_gridControl == value)
                    return;
                _gridControl = value;
                if (value != null)
                    Attach(value);
            }
        }

        public event MouseEventHandler MouseDown;

        protected abstract void Attach(GridControl grid);

        protected internal virtual void OnMouseDown(MouseEventArgs e)
        {
            var handler = MouseDown;
            if (handler != null)
                handler(this, e);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        internal GridHitInfo(int rowHandle, GridColumn column, Point hitPoint, bool inColumnHeader)
        {
            RowHandle = rowHandle;
            Column = column;
            HitPoint = hitPoint;
            InColumnHeader = inColumnHeader;
        }

        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public Point HitPoint { get; private set; }
        public bool InColumnHeader { get; private set; }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        private readonly DataGridViewColumn _column;

        internal OptionsColumn(DataGridViewColumn column)
        {
            _column = column;
        }

        public bool ReadOnly
        {
            get { return _column.ReadOnly; }
            set { _column.ReadOnly = value; }
        }
    }

    /// <summary>
    /// A column bound to a property of the row objects. A VisibleIndex of -1 hides it; larger
    /// indexes than there are columns put it last.
    /// </summary>
    public class GridColumn
    {
        private readonly DataGridViewTextBoxColumn _column;

        internal GridColumn(string fieldName)
        {
            // Columns here can never be sorted from the header, unlike DevExpress, where clicking
            // a column header sorts by that column by default.
            _column = new DataGridViewTextBoxColumn { DataPropertyName = fieldName, Name = fieldName, HeaderText = fieldName, SortMode = DataGridViewColumnSortMode.NotSortable };
            OptionsColumn = new OptionsColumn(_column);
            AppearanceHeader = new AppearanceObject(a => _column.HeaderCell.Style.Alignment = a.ToContentAlignment());
            AppearanceCell = new AppearanceObject(a => _column.DefaultCellStyle.Alignment = a.ToContentAlignment());
        }

        internal DataGridViewColumn Native
        {
            get { return _column; }
        }

        public string Name
        {
            get { return _column.Name; }
            set { _column.Name = value; }
        }

        public string Caption
        {
            get { return _column.HeaderText; }
            set { _column.HeaderText = value; }
        }

        public int Width
        {
            get { return _column.Width; }
            set { _column.Width = value; _column.FillWeight = value; }
        }

        public bool Visible
        {
            get { return _column.Visible; }
            set { _column.Visible = value; }
        }

        public int VisibleIndex
        {
            get { return _column.Visible ? _column.DisplayIndex : -1; }
            set
            {
                _column.Visible = value >= 0;
                if (value >= 0 && _column.DataGridView != null)
                    _column.DisplayIndex = Math.Min(value, _column.DataGridView.Columns.Count - 1);
            }
        }

        public bool ReadOnly
        {
            get { return OptionsColumn.ReadOnly; }
        }

        public OptionsColumn OptionsColumn { get; private set; }
        public AppearanceObject AppearanceHeader { get; private set; }
        public AppearanceObject AppearanceCell { get; private set; }
        public object Tag { get; set; }
        public UnboundColumnType UnboundType { get; set; }
    }

    public class GridColumnCollection
    {
        private readonly GridView _view;
        private readonly List<GridColumn> _columns = new List<GridColumn>();

        internal GridColumnCollection(GridView view)
        {
            _view = view;
        }

        public void Clear()
        {
            _columns.Clear();
            _view.GridControl.Columns.Clear();
        }

        public GridColumn AddVisible(string fieldName)
        {
            var column = new GridColumn(fieldName);
            _columns.Add(column);
            _view.GridControl.Columns.Add(column.Native);
            return column;
        }

        internal GridColumn Find(int index)
        {
            return _columns.FirstOrDefault(c => c.Native.Index == index);
        }
    }
}

namespace DevExpress.XtraGrid.Menu
{
    /// <summary>
    /// A menu of the grid. Init fills it for a hit through CreateItems.
    /// </summary>
    public class GridViewMenu : DXPopupMenu
    {
        public GridViewMenu(GridView view)
        {
            View = view;
        }

        public GridView View { get; private set; }

        public GridHitInfo HitInfo { get; private set; }

        protected override Control Owner
        {
            get { return View.GridControl; }
        }

        public void Init(GridHitInfo hitInfo)
        {
            HitInfo = hitInfo;
            Items.Clear();
            CreateItems();
        }

        protected virtual void CreateItems()
        {
        }

        /// <summary>
        /// Runs the Click handlers of the item; false when it has none.
        /// </summary>
        protected bool RaiseClickEvent(object sender, EventArgs e)
        {
            var item = sender as DXMenuItem;
            return item != null && item.RaiseClick();
        }

        protected DXMenuItem CreateMenuItem(string caption, Image image, object tag, bool beginGroup)
        {
            return new DXMenuItem { Caption = caption, Image = image, Tag = tag, BeginGroup = beginGroup };
        }
    }

    /// <summary>
    /// The menu of a column header, with its best-fit command.
    /// </summary>
    public class GridViewColumnMenu : GridViewMenu
    {
        public GridViewColumnMenu(GridView view) : base(view)
        {
        }

        /// <summary>
        /// Only the best-fit item is created here, with a fixed caption. The DevExpress column menu
        /// also offers sorting, grouping and column chooser items, with captions from the
        /// localizer.
        /// </summary>
        protected override void CreateItems()
        {
            Items.Add(CreateMenuItem("Подобрать ширину", null, GridStringId.MenuColumnBestFit, false));
        }

        protected override void OnMenuItemClick(object sender, EventArgs e)
        {
            var item = (DXMenuItem)sender;
            if (Equals(item.Tag, GridStringId.MenuColumnBestFit) && HitInfo.Column != null)
                View.GridControl.AutoResizeColumn(HitInfo.Column.Native.Index);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum GridMultiSelectMode
    {
        RowSelect,
        CellSelect
    }

    public enum GridMenuType
    {
        Column
    }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        internal PopupMenuShowingEventArgs(GridMenuType menuType, GridViewMenu menu)
        {
            MenuType = menuType;
            Menu = menu;
            Allow = true;
        }

        public GridMenuType MenuType { get; private set; }
        public GridViewMenu Menu { get; private set; }
        public bool Allow { get; set; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class GridOptionsBehavior
    {
        private readonly GridView _view;

        internal GridOptionsBehavior(GridView view)
        {
            _view = view;
        }

        /// <summary>
        /// AllowAddRows and AllowDeleteRows are only stored in this stub: the grid never lets users
        /// add or delete rows. In DevExpress these options decide whether rows can be added and
        /// deleted.
        /// </summary>
        public DefaultBoolean AllowAddRows { get; set; }
        public DefaultBoolean AllowDeleteRows { get; set; }
        /// <summary>
        /// Only stored here: columns are never generated from the data, because the grid keeps
        /// AutoGenerateColumns off. DevExpress creates columns for the data source's fields when
        /// this is on.
        /// </summary>
        public bool AutoPopulateColumns { get; set; }

        public EditorShowMode EditorShowMode
        {
            get { return _view.GridControl.EditMode == DataGridViewEditMode.EditOnEnter ? EditorShowMode.Click : EditorShowMode.Default; }
            set { _view.GridControl.EditMode = value == EditorShowMode.Click ? DataGridViewEditMode.EditOnEnter : DataGridViewEditMode.EditOnKeystrokeOrF2; }
        }
    }

    public class GridOptionsSelection
    {
        private readonly GridView _view;

        internal GridOptionsSelection(GridView view)
        {
            _view = view;
        }

        public bool MultiSelect
        {
            get { return _view.GridControl.MultiSelect; }
            set { _view.GridControl.MultiSelect = value; }
        }

        public GridMultiSelectMode MultiSelectMode
        {
            get { return _view.GridControl.SelectionMode == DataGridViewSelectionMode.CellSelect ? GridMultiSelectMode.CellSelect : GridMultiSelectMode.RowSelect; }
            set { _view.GridControl.SelectionMode = value == GridMultiSelectMode.CellSelect ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect; }
        }
    }

    public class GridOptionsView
    {
        private readonly GridView _view;

        internal GridOptionsView(GridView view)
        {
            _view = view;
        }

        /// <summary>
        /// Only stored here, and no group panel is ever shown, whereas DevExpress shows or hides
        /// its group panel by this flag.
        /// </summary>
        public bool ShowGroupPanel { get; set; }

        public bool ColumnAutoWidth
        {
            get { return _view.GridControl.AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill; }
            set { _view.GridControl.AutoSizeColumnsMode = value ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None; }
        }
    }

    public class GridOptionsCustomization
    {
        private readonly GridView _view;

        internal GridOptionsCustomization(GridView view)
        {
            _view = view;
        }

        public bool AllowColumnMoving
        {
            get { return _view.GridControl.AllowUserToOrderColumns; }
            set { _view.GridControl.AllowUserToOrderColumns = value; }
        }

        /// <summary>
        /// Only stored in this stub, with no effect on the grid. In DevExpress it lets users hide a
        /// column by dragging its header away.
        /// </summary>
        public bool AllowQuickHideColumns { get; set; }
    }

    public class GridOptionsDetail
    {
        /// <summary>
        /// Only stored here, and no detail views exist, unlike DevExpress, where this enables
        /// master-detail display.
        /// </summary>
        public bool EnableMasterViewMode { get; set; }
    }

    public class GridOptionsHint
    {
        private readonly GridView _view;

        internal GridOptionsHint(GridView view)
        {
            _view = view;
        }

        public bool ShowColumnHeaderHints
        {
            get { return _view.GridControl.ShowCellToolTips; }
            set { _view.GridControl.ShowCellToolTips = value; }
        }
    }

    public class GridView : BaseView
    {
        private const int InvalidRowHandle = int.MinValue;

        public GridView()
        {
            OptionsBehavior = new GridOptionsBehavior(this);
            OptionsSelection = new GridOptionsSelection(this);
            OptionsView = new GridOptionsView(this);
            OptionsCustomization = new GridOptionsCustomization(this);
            OptionsDetail = new GridOptionsDetail();
            OptionsHint = new GridOptionsHint(this);
            Columns = new GridColumnCollection(this);
        }

        public GridOptionsBehavior OptionsBehavior { get; private set; }
        public GridOptionsSelection OptionsSelection { get; private set; }
        public GridOptionsView OptionsView { get; private set; }
        public GridOptionsCustomization OptionsCustomization { get; private set; }
        public GridOptionsDetail OptionsDetail { get; private set; }
        public GridOptionsHint OptionsHint { get; private set; }
        public GridColumnCollection Columns { get; private set; }

        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event RowObjectEventHandler RowUpdated;

        protected override void Attach(GridControl grid)
        {
            grid.MouseDown += (s, e) => OnMouseDown(e);
            // RowUpdated is raised after every single cell change here. DevExpress raises it once
            // a row's edits are posted to the data source, typically when the focus leaves the
            // row.
            grid.CellValueChanged += (s, e) =>
            {
                var handler = RowUpdated;
                if (e.RowIndex >= 0 && handler != null)
                    handler(this, new RowObjectEventArgs(e.RowIndex, GetRow(e.RowIndex)));
            };
        }

        protected internal override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var hitInfo = CalcHitInfo(e.Location);
            // Only a right press on a column header raises PopupMenuShowing in this stub.
            // DevExpress raises it for row, group, footer and other menus as well.
            if (e.Button == MouseButtons.Right && hitInfo.InColumnHeader)
                ShowColumnMenu(hitInfo);
        }

        private void ShowColumnMenu(GridHitInfo hitInfo)
        {
            var menu = new GridViewColumnMenu(this);
            menu.Init(hitInfo);
            var args = new PopupMenuShowingEventArgs(GridMenuType.Column, menu);
            var handler = PopupMenuShowing;
            if (handler != null)
                handler(this, args);
            if (args.Allow && menu.Items.Count > 0)
                menu.Show(hitInfo.HitPoint);
        }

        public GridHitInfo CalcHitInfo(Point point)
        {
            var hit = GridControl.HitTest(point.X, point.Y);
            var onRow = hit.Type == DataGridViewHitTestType.Cell || hit.Type == DataGridViewHitTestType.RowHeader;
            var column = hit.ColumnIndex >= 0 ? Columns.Find(hit.ColumnIndex) : null;
            return new GridHitInfo(onRow ? hit.RowIndex : InvalidRowHandle, column, point, hit.Type == DataGridViewHitTestType.ColumnHeader);
        }

        public object GetRow(int rowHandle)
        {
            return IsDataRow(rowHandle) ? GridControl.Rows[rowHandle].DataBoundItem : null;
        }

        public int DataRowCount
        {
            get { return GridControl.Rows.Count; }
        }

        public int SelectedRowsCount
        {
            get { return GridControl.SelectedRows.Count; }
        }

        public int[] GetSelectedRows()
        {
            return GridControl.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
        }

        public void ClearSelection()
        {
            GridControl.ClearSelection();
        }

        public void SelectRow(int rowHandle)
        {
            if (IsDataRow(rowHandle))
                GridControl.Rows[rowHandle].Selected = true;
        }

        /// <summary>
        /// Moving the focus keeps the selection as it was.
        /// </summary>
        public int FocusedRowHandle
        {
            get { return GridControl.CurrentCell != null ? GridControl.CurrentCell.RowIndex : InvalidRowHandle; }
            set
            {
                if (!IsDataRow(value))
                    return;
                var column = GridControl.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Visible);
                if (column == null)
                    return;
                var selected = GetSelectedRows();
                GridControl.CurrentCell = GridControl.Rows[value].Cells[column.Index];
                GridControl.ClearSelection();
                foreach (var rowHandle in selected)
                    GridControl.Rows[rowHandle].Selected = true;
            }
        }

        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            if (!IsDataRow(rowHandle))
                return null;
            var cell = GridControl.Rows[rowHandle].Cells[column.Native.Index];
            return cell.FormattedValue as string ?? Convert.ToString(cell.Value);
        }

        private bool IsDataRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < GridControl.Rows.Count;
        }
    }
}
