/*
 * Static helpers that bind DevExpress lookup editors to tag-type tables or key/value lists, fill a
 * menu with fixed sample entries, and convert raw property values to the type an unbound grid
 * column expects. Each helper works only on the arguments it receives and keeps no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using SSH.Eula.Util.Xml;

namespace TallaNix {
    /// <summary>
    /// Набор часто используемых функций
    /// </summary>
    public static class UiUtils {

        public static void PopulateTagTypeControl(LookUpEdit control, TagTypeSet tagTypeSet = TagTypeSet.All) {
            // The All set reuses the table returned by Utils.GetTagTypeTable; any other set gets a
            // table built for that set. Rows are keyed by Id and shown by Name.
            control.Properties.DataSource = tagTypeSet == TagTypeSet.All ?
                Utils.GetTagTypeTable() : Utils.CreateTagTypeTable(tagTypeSet);
            control.Properties.ValueMember = "Id";
            control.Properties.DisplayMember = "Name";
            control.Properties.ShowHeader = false;
            control.Properties.PopupFormMinSize = new Size(50, 50);
            // Width is read at call time, so resizing the editor later does not change the popup
            // width.
            control.Properties.PopupWidth = control.Width;
            control.Properties.DropDownRows = 3;
            control.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name"));
        }
        /// <summary>
        /// Key becomes the editor value and Value its text. DropDownRows equals the list count so
        /// every entry is visible at once. With showKey false only the Value column is added;
        /// otherwise no column is added here.
        /// </summary>
        public static void PopulateControl<TKey>(LookUpEdit control, IList<KeyValuePair<TKey, string>> items, bool showKey) where TKey : struct {
            control.Properties.DataSource = items;
            control.Properties.ValueMember = "Key";
            control.Properties.DisplayMember = "Value";
            control.Properties.ShowHeader = false;
            control.Properties.PopupFormMinSize = new Size(50, 50);
            control.Properties.PopupWidth = control.Width;
            control.Properties.DropDownRows = items.Count;
            if (!showKey)
                control.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Value"));
        }
        /// <summary>
        /// Adds a fixed tree to the given collection: two groups, each holding Узел 1 and Узел 2,
        /// then the top-level items Узел 21 and Узел 22. No click handlers are attached.
        /// </summary>
        public static void PopulateMenu(ToolStripItemCollection rootItems) {
            var menuItem = new ToolStripMenuItem { Text = "Группа 1" };
            var subMenuItem = new ToolStripMenuItem { Text = "Узел 1" };
            menuItem.DropDownItems.Add(subMenuItem);
            subMenuItem = new ToolStripMenuItem { Text = "Узел 2" };
            menuItem.DropDownItems.Add(subMenuItem);
            rootItems.Add(menuItem);
            menuItem = new ToolStripMenuItem { Text = "Группа 2" };
            subMenuItem = new ToolStripMenuItem { Text = "Узел 1" };
            menuItem.DropDownItems.Add(subMenuItem);
            subMenuItem = new ToolStripMenuItem { Text = "Узел 2" };
            menuItem.DropDownItems.Add(subMenuItem);
            rootItems.Add(menuItem);
            subMenuItem = new ToolStripMenuItem { Text = "Узел 21" };
            rootItems.Add(subMenuItem);
            subMenuItem = new ToolStripMenuItem { Text = "Узел 22" };
            rootItems.Add(subMenuItem);
        }

        /// <summary>
        /// Used by PropDescrGridColumnHelper when filling a cell. Null stays null. Boolean,
        /// DateTime, Decimal and Integer columns convert through XmlFns.ChangeType to bool,
        /// DateTime, decimal and Int32. String columns use ToString. Any other column type gets the
        /// value back unchanged.
        /// </summary>
        public static object PrepareCellValue(UnboundColumnType columnType, object value) {
            if (value == null)
                return null;
            switch (columnType) {
                case UnboundColumnType.Boolean:
                    return XmlFns.ChangeType(value, typeof(bool), null);
                case UnboundColumnType.DateTime:
                    return XmlFns.ChangeType(value, typeof(DateTime), null);
                case UnboundColumnType.Decimal:
                    return XmlFns.ChangeType(value, typeof(decimal), null);
                case UnboundColumnType.Integer:
                    return XmlFns.ChangeType(value, typeof(Int32), null);
                case UnboundColumnType.String:
                    return value.ToString();
            }
            return value;
        }
    }
}
