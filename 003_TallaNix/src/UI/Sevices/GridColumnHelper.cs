using System;
using DevExpress.XtraGrid.Columns;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Menu;
using System.ComponentModel;

namespace TallaNix.UI.Sevices {
    /// <summary>
    /// Базовый класс сервиса поддержки колонки грида
    /// </summary>
    public abstract class GridColumnHelperBase {
        readonly IItemsViewImplementation _form;
        readonly GridColumn _gridColumn;
        Func<object, object> _innerItemGetter;

        protected GridColumnHelperBase(IItemsViewImplementation form, GridColumn gridColumn) {
            _form = form;
            _gridColumn = gridColumn;
        }

        /// <summary>
        /// Форма
        /// </summary>
        public IItemsViewImplementation Form { get { return _form; } }

        /// <summary>
        /// Колонка грида
        /// </summary>
        public GridColumn GridColumn {
            get { return _gridColumn; }
        }

        /// <summary>
        /// Метод/функция вычисления внутреннего объекта
        /// </summary>
        public Func<object, object> InnerItemGetter { set { _innerItemGetter = value; } }

        /// <summary>
        /// Попробовать создать меню
        /// </summary>
        /// <param name="item">Объект, должен быть итемом или 
        /// иметь блок, существенный для вычисления внутреннего объекта</param>
        /// <param name="rowHandle">Обрабатываемая строка</param>
        /// <returns>null, если нет меню</returns>
        public virtual GridViewMenu TryCreateMenu(object item, int rowHandle) {
            return null;
        }

        /// <summary>
        /// Получение значения для ячейки из источника данных
        /// </summary>
        /// <param name="item">Отображаемый объект</param>
        /// <param name="value">Значение (взяв объект совместно с данным свойством, можно корректно
        /// установить значение в ячейку (см. метод SetSourceValue(...))</param>
        /// <returns>false, если объект - болванка и нужно запихнуть в отображение пустую строку</returns>
        public virtual bool TryGetSourceValueForCell(object item, out object value) {
            value = null;
            return false;
        }

        /// <summary>
        /// Запись значения в источник данных (если он имеет данный тип свойства)
        /// </summary>
        /// <param name="item">Отображаемое значение</param>
        /// <param name="value">Значение, вводимое пользователем</param>
        public virtual void SetSourceValue(object item, object value) { }

        /// <summary>
        /// Признак незаполненного объекта
        /// </summary>
        /// <param name="item">Проверяемый объект</param>
        /// <returns>true, если объект пуст</returns>
        public bool IsDummy(object item) {
            return GetInnerItem(item) == null;
        }

        #region Вспомогательные методы

        /// <summary>
        /// Вычисление внутреннего объекта, обеспечивающего запись свойства
        /// </summary>
        /// <param name="item">Объект, должен быть итемом или 
        /// иметь блок, существенный для вычисления внутреннего объекта</param>
        /// <returns></returns>
        protected object GetInnerItem(object item) {
            // With no getter set, the row object itself is the target of the property.
            return _innerItemGetter != null ? _innerItemGetter(item) : item;
        }
        /// <summary>
        /// Обеспечение прохода по всем строкам грида, начиная со строки с переданным handle-ом
        /// </summary>
        /// <param name="startRowHandle">Строка отсчета</param>
        /// <param name="innerItemAction">Метод обработки внутреннего объекта</param>
        protected void ProceedListTillEnd(int startRowHandle, Action<object> innerItemAction) {
            // DataRowCount is read on every pass, so rows added or removed by the action change
            // where the loop stops.
            for (var i = startRowHandle; i < Form.GridView.DataRowCount; i++) {
                var row = Form.GridView.GetRow(i);
                if (row == null)
                    continue;
                var innerItem = GetInnerItem(row);
                // Rows whose inner object is null are dummies and are skipped rather than written.
                if (innerItem != null)
                    innerItemAction(innerItem);
            }
        }

        #endregion
    }

    /// <summary>
    /// Сервис гридовской колонки, обеспечивающий 
    /// работу со свойствами переданного компонента
    /// </summary>
    public class PropDescrGridColumnHelper : GridColumnHelperBase {
        readonly Type _componentType;
        readonly PropertyDescriptor _propertyDescriptor;

        public PropDescrGridColumnHelper(IItemsViewImplementation form, GridColumn gridColumn, Type componentType, string propName)
            : base(form, gridColumn) {
            _componentType = componentType;
            // Null when the component type has no property of that name; later get and set calls
            // then fail.
            _propertyDescriptor = TypeDescriptor.GetProperties(componentType)[propName];
        }

        /// <summary>
        /// Свойство, обеспечивающее возможность проверки принадлежности свойства к типу компонента
        /// </summary>
        public PropertyDescriptor PropertyDescriptor {
            get { return _propertyDescriptor; }
        }

        public override GridViewMenu TryCreateMenu(object item, int rowHandle) {
            var innerItem = GetInnerItem(item);
            if (innerItem == null)
                return null;
            return new CellMenu(this, item, rowHandle, innerItem);
        }

        public override bool TryGetSourceValueForCell(object item, out object value) {
            value = null;
            var innerItem = GetInnerItem(item);
            if (innerItem == null)
                return false;
            value = _propertyDescriptor.GetValue(innerItem);
            // Converts the raw property value to the column's unbound type so the grid gets a
            // value it can show.
            value = UiUtils.PrepareCellValue(GridColumn.UnboundType, value);
            return true;
        }

        public override void SetSourceValue(object item, object value) {
            var innerItem = GetInnerItem(item);
            if (innerItem == null)
                return;
            _propertyDescriptor.SetValue(innerItem, value);
        }

        protected class CellMenu : GridViewMenu {
            // Tag values that tell the two menu commands apart in OnMenuItemClick.
            const int ToInvokeTillEndNotNull = 2;
            const int ToInvokeTillEndNotNullWithinSelection = 12;

            readonly int _rowHandle;
            readonly object _innerItem;
            readonly PropDescrGridColumnHelper _columnHelper;
            readonly PropertyDescriptor _propertyDescriptor;

            public CellMenu(PropDescrGridColumnHelper columnHelper, object item, int rowHandle, object innerItem)
                : base(columnHelper.Form.GridView) {
                _columnHelper = columnHelper;
                _rowHandle = rowHandle;
                _innerItem = innerItem;
                _propertyDescriptor = columnHelper.PropertyDescriptor;
            }

            protected override void CreateItems() {
                Items.Clear();
                // A read-only column gets an empty menu, so nothing can be copied into it.
                if (_columnHelper.GridColumn.ReadOnly)
                    return;
                // The menu item tag chooses the action in OnMenuItemClick: 12 copies into the
                // selected rows, 2 copies down to the end of the list.
                if (View.SelectedRowsCount > 1)
                    Items.Add(CreateMenuItem("Продублировать значение в выделенном множестве", null, ToInvokeTillEndNotNullWithinSelection, true));
                else
                    Items.Add(CreateMenuItem("Продублировать значение до конца списка", null, ToInvokeTillEndNotNull, true));
            }

            protected override void OnMenuItemClick(object sender, EventArgs e) {
                // If a handler attached to the click has already handled it, the built-in action
                // does not run.
                if (RaiseClickEvent(sender, null))
                    return;
                var item = sender as DXMenuItem;
                if (item == null)
                    return;
                var tag = item.Tag;
                if (tag == null)
                    return;
                switch ((int)tag) {
                    case ToInvokeTillEndNotNull:
                        // Negative handles are group or special rows, which have no data object to
                        // copy from.
                        if (_rowHandle < 0)
                            return;
                        var value = _propertyDescriptor.GetValue(_innerItem);
                        // A null source value is never copied, so copying cannot clear cells.
                        if (value == null)
                            return;
                        // Starts one past the clicked row; the source row is left as is.
                        _columnHelper.ProceedListTillEnd(_rowHandle + 1,
                            it => _propertyDescriptor.SetValue(it, value));
                        // The form is refreshed once after all writes instead of after each row.
                        _columnHelper.Form.ResetForm();
                        break;
                    case ToInvokeTillEndNotNullWithinSelection:
                        var selectedValue = _propertyDescriptor.GetValue(_innerItem);
                        if (selectedValue == null)
                            return;
                        var rowHandles = View.GetSelectedRows();
                        // The source row is usually in the selection too, and writing its own
                        // value back to it changes nothing.
                        foreach (var rowHandle in rowHandles) {
                            if (rowHandle < 0)
                                continue;
                            var selectedRow = View.GetRow(rowHandle);
                            if (selectedRow == null)
                                continue;
                            var selectedItem = _columnHelper.GetInnerItem(selectedRow);
                            if (selectedItem == null)
                                continue;
                            _propertyDescriptor.SetValue(selectedItem, selectedValue);
                        }
                        _columnHelper.Form.ResetForm();
                        break;
                }
            }
        }
    }
}
