/*
 * Gives grid columns behaviour beyond plain binding: a helper object is stored in a column's Tag,
 * and the grid controller asks it for a context menu on right-click. Each row object may be mapped
 * to an inner item through an optional getter, and a null inner item marks a dummy row that yields
 * no value and ignores writes. PropDescrGridColumnHelper reads and writes one named property
 * through a PropertyDescriptor. It also offers a cell menu that copies the clicked row's value
 * down the rest of the list or across the selected rows, then asks the form to rebind so the grid
 * shows the new values.
 */
using System;
using System.ComponentModel;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using GridViewMenu = DevExpress.XtraGrid.Menu.GridViewMenu;

namespace TallaNix.UI.Sevices
{
    public abstract class GridColumnHelperBase
    {
        private readonly IItemsViewImplementation _form;
        private readonly GridColumn _gridColumn;
        /// <summary>
        /// When unset, each row object is its own inner item; when set, it maps a row object to the
        /// object whose property the column shows.
        /// </summary>
        private Func<object,object> _innerItemGetter;

        protected GridColumnHelperBase(IItemsViewImplementation form, GridColumn gridColumn)
        {
            _form = form;
            _gridColumn = gridColumn;
        }

        public IItemsViewImplementation Form { get { return _form; } }

        public GridColumn GridColumn
        {
            get { return _gridColumn; }
        }

        public Func<object,object> InnerItemGetter
        {
            set { _innerItemGetter = value; }
        }

        /// <summary>
        /// Base helpers offer no menu, so the caller falls back to a plain grid menu.
        /// </summary>
        public virtual GridViewMenu TryCreateMenu(object item, int rowHandle)
        {
            return null;
        }

        /// <summary>
        /// Returns false with a null value when the helper supplies no value for the cell.
        /// </summary>
        public virtual bool TryGetSourceValueForCell(object item, out object value)
        {
            value = null;
            return false;
        }

        public virtual void SetSourceValue(object item, object value)
        {
        }

        public bool IsDummy(object item)
        {
            return GetInnerItem(item) == null;
        }

        protected object GetInnerItem(object item)
        {
            return _innerItemGetter != null ? _innerItemGetter(item) : item;
        }

        /// <summary>
        /// Walks the data rows from startRowHandle to the last one, reading DataRowCount again on
        /// each pass, and skips rows whose object or inner item is null.
        /// </summary>
        protected void ProceedListTillEnd(int startRowHandle, Action<object> innerItemAction)
        {
            for (var i = startRowHandle; i < Form.GridView.DataRowCount; ++i)
            {
                var x = Form.GridView.GetRow(i);
                if (x == null) continue;
                var it = GetInnerItem(x);
                if (it == null)  continue;
                innerItemAction(it);
            }
        }
    }

    public class PropDescrGridColumnHelper: GridColumnHelperBase
    {
        private readonly Type _componentType;
        private readonly PropertyDescriptor _propertyDescriptor;

        public PropDescrGridColumnHelper(IItemsViewImplementation form, GridColumn gridColumn, Type componentType, string propName)
            : base(form,  gridColumn)
        {
            _componentType = componentType;
            // propName must name a property of componentType, because the collection's indexer
            // returns null otherwise, and every later read or write goes through this descriptor.
            _propertyDescriptor = TypeDescriptor.GetProperties(componentType)[propName];
        }

        public PropertyDescriptor PropertyDescriptor { get { return _propertyDescriptor; } }

        /// <summary>
        /// Dummy rows get no cell menu.
        /// </summary>
        public override GridViewMenu TryCreateMenu(object item, int rowHandle)
        {
            var innerItem = GetInnerItem(item);
            if (innerItem == null) return null;
            return new CellMenu(this, item, rowHandle, innerItem);
        }

        public override bool TryGetSourceValueForCell(object item, out object value)
        {
            value = null;
            var innerItem = GetInnerItem(item);
            if (innerItem == null) return false;
            value = _propertyDescriptor.GetValue(innerItem);
            // The raw property value is converted to the column's unbound type; for a String
            // column, for example, it becomes its ToString result.
            value = UiUtils.PrepareCellValue(GridColumn.UnboundType, value);
            return true;
        }

        public override void SetSourceValue(object item, object value)
        {
            var innerItem = GetInnerItem(item);
            if (innerItem == null) return;
            _propertyDescriptor.SetValue(innerItem, value);
        }

        protected class CellMenu : GridViewMenu
        {
            /// <summary>
            /// Tag values that tell the two menu items apart in OnMenuItemClick; they only have to
            /// differ from each other.
            /// </summary>
            private const int ToInvokeTillEndNotNull = 2;
            private const int ToInvokeTillEndNotNullWithinSelection = 12;

            private readonly int _rowHandle;
            private readonly object _innerItem;
            private readonly PropDescrGridColumnHelper _columnHelper;
            private readonly PropertyDescriptor _propertyDescriptor;

            public CellMenu(PropDescrGridColumnHelper columnHelper, object item, int rowHandle, object innerItem)
                : base(columnHelper.Form.GridView)
            {
                _columnHelper = columnHelper;
                _rowHandle = rowHandle;
                _innerItem = innerItem;
                _propertyDescriptor = columnHelper.PropertyDescriptor;
            }

            protected override void CreateItems()
            {
                Items.Clear();
                // A read-only column gets an empty menu, to which the controller may still add row
                // items.
                if (_columnHelper.GridColumn.ReadOnly) return;

                // область в ColumnView по которой мы кликнули это одна ячейка, или множество выделенных ячеек?
                if (View.SelectedRowsCount > 1)
                {
                    // With several rows selected the copy targets the selection; otherwise it
                    // targets every row below the clicked one.
                    Items.Add(CreateMenuItem("Продублировать значение в выделенном множестве", null, ToInvokeTillEndNotNullWithinSelection, true));
                }
                else
                {
                    Items.Add(CreateMenuItem("Продублировать значение до конца списка", null, ToInvokeTillEndNotNull, true));
                }
            }

            protected override void OnMenuItemClick(object sender, EventArgs e)
            {
                // A handler on the menu's own click event can take over, in which case the
                // built-in actions are skipped.
                if (RaiseClickEvent(sender, null)) return;
                var mi = sender as DevExpress.Utils.Menu.DXMenuItem;
                if (mi == null) return;
                if (mi.Tag == null) return;
                switch ((int) mi.Tag)
                {
                    case ToInvokeTillEndNotNull:
                        {
                            // Copying starts one row below the clicked row, which already holds
                            // the value. A null value is never copied, and a negative handle,
                            // which is not a data row, stops the action.
                            if (_rowHandle < 0) return;
                            var value = _propertyDescriptor.GetValue(_innerItem);
                            if (value == null) return;
                            _columnHelper.ProceedListTillEnd(_rowHandle + 1, it => _propertyDescriptor.SetValue(it, value));
                            _columnHelper.Form.ResetForm();
                        }
                        break;
                    case ToInvokeTillEndNotNullWithinSelection:
                        {
                            var value = _propertyDescriptor.GetValue(_innerItem);
                            if (value == null) return;
                            // Every selected data row gets the value, the clicked row included;
                            // ResetForm then makes the grid re-read the changed rows.
                            foreach (var rowHandle in View.GetSelectedRows())
                            {
                                if (rowHandle < 0) continue;
                                var x = View.GetRow(rowHandle);
                                if (x == null) continue;
                                var it = _columnHelper.GetInnerItem(x);
                                if (it == null) continue;
                                _propertyDescriptor.SetValue(it, value);
                            }
                            _columnHelper.Form.ResetForm();
                        }
                        break;
                }
            }
        }
    }
}
