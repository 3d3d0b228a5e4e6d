/*
 * Drives a grid that lists the items of one folder. CreateView builds the view, Initialize
 * configures the grid, hooks its events and adds the fixed columns, and ChangeFolder then rebinds
 * the grid through the view's binding source. Rows are edited in place, each committed row marks
 * the application modified, and the app-wide selection and editor settings are applied again
 * whenever they change. A right-click builds a context menu from the clicked column's helper,
 * which is kept in the column's Tag, and adds row-delete items that act on the current folder. A
 * global reset drops the folder reference without rebinding the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TallaNix.Data;
using TallaNix.UI.Sevices;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using GridViewMenu = DevExpress.XtraGrid.Menu.GridViewMenu;

namespace TallaNix.UI.Folders.FolderView
{
    public class Controller: IContentController, IItemsViewImplementation
    {
        /// <summary>
        /// Shared application object that supplies the grid settings, the modified flag, the
        /// settings-changed notification and the reset event.
        /// </summary>
        private readonly AppInfrastructure _infr;
        private View _view;
        private Folder _folder;
        /// <summary>
        /// Guards BuildColumns so that a second Initialize call does not clear and re-add the
        /// columns.
        /// </summary>
        private bool _columnsBuilt;

        public Controller()
        {
            _infr = AppInfrastructure.Instance;
        }

        public View View { get { return _view; } }

        public Folder Folder { get { return _folder; } }

        #region IContentController Members

        Control IContentController.View
        {
            get { return View; }
        }

        #endregion

        //CreateView - first, then Initialize must be called

        public void CreateView()
        {
            var view = new View();
            SetView(view);
            view.SetController(this);
        }

        private void SetView(View view)
        {
            _view = view;
        }

        /// <summary>
        /// Dereferences _view, so CreateView must already have run. MultiSelectMode and
        /// EditorShowMode set here are replaced by ApplyGlobalSettings a few steps later, so those
        /// literal values only last until that call.
        /// </summary>
        public void Initialize()
        {
            _view.Initialize();
            var grid = _view.gridControl;
            var gridView = (GridView) grid.MainView;

            gridView.OptionsBehavior.AllowAddRows = DefaultBoolean.False;
            gridView.OptionsBehavior.AllowDeleteRows = DefaultBoolean.False;
            // With auto-population off, the grid shows only the columns that BuildColumns adds,
            // not every FolderItem property.
            gridView.OptionsBehavior.AutoPopulateColumns = false;
            gridView.OptionsBehavior.EditorShowMode = EditorShowMode.Click;

            gridView.OptionsSelection.MultiSelect = true;
            gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ColumnAutoWidth = true;
            gridView.OptionsCustomization.AllowColumnMoving = false;
            gridView.OptionsCustomization.AllowQuickHideColumns = false;
            gridView.OptionsDetail.EnableMasterViewMode = false;
            gridView.OptionsHint.ShowColumnHeaderHints = true;

            gridView.MouseDown += gridView_MouseDown;
            gridView.RowUpdated += gridView_RowUpdated;
            ApplyGlobalSettings();

            _view.itemsBindingSource.CurrentChanged += itemsBindingSource_CurrentChanged;

            // Applies the two global grid settings again each time the application's settings
            // change.
            _infr.SettingsChanged.AddListener((x1,x2) => ApplyGlobalSettings());
            _infr.Reset += OnReset ;

            BuildColumns();
        }

        private void gridView_RowUpdated(object sender, RowObjectEventArgs e)
        {
            // Fires after an edited row is committed, so any in-place edit, such as an Alias
            // change, flags the application as modified.
            _infr.SetModified();
        }

        private void ApplyGlobalSettings()
        {
            var gridView = (GridView) _view.gridControl.MainView;
            gridView.OptionsSelection.MultiSelectMode = _infr.GridMultiSelectMode;
            gridView.OptionsBehavior.EditorShowMode = _infr.GridEditorShowMode;
        }

        private void OnReset(object sender, EventArgs e)
        {
            // Only the folder reference is dropped; the binding source keeps its current data
            // source until ChangeFolder runs again.
            _folder = null;
        }

        internal void ChangeFolder(Folder folder)
        {
            _folder = folder;
            WriteCommonControls();
            if (folder == null)
            {
                // Binding to a type rather than a list gives the binding source the
                // FolderItemCollection shape with no rows, so the grid keeps its columns while
                // showing nothing.
                _view.itemsBindingSource.DataSource = typeof (FolderItemCollection);
            }
            else
            {
                _view.itemsBindingSource.DataSource = folder.Items;
            }
            _view.gridControl.DataSource = _view.itemsBindingSource;
            // A null or empty folder gives null, which the CurrItem setter ignores, so the
            // position stays wherever the new binding put it.
            CurrItem = folder == null || folder.Items.Count <= 0 ? null : folder.Items[0];
            OnCurrItemChanged();
        }

        /// <summary>
        /// Reads and sets the binding source's current row, and the grid follows that position.
        /// </summary>
        public FolderItem CurrItem
        {
            get { return _view.itemsBindingSource.Current as FolderItem; }
            set
            {
                var curr = _view.itemsBindingSource.Current as FolderItem;
                // Setting the same item or null does nothing. An item not in the list makes
                // IndexOf return -1, which also leaves the position unchanged.
                if (ReferenceEquals(value, curr)) return;
                if (value == null) return;
                var index = _view.itemsBindingSource.IndexOf(value);
                if (index >= 0)
                    _view.itemsBindingSource.Position = index;
            }
        }

        void itemsBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            OnCurrItemChanged();
        }

        internal void OnCurrItemChanged()
        {
        }

        /// <summary>
        /// Gives column helpers the grid, through which they read rows, the selection and the row
        /// count.
        /// </summary>
        GridView IItemsViewImplementation.GridView
        {
            get { return _view.gridView1; }
        }

        /// <summary>
        /// Column helpers call this after bulk edits; ResetBindings(false) makes the grid re-read
        /// every row without a schema change.
        /// </summary>
        void IItemsViewImplementation.ResetForm()
        {
            ResetItems();
        }

        internal void WriteCommonControls()
        {
            _view.WriteCommonControls();
        }

        /// <summary>
        /// Refreshes the display of the current row, then runs the current-item hook.
        /// </summary>
        internal void ResetCurrentItemFull()
        {
            ResetCurrentItemLocal();
            OnCurrItemChanged();
        }

        public void ResetCurrentItemLocal()
        {
            _view.itemsBindingSource.ResetCurrentItem();
        }

        internal void ResetItems()
        {
            _view.itemsBindingSource.ResetBindings(false);
        }

        /// <summary>
        /// build column collection, use it only once!
        /// </summary>
        private void BuildColumns()
        {
            if (_columnsBuilt) return;
            _columnsBuilt = true;

            var grid = _view.gridControl;
            var gridView = (GridView)grid.MainView;

            gridView.Columns.Clear();

            GridColumn column;
            PropDescrGridColumnHelper propDescrHelper;
    
            // The field names passed to AddVisible must match FolderItem property names, because
            // the columns bind to the rows by name.
            column = gridView.Columns.AddVisible("FullTagId");
            column.OptionsColumn.ReadOnly = true;
            column.Name = "FullTagId";
            column.Caption = "К:КП:Об";
            column.Width = 110;

            column = gridView.Columns.AddVisible("Alias");
            // Alias is the only editable column. The helper kept in its Tag supplies the
            // copy-value menu that CreateMenu looks up on right-click.
            column.OptionsColumn.ReadOnly = false;
            column.Name = "Alias";
            column.Caption = "Alias";
            column.Width = 110;
            column.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
            propDescrHelper = new PropDescrGridColumnHelper(this, column, typeof(FolderItem), "Alias");
            column.Tag = propDescrHelper;

            column = gridView.Columns.AddVisible("ObjectName");
            column.OptionsColumn.ReadOnly = true;
            column.Name = "ObjectName";
            column.Caption = "Наименование объекта";
            column.Width = 150;
            column.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
        }

        /// <summary>
        /// Only a right-click does anything. The selection count is read before focus moves, so it
        /// reflects what the user had selected.
        /// </summary>
        private void gridView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            var grid = _view.gridControl;
            var gridView = (GridView) grid.MainView;
            var selectedRowsCount = gridView.SelectedRowsCount;
            var hi = gridView.CalcHitInfo(new Point(e.X, e.Y));
            var rowHandle = hi.RowHandle;
            var item = gridView.GetRow(rowHandle) as FolderItem;
            var menu = CreateMenu(hi, item, selectedRowsCount);
            // When the menu ends up with no items, nothing is shown and focus and selection stay
            // as they were.
            if (menu == null || menu.Items.Count == 0) return;

            gridView.FocusedRowHandle = rowHandle;
            // With one row or none selected, the clicked row becomes the only selection so the
            // delete items act on it. With several selected, the selection is kept for the
            // multi-row delete.
            if (selectedRowsCount <= 1)
            {
                gridView.ClearSelection();
                gridView.SelectRow(rowHandle);
            }
            menu.Show(hi.HitPoint);
        }

        /// <summary>
        /// Starts from the clicked column helper's menu, or from a plain grid menu, and adds delete
        /// items only when a data row with a non-negative handle was hit.
        /// </summary>
        private GridViewMenu CreateMenu(GridHitInfo hi, FolderItem item, int selectedRowsCount)
        {
            var grid = _view.gridControl;
            var gridView = (GridView) grid.MainView;
            var rowHandle = hi.RowHandle;
            var col = hi.Column;
            var colHelper = col != null ? col.Tag as GridColumnHelperBase : null;
            GridViewMenu menu = null;
            if (colHelper != null)
            {
                menu = colHelper.TryCreateMenu(item, rowHandle);
            }
            menu = menu ?? new GridViewMenu(gridView);
            menu.Init(hi);

            if (rowHandle >= 0)
            {
                DXMenuItem mi;
                if (selectedRowsCount > 1)
                {
                    // BeginGroup draws a separator only when the column helper has already put
                    // items in the menu.
                    mi = new DXMenuItem
                             {
                                 Caption = "Удалить выделенные строки",
                                 Image = ConfManagerResources.SharedImageCollectionComponent.Instance.BoxDel24,
                                 BeginGroup = menu.Items.Count > 0
                             };
                    mi.Click += (s, ea) =>
                                    {
                                        var rhs = gridView.GetSelectedRows();
                                        // The selected rows are turned into items before anything
                                        // is removed, because each removal shifts the remaining
                                        // row handles. Negative handles, such as group rows, are
                                        // skipped.
                                        var list = rhs.Where(xrowHandle => xrowHandle >= 0).Select(xrowHandle => gridView.GetRow(xrowHandle)).OfType<FolderItem>().ToArray();
                                        foreach (var it in list)
                                        {
                                            if (it == null) return;
                                            _folder.RemoveItem(it);
                                        }
                                    };
                    menu.Items.Add(mi);
                }
                else
                {
                    mi = new DXMenuItem
                             {
                                 Caption = "Удалить строку",
                                 Image = ConfManagerResources.SharedImageCollectionComponent.Instance.BoxDel24,
                                 BeginGroup = menu.Items.Count > 0
                             };
                    // The item is captured when the menu is built, so the click removes that row
                    // even if focus has moved since.
                    mi.Click += (s, ea) => _folder.RemoveItem(item);
                    menu.Items.Add(mi);

                    mi = new DXMenuItem
                             {
                                 Caption = "Удалить строки до конца списка",
                                 Image = ConfManagerResources.SharedImageCollectionComponent.Instance.BoxDel24,
                                 BeginGroup = true
                             };
                    // Each pass removes the row that now sits at the clicked handle, since later
                    // rows move up into it. For example, with 5 rows and a click on handle 2,
                    // three removals leave handles 0 and 1. The loop stops when the handle reaches
                    // the row count, when no item is there, or when a removal leaves the count
                    // unchanged, which would otherwise loop without end.
                    mi.Click += (s, ea) =>
                                    {
                                        while (rowHandle < gridView.DataRowCount)
                                        {
                                            var it = gridView.GetRow(hi.RowHandle) as FolderItem;
                                            if (it == null) return;
                                            var prevCount = gridView.DataRowCount;
                                            _folder.RemoveItem(it);
                                            if (gridView.DataRowCount == prevCount) return;
                                        }
                                    };
                    menu.Items.Add(mi);
                }
            }

            return menu;
        }
    }
}
