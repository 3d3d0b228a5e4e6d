/*
 * Drives the editor end to end through its user interface. Most tests start an EditorApp on a
 * fresh sample server copy and act through menus, dialogs, drag and drop or toolbar handlers
 * reached with the Ui helpers. They then check the folder model, the tree nodes and the files on
 * the server copy. Answers for dialogs and message boxes are registered with Ui.OnDialog or
 * Ui.AnswerMessageBox before the step that opens them. FolderMenuItem and RowMenuClick pick menu
 * items by exact caption, and Find with ids 1 to 4 reaches the sample folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Menu;
using TallaNix.Data;
using TallaNix.Forms;
using TallaNix.Tests;
using Xunit;

namespace TallaNix.Editor.Tests
{
    public class EditorJobsTests
    {
        private static void Click(DXMenuItem item)
        {
            // Fires the item's click through RaiseClick; the menu the item came from is never
            // shown on screen.
            Ui.Call(item, "RaiseClick");
        }

        private static DXMenuItem FolderMenuItem(EditorApp app, Folder folder, string caption)
        {
            // Lets the folder's tree node fill a fresh TreeListMenu, so the items are the ones its
            // context menu would offer; Single throws if the caption is missing or appears more
            // than once.
            var menu = new TreeListMenu(app.Tree.TreeControl);
            folder.UiNode.PopulateContextMenu(menu);
            return menu.Items.Single(i => i.Caption == caption);
        }

        /// <summary>
        /// Presses the right button on a cell of the folder grid and clicks the item of the menu
        /// that opens.
        /// </summary>
        private static void RowMenuClick(EditorApp app, int rowHandle, string column, string caption)
        {
            var grid = app.Folders.View.gridControl;
            // The full cell rectangle is taken, and the click lands five pixels inside its
            // top-left corner so the grid resolves it to this row and column.
            var bounds = grid.GetCellDisplayRectangle(grid.Columns[column].Index, rowHandle, false);
            Ui.Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, bounds.X + 5, bounds.Y + 5, 0));
            // Ui.OpenMenu returns the menu the right mouse-down opened; after the chosen item
            // runs, the menu is closed so it does not linger into the next call.
            var menu = Ui.OpenMenu();
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == caption).PerformClick();
            menu.Close();
        }

        private static string[] Aliases(Folder folder)
        {
            // Aliases in item order, the form most assertions compare against.
            return folder.Items.Select(i => i.Alias).ToArray();
        }

        [Fact]
        public void A_bad_command_line_prints_the_help_and_says_so()
        {
            var console = new StringWriter();
            var stdout = Console.Out;
            // Console output is captured to check the printed help, and the finally block puts the
            // original writer back so later tests write to the real console.
            Console.SetOut(console);
            string message = null;
            try
            {
                // OK closes the error box, and its text is kept for the check below.
                Ui.AnswerMessageBox(DialogResult.OK, text => message = text);
                // Main runs with no arguments, which is a bad command line.
                Ui.RunMain(typeof(AppInfrastructure));
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("Шаблон командной строки", console.ToString());
            Assert.Contains("Неверные параметры командной строки", message);
            // The dot in .\tms1 becomes this machine's name, and both parts are upper-cased and
            // joined without a separator: on a machine named pc1 the key is TagFolderEditPC1TMS1.
            Assert.Equal("TagFolderEdit" + Environment.MachineName.ToUpper() + "TMS1", CommandLineArgs.Prepare(new[] { @".\tms1" }).AppInstanceKey);
        }

        [Fact]
        public void A_second_start_finds_the_first_and_brings_its_window_to_the_front()
        {
            using (var app = new EditorApp())
            {
                var first = new AppSingleInstanceService();
                // Registers an instance service under the running editor's instance key, which the
                // second start must find.
                first.Initialize(app.Infr.CommandLineArgs.AppInstanceKey);
                try
                {
                    // Minimized first, so the later return to Normal shows the second start
                    // reached this window.
                    app.Form.WindowState = FormWindowState.Minimized;
                    Assert.True(Ui.WaitFor(() => app.Form.WindowState == FormWindowState.Minimized));
                    Ui.RunMain(typeof(AppInfrastructure), @"SAMPLE\TMS1");
                    // The second Main opens no MainForm of its own.
                    Assert.Single(Application.OpenForms.OfType<MainForm>());
                    Assert.True(Ui.WaitFor(() => app.Form.WindowState == FormWindowState.Normal));
                }
                finally
                {
                    first.Dispose();
                }
            }
        }

        [Fact]
        public void The_edit_lock_is_taken_and_released_or_its_holders_are_listed()
        {
            string grabs = null;
            // The prepare action only records where the lock file is; the editor writes its own
            // entry at start.
            using (var app = new EditorApp(root => grabs = Path.Combine(root, "SAMPLE", "grabs.txt")))
            {
                Assert.Contains(@"TM_SERVER\TMS1\conf_folders.xml", File.ReadAllText(grabs));
            }
            // After dispose the editor's entry is gone and the file is empty.
            Assert.Equal("", File.ReadAllText(grabs));

            string message = null;
            // A tab-separated entry for the same conf_folders.xml, held by another user, is in
            // place before the editor starts.
            var holder = "TM_SERVER\\TMS1\\conf_folders.xml\tivanov <PC7, 10:00:00 14.12.2026>\n";
            Ui.AnswerMessageBox(DialogResult.OK, text => message = text);
            using (var app = new EditorApp(root => File.WriteAllText(Path.Combine(root, "SAMPLE", "grabs.txt"), holder)))
            {
                Assert.Contains("ivanov <PC7, 10:00:00 14.12.2026>", message);
                // The held lock is reported, yet both top folders still load.
                Assert.Equal(2, app.Infr.Model.FolderTree.TopFolders.Count);
                grabs = Path.Combine(app.Root, "SAMPLE", "grabs.txt");
            }
            // The other holder's entry is left exactly as written.
            Assert.Equal(holder, File.ReadAllText(grabs));
        }

        [Fact]
        public void Points_and_folders_load_with_items_resolved_or_keeping_their_alias()
        {
            using (var app = new EditorApp())
            {
                var model = app.Infr.Model;
                // Channels come back in key order.
                Assert.Equal(new[] { "ПС Северная 110 кВ", "ПС Южная 35 кВ" }, model.ChannelCollection.Values.Select(c => c.ChannelName));
                Rtu rtu;
                // Looks up the RTU by channel 1 and RTU number 2.
                Assert.True(model.TryGetRtu(1, 2, out rtu));
                Assert.Equal("ЗРУ 10 кВ", rtu.RtuName);
                var south = model.FolderTree.Find(3);
                Assert.Equal(new[] { "Q35", "T_TR", "Wq", "Q35_OLD" }, Aliases(south));
                // The item's Tag is the very status object in the channel collection, so items
                // point into the loaded points.
                Assert.Same(model.ChannelCollection[2].RtuCollection[1].FindStatus(1), south.Items[0].Tag);
                Assert.Equal("Температура трансформатора", south.Items[1].ObjectName);
                // An alias that matches no point keeps its item, with a null Tag.
                Assert.Null(south.Items[3].Tag);
                // Loading alone does not mark the model modified.
                Assert.False(app.Infr.IsModified);
            }
        }

        [Fact]
        public void Folders_are_added_renamed_deleted_and_moved()
        {
            using (var app = new EditorApp())
            {
                var tree = app.Infr.Model.FolderTree;
                var u10 = tree.Find(4);
                // Registered before the click; it fills the name dialog as soon as the menu
                // command opens it.
                Ui.OnDialog("InputStringForm", form =>
                {
                    Ui.Get<TextEdit>(form, "valueTextEdit").Text = "Новая";
                    Ui.Get<SimpleButton>(form, "okButton").PerformClick();
                });
                Click(FolderMenuItem(app, u10, "Добавить папку"));
                var added = Assert.Single(u10.Children);
                Assert.Equal("Новая", added.Title);
                // The native tree node gets the same title, so model and view stay in step.
                Assert.Equal("Новая", added.UiNode.NativeNode.Title);
                Assert.True(app.Infr.IsModified);

                Ui.OnDialog("FolderPropsForm", form =>
                {
                    Ui.Get<TextEdit>(form, "aliasTextEdit").Text = "new";
                    Ui.Get<SimpleButton>(form, "okButton").PerformClick();
                });
                Click(FolderMenuItem(app, added, "Свойства папки"));
                Assert.Equal("new", added.Alias);
                Assert.Equal("new", added.UiNode.NativeNode.Alias);

                var treeList = app.Tree.TreeControl;
                // Ui.Prop gives the node's Native tree node, whose Bounds yield the drop points
                // below.
                var native = Ui.Prop<TreeNode>(added.UiNode.NativeNode, "Native");
                var target = Ui.Prop<TreeNode>(tree.Find(1).UiNode.NativeNode, "Native");
                // A drop one pixel below the top edge of folder 1 places the dragged folder before
                // it at top level.
                Ui.Call(treeList, "DropNode", native, new System.Drawing.Point(target.Bounds.X + 5, target.Bounds.Y + 1));
                Assert.Equal(new[] { "Новая", "Подстанции", "Напряжения 10 кВ" }, tree.TopFolders.Select(f => f.Title));
                Assert.Null(added.Parent);
                Assert.Null(u10.Children.FirstOrDefault());

                target = Ui.Prop<TreeNode>(u10.UiNode.NativeNode, "Native");
                // A drop at half the node's height makes the dragged folder a child of u10.
                Ui.Call(treeList, "DropNode", native, new System.Drawing.Point(target.Bounds.X + 5, target.Bounds.Y + target.Bounds.Height / 2));
                Assert.Same(added, Assert.Single(u10.Children));
                // A drop one pixel above the bottom edge places it after u10 at u10's level, here
                // last among the top folders.
                Ui.Call(treeList, "DropNode", native, new System.Drawing.Point(target.Bounds.X + 5, target.Bounds.Y + target.Bounds.Height - 1));
                Assert.Equal(new[] { "Подстанции", "Напряжения 10 кВ", "Новая" }, tree.TopFolders.Select(f => f.Title));

                Click(FolderMenuItem(app, tree.Find(1), "Удалить папку"));
                Assert.Equal(new[] { "Напряжения 10 кВ", "Новая" }, tree.TopFolders.Select(f => f.Title));
                // GetNodeIndex is zero-based, so index 1 means the moved folder is second in the
                // view, as it is in the model.
                Assert.Equal(2, treeList.GetNodeIndex(added.UiNode.NativeNode) + 1);
            }
        }

        [Fact]
        public void Rows_are_deleted_and_aliases_copied_down_or_into_the_selection()
        {
            using (var app = new EditorApp())
            {
                var north = app.Infr.Model.FolderTree.Find(2);
                app.Tree.Seek(north);
                // Copying down from row 1 sets every alias below it to Q2 and leaves row 0
                // untouched.
                RowMenuClick(app, 1, "Alias", "Продублировать значение до конца списка");
                Assert.Equal(new[] { "Q1", "Q2", "Q2", "Q2", "Q2", "Q2" }, Aliases(north));

                var view = app.Folders.View.gridView1;
                view.ClearSelection();
                view.SelectRow(0);
                view.SelectRow(2);
                // With rows 0 and 2 selected, the copy from row 0 writes Q1 into the other
                // selected row only.
                RowMenuClick(app, 0, "Alias", "Продублировать значение в выделенном множестве");
                Assert.Equal(new[] { "Q1", "Q2", "Q1", "Q2", "Q2", "Q2" }, Aliases(north));
                view.SelectRow(0);
                view.SelectRow(2);
                // Rows 0 and 2 are selected again, and deleting the selection removes both,
                // leaving four Q2 aliases.
                RowMenuClick(app, 2, "Alias", "Удалить выделенные строки");
                Assert.Equal(new[] { "Q2", "Q2", "Q2", "Q2" }, Aliases(north));

                view.ClearSelection();
                // With no selection only the clicked row goes, so four items become three.
                RowMenuClick(app, 0, "ObjectName", "Удалить строку");
                Assert.Equal(3, north.Items.Count);
                // Deleting to the end from row 1 removes rows 1 and 2 and leaves one item.
                RowMenuClick(app, 1, "ObjectName", "Удалить строки до конца списка");
                Assert.Equal("Напряжение шин 110 кВ", Assert.Single(north.Items).ObjectName);
                Assert.True(app.Infr.IsModified);
            }
        }

        [Fact]
        public void Points_found_in_the_tags_form_are_dropped_onto_the_folder_grid()
        {
            using (var app = new EditorApp())
            {
                var south = app.Infr.Model.FolderTree.Find(3);
                app.Tree.Seek(south);
                app.Infr.TagsFormController.ShowForm();
                var form = Ui.Get<TagsForm>(app.Infr.TagsFormController, "_form");
                // The tags form first lists all 11 points; the name search narrows the list to 4.
                Assert.Equal(11, form.gridView1.DataRowCount);
                form.nameTextEdit.Text = "выключатель";
                Ui.Call(form, "findButton_Click", null, EventArgs.Empty);
                Assert.Equal(4, form.gridView1.DataRowCount);

                var grid = app.Folders.View.gridControl;
                var oldRow = grid.GetCellDisplayRectangle(0, 3, false);
                // Converted to screen coordinates, because a drag event carries the mouse position
                // on screen.
                var onOldRow = grid.PointToScreen(new System.Drawing.Point(oldRow.X + 5, oldRow.Y + 5));
                var first = (Tag)form.gridView1.GetRow(0);
                // A single point dropped on an existing row replaces that row's Tag and keeps its
                // alias.
                Ui.Call(app.Folders.View, "gridControl_DragDrop", grid, new DragEventArgs(
                    new DataObject(new ExchangeContext { Items = new[] { first } }), 0, onOldRow.X, onOldRow.Y, DragDropEffects.Link, DragDropEffects.Link));
                Assert.Same(first, south.Items[3].Tag);
                Assert.Equal("Q35_OLD", south.Items[3].Alias);

                var tags = new[] { form.gridView1.GetRow(1), form.gridView1.GetRow(2), south.Items[0].Tag };
                Ui.Call(app.Folders.View, "gridControl_DragDrop", grid, new DragEventArgs(
                    new DataObject(new ExchangeContext { Items = tags }), 0, onOldRow.X, onOldRow.Y, DragDropEffects.Link, DragDropEffects.Link));
                // With several points the drop appends them after the four existing items instead
                // of replacing the row. The point already in the folder is not added again, so
                // exactly two new items follow.
                Assert.Equal(new[] { "#TC:1:1:2", "#TC:1:2:1" }, south.Items.Skip(4).Select(i => i.FullTagId.ToString()));
            }
        }

        [Fact]
        public void Stru_imports_the_structure_branch_first()
        {
            using (var app = new EditorApp(null, @"SAMPLE\TMS1", "/stru"))
            {
                var stru = app.Infr.Model.FolderTree.TopFolders[0];
                Assert.Equal("Структура", stru.Title);
                // The structure folder comes first in the model and in the tree view alike.
                Assert.Equal(0, app.Tree.TreeControl.GetNodeIndex(stru.UiNode.NativeNode));
                Assert.Equal(new[] { "Канал 1 ПС Северная 110 кВ", "Канал 2 ПС Южная 35 кВ" }, stru.Children.Select(f => f.Title));
                var rtu = stru.Children[1].Children.Single();
                Assert.Equal("КП 1 ОРУ 35 кВ", rtu.Title);
                // The single RTU of channel 2 lists its points grouped by type, TC then TT then
                // TI.
                Assert.Equal(new[] { "#TC:2:1:1", "#TT:2:1:1", "#TI:2:1:1" }, rtu.Items.Select(i => i.FullTagId.ToString()));
                // The import counts as a change that still needs saving.
                Assert.True(app.Infr.IsModified);
            }
        }

        [Fact]
        public void Save_uploads_conf_folders_and_tells_the_oik()
        {
            var listener = new SSH.Eula.Messaging.Listener(AppInfrastructure.OutMessageChannelName);
            string message = null;
            listener.MessageReceived += (s, e) => message = e.Text;
            // Registered before the editor starts, so the notice sent after saving is caught.
            listener.RegisterChannel();
            try
            {
                using (var app = new EditorApp())
                {
                    app.Infr.Model.FolderTree.Find(4).Title = "Сохранено";
                    // The save button handler is called directly, with null sender and arguments.
                    Ui.Call(app.Folders.View, "saveBarLargeButtonItem_ItemClick", null, null);
                    Assert.Contains("title=\"Сохранено\"", File.ReadAllText(TestServer.FoldersFile(app.Root)));
                    Assert.False(app.Infr.IsModified);
                    // The notice arrives later, hence the wait; its text names the server and TMS
                    // given on the command line.
                    Assert.True(Ui.WaitFor(() => message != null));
                    Assert.Equal("OikConfiguration:SAMPLE:TMS1", message);

                    var tree = app.Infr.Model.FolderTree;
                    // ToList takes a copy first, because RemoveFolder changes TopFolders while it
                    // is being walked.
                    foreach (var folder in tree.TopFolders.ToList()) tree.RemoveFolder(folder);
                    Ui.Call(app.Folders.View, "saveBarLargeButtonItem_ItemClick", null, null);
                    // An empty tree is still written: the saved file holds no <f element.
                    Assert.DoesNotContain("<f ", File.ReadAllText(TestServer.FoldersFile(app.Root)));
                }
            }
            finally
            {
                listener.UnRegisterChannel();
            }
        }

        [Fact]
        public void Reload_shows_a_wait_layout_then_the_folders_from_the_server()
        {
            using (var app = new EditorApp())
            {
                var file = TestServer.FoldersFile(app.Root);
                File.WriteAllText(file, File.ReadAllText(file).Replace("Напряжения 10 кВ", "С сервера"));
                // The server copy is changed and dated five minutes ahead, so the reload sees a
                // different time and copies it.
                File.SetLastWriteTime(file, DateTime.Now.AddMinutes(5));
                app.Tree.Seek(app.Infr.Model.FolderTree.Find(2));
                var grid = app.Folders.View.gridControl;
                grid.CurrentCell = grid.Rows[1].Cells[grid.Columns["Alias"].Index];
                grid.BeginEdit(true);
                // An alias edit is begun in folder 2 and not committed; after moving to folder 3,
                // that folder's aliases must be untouched.
                grid.EditingControl.Text = "LOCALEDIT";
                app.Tree.Seek(app.Infr.Model.FolderTree.Find(3));
                Assert.Equal(new[] { "Q35", "T_TR", "Wq", "Q35_OLD" }, Aliases(app.Infr.Model.FolderTree.Find(3)));
                Ui.Call(app.Folders.View, "reloadBarLargeButtonItem_ItemClick", null, null);
                var content = Ui.Get<Control>(app.Form, "contentPanel");
                // Right after the reload command a label, the wait layout, fills the content
                // panel.
                Assert.IsType<LabelControl>(content.Controls[0]);
                // InOperation stays true until the reload finishes.
                Assert.True(Ui.WaitFor(() => !app.Infr.InOperation));
                Assert.Equal("С сервера", app.Infr.Model.FolderTree.Find(4).Title);
                Assert.Same(Ui.Get<Control>(app.Form, "layoutPanel"), content.Controls[0]);
                Assert.Equal("С сервера", app.Infr.Model.FolderTree.Find(4).UiNode.NativeNode.Title);
                // After the reload the grid is bound to folder 1's item collection, not to folder
                // 3, which was selected before.
                Assert.Same(app.Infr.Model.FolderTree.Find(1).Items, app.Folders.View.itemsBindingSource.DataSource);
            }
        }

        [Fact]
        public void Closing_with_unsaved_changes_asks_whether_to_save()
        {
            using (var app = new EditorApp())
            {
                app.Infr.Model.FolderTree.Find(4).Title = "Не сохранено";
                // Cancel keeps the form open along with the unsaved change.
                Ui.AnswerMessageBox(DialogResult.Cancel);
                app.Form.Close();
                Assert.True(app.Form.Visible);

                // No closes without saving, so the server file keeps the old title.
                Ui.AnswerMessageBox(DialogResult.No);
                app.Form.Close();
                Assert.False(app.Form.Visible);
                Assert.DoesNotContain("Не сохранено", File.ReadAllText(TestServer.FoldersFile(app.Root)));
            }
        }
    }
}
