/*
 * Static helpers for setting up WinForms and DevExpress controls. Two methods bind a LookUpEdit to
 * a table or to a list of key/value pairs, one fills a menu strip with fixed entries, and
 * PrepareCellValue converts a value to the type an unbound grid column declares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using SSH.Eula.Util.Xml;

namespace TallaNix
{
    public static class UiUtils
    {
        /// <summary>
        /// For TagTypeSet.All the table from Utils.GetTagTypeTable is used, and any other set
        /// builds a new table through CreateTagTypeTable. The edit stores the Id, shows only the
        /// Name column three rows at a time, and takes its popup width from the control's width at
        /// the time of the call.
        /// </summary>
        public static void PopulateTagTypeControl(LookUpEdit control, TagTypeSet tagTypeSet = TagTypeSet.All) 
        {
            control.Properties.DataSource = tagTypeSet == TagTypeSet.All ? Utils.GetTagTypeTable() : Utils.CreateTagTypeTable(tagTypeSet);
            control.Properties.ValueMember = "Id";
            control.Properties.DisplayMember = "Name";
            control.Properties.ShowHeader = false;
            control.Properties.PopupFormMinSize = new System.Drawing.Size(50, 50);
            control.Properties.PopupWidth = control.Width;
            control.Properties.DropDownRows = 3;

            var cols = control.Properties.Columns;
            cols.Add(new LookUpColumnInfo("Name"));
        }

        /// <summary>
        /// DropDownRows equals the list length, so a list of 4 pairs shows all 4 at once. With
        /// showKey set, no column is added and the control's column list is left as it is.
        /// </summary>
        public static void PopulateControl<TKey>(LookUpEdit control, IList<KeyValuePair<TKey, string>> items, bool showKey) where TKey:struct
        {
            control.Properties.DataSource = items;
            control.Properties.ValueMember = "Key";
            control.Properties.DisplayMember = "Value";
            control.Properties.ShowHeader = false;
            control.Properties.PopupFormMinSize = new System.Drawing.Size(50, 50);
            control.Properties.PopupWidth = control.Width;
            control.Properties.DropDownRows = items.Count;

            if (showKey) return;
            var cols = control.Properties.Columns;
            cols.Add(new LookUpColumnInfo("Value"));
        }

        /// <summary>
        /// Adds two group items with two sub-items each, followed by two top-level items.
        /// </summary>
        public static void PopulateMenu(ToolStripItemCollection rootItems)
        {
            var mi = new ToolStripMenuItem { Text = "Группа 1" };
            var s = new ToolStripMenuItem { Text = "Узел 1" };
            mi.DropDownItems.Add(s);
            s = new ToolStripMenuItem { Text = "Узел 2" };
            mi.DropDownItems.Add(s);
            rootItems.Add(mi);

            mi = new ToolStripMenuItem { Text = "Группа 2" };
            s = new ToolStripMenuItem { Text = "Узел 1" };
            mi.DropDownItems.Add(s);
            s = new ToolStripMenuItem { Text = "Узел 2" };
            mi.DropDownItems.Add(s);
            rootItems.Add(mi);

            s = new ToolStripMenuItem { Text = "Узел 21" };
            rootItems.Add(s);
            s = new ToolStripMenuItem { Text = "Узел 22" };
            rootItems.Add(s);
        }

        /// <summary>
        /// Null comes back as null. Boolean, DateTime, Decimal and Integer columns go through
        /// XmlFns.ChangeType to bool, DateTime, decimal and int, a String column uses ToString, and
        /// any other column type returns the value unchanged.
        /// </summary>
        public static object PrepareCellValue(UnboundColumnType columnType, object value)
        {
            if (value != null)
            {
                switch (columnType)
                {
                    case UnboundColumnType.Boolean:
                        value = XmlFns.ChangeType(value, typeof (bool), null);
                        break;
                    case UnboundColumnType.DateTime:
                        value = XmlFns.ChangeType(value, typeof(DateTime), null);
                        break;
                    case UnboundColumnType.Decimal:
                        value = XmlFns.ChangeType(value, typeof(decimal), null);
                        break;
                    case UnboundColumnType.Integer:
                        value = XmlFns.ChangeType(value, typeof(int), null);
                        break;
                    case UnboundColumnType.String:
                        value = value.ToString();
                        break;
                }
            }
            return value;
        }
    }
}
