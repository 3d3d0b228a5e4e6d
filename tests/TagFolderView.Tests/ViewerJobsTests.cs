/*
 * Drives the viewer end to end. Most tests start a ViewerApp on a fresh sample server copy and act
 * through handlers, dialogs and settings reached with the Ui helpers. They then check the folder
 * model, the polled item values, grid and tree columns and the clipboard. Values arrive by polling
 * the server copy, so those checks wait with Ui.WaitFor. Dialog answers are registered with
 * Ui.OnDialog or Ui.AnswerMessageBox before the step that opens them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Menu;
using TallaNix.Tests;
using TallaNix.UI.Folders.FolderView;
using Xunit;

namespace TallaNix.Viewer.Tests
{
    public class ViewerJobsTests
    {
        [Fact]
        public void A_bad_command_line_prints_the_help_and_says_so()
        {
            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            string message = null;
            try
            {
                Ui.AnswerMessageBox(DialogResult.OK, text => message = text);
                // A path with a third part is not in the server\tms form, so Main reports a bad
                // command line.
                Ui.RunMain(typeof(AppInfrastructure), @"srv\tms\extra");
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("Шаблон командной строки", console.ToString());
            Assert.Contains("Неверные параметры командной строки", message);
        }

        [Fact]
        public void A_second_start_finds_the_first_and_brings_its_window_to_the_front()
        {
            using (var app = new ViewerApp())
            {
                var first = new AppSingleInstanceService();
                first.Initialize(app.Infr.CommandLineArgs.AppInstanceKey);
                try
                {
                    app.Form.WindowState = FormWindowState.Minimized;
                    Assert.True(Ui.WaitFor(() => app.Form.WindowState == FormWindowState.Minimized));
                    Ui.RunMain(typeof(AppInfrastructure), @"SAMPLE\TMS1");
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
        public void No_connection_gives_the_connection_error()
        {
            TestServer.Prepare();
            var infr = new AppInfrastructure();
            // NOSRV is not in the prepared server copy, so Initialize throws with a message naming
            // the path.
            var error = Assert.ThrowsAny<Exception>(() => infr.Initialize(CommandLineArgs.Prepare(new[] { @"NOSRV\TMS1" })));
            Assert.Equal(@"Нет соединения с сервером NOSRV\TMS1", error.Message);
        }

        [Fact]
        public void The_tree_shows_the_folders_with_counts_that_only_the_support_profile_sees()
        {
            using (var app = new ViewerApp())
            {
                var top = app.Infr.Model.FolderTree.TopFolders;
                Assert.Equal(new[] { "Подстанции", "Напряжения 10 кВ" }, top.Select(f => f.Title));
                // The counts are padded to six characters before the slash: folder 1 shows 10 / 0
                // and folder 4 shows 2 / 2.
                Assert.Equal("    10 / 0", top[0].UiNode.NativeNode.Info);
                Assert.Equal("     2 / 2", top[1].UiNode.NativeNode.Info);
                app.Infr.UserSettings.UserType = UserType.Support;
                // Changing UserType has no effect until UserSettingsChanged is raised; Support
                // shows treeListColumn2 and Consumer hides it, with VisibleIndex -1.
                app.Infr.UserSettingsChanged.Raise(null, null);
                Assert.Equal(1, app.Tree.View.treeListColumn2.VisibleIndex);
                app.Infr.UserSettings.UserType = UserType.Consumer;
                app.Infr.UserSettingsChanged.Raise(null, null);
                Assert.Equal(-1, app.Tree.View.treeListColumn2.VisibleIndex);
            }
        }

        [Fact]
        public void Conf_folders_is_copied_only_when_the_server_time_differs()
        {
            using (var app = new ViewerApp())
            {
                var serverFile = TestServer.FoldersFile(app.Root);
                var serverPath = app.Infr.GetServerRelativeTmsPath("conf_folders.xml");
                var local = app.Infr.GetReplicaTmsPath("conf_folders.xml");
                bool fileNotFound;
                File.WriteAllText(local, "local");
                // A local copy with the same time as the server file is left as it is.
                File.SetLastWriteTime(local, File.GetLastWriteTime(serverFile));
                app.Infr.EnsureReplicaFile(serverPath, local, out fileNotFound);
                Assert.Equal("local", File.ReadAllText(local));

                // A different server time makes the server file overwrite the local copy.
                File.SetLastWriteTime(serverFile, DateTime.Now.AddMinutes(5));
                app.Infr.EnsureReplicaFile(serverPath, local, out fileNotFound);
                Assert.Equal(File.ReadAllText(serverFile), File.ReadAllText(local));

                // With the server file gone, fileNotFound is set and the local copy is deleted.
                File.Delete(serverFile);
                app.Infr.EnsureReplicaFile(serverPath, local, out fileNotFound);
                Assert.True(fileNotFound);
                Assert.False(File.Exists(local));
            }
        }

        [Fact]
        public void Stru_builds_a_first_branch_of_channels_and_rtus_with_their_points()
        {
            using (var app = new ViewerApp(@"SAMPLE\TMS1", "/stru"))
            {
                var stru = app.Infr.Model.FolderTree.TopFolders[0];
                // In the viewer the branch title carries (*) and comes before the folders read
                // from the file.
                Assert.Equal("Структура(*)", stru.Title);
                Assert.Equal(new[] { "Канал 1 ПС Северная 110 кВ", "Канал 2 ПС Южная 35 кВ" }, stru.Children.Select(f => f.Title));
                var rtu = stru.Children[0].Children[0];
                Assert.Equal(new[] { "КП 1 ОРУ 110 кВ", "КП 2 ЗРУ 10 кВ" }, stru.Children[0].Children.Select(f => f.Title));
                // Points are listed by type, TC then TT then TI, and by number within each type.
                Assert.Equal(new[] { "#TC:1:1:1", "#TC:1:1:2", "#TC:1:1:3", "#TT:1:1:1", "#TT:1:1:2", "#TI:1:1:1" },
                    rtu.Items.Select(i => i.FullTagId.ToString()));
                Assert.Equal("Подстанции", app.Infr.Model.FolderTree.TopFolders[1].Title);
            }
        }

        [Fact]
        public void A_selected_folder_shows_polled_values_that_follow_the_server()
        {
            using (var app = new ViewerApp())
            {
                app.Tree.Seek(app.Infr.Model.FolderTree.Find(2));
                Func<ItemCollection> items = () => Ui.Get<ItemCollection>(app.Folders, "_items");
                // Values come from polling, so the test waits until the sixth item has one.
                Assert.True(Ui.WaitFor(() => items()[5].ValueString != null));
                // The expected strings are formatted with the current culture, like the grid;
                // decimals differ by item, so 152.64 shows with one decimal.
                Assert.Equal(new[] { "ВКЛ", "ОТКЛ", "ВКЛ", 114.27.ToString("N2"), 152.64.ToString("N1"), 1534872.5.ToString("N1") },
                    items().Select(i => i.ValueString));
                Assert.Equal("Выключатель В-110 Т1", items()[0].ObjectName);
                Assert.Equal("кВ", items()[3].Unit);
                Assert.Equal("Недостоверность(Апп)", items()[2].FlagsString);

                var points = TestServer.PointsFile(app.Root);
                // A value changed in the server's points file shows up on a later poll.
                File.WriteAllText(points, File.ReadAllText(points).Replace("114.27", "99.5"));
                Assert.True(Ui.WaitFor(() => items()[3].ValueString == 99.5.ToString("N2")));

                File.Delete(points);
                // Without the points file polling fails and the error label appears.
                Assert.True(Ui.WaitFor(() => app.Folders.View.errorLabelControl.Visible));
            }
        }

        [Fact]
        public void Subfolders_are_included_on_request_but_not_past_99000_items()
        {
            using (var app = new ViewerApp())
            {
                var substations = app.Infr.Model.FolderTree.Find(1);
                app.Tree.Seek(substations);
                var check = app.Folders.View.includeSubCheckEdit;
                check.Checked = true;
                // Folder 1 shows its subfolders' 10 items only while the box is checked, and
                // nothing when it is cleared.
                Assert.Equal(10, Ui.Get<ItemCollection>(app.Folders, "_items").Count);
                check.Checked = false;
                Assert.Empty(Ui.Get<ItemCollection>(app.Folders, "_items"));

                // At 99001 items the request is refused: the box unchecks itself and the list
                // stays empty.
                substations.TotalItemCount = 99001;
                check.Checked = true;
                Assert.False(check.Checked);
                Assert.Empty(Ui.Get<ItemCollection>(app.Folders, "_items"));
            }
        }

        [Fact]
        public void Settings_apply_to_grid_and_tree_at_once_and_are_kept_at_exit()
        {
            using (var app = new ViewerApp())
            {
                Ui.OnDialog("InputUserSettingsForm", form =>
                {
                    // User type index 1 becomes Support, as the second viewer below reads back.
                    Ui.Get<ComboBoxEdit>(form, "userTypeComboBoxEdit").SelectedIndex = 1;
                    Ui.Get<RadioGroup>(form, "timeFormatMajorRadioGroup").EditValue = 3;
                    Ui.Get<CheckEdit>(form, "showMillisecCheckEdit").Checked = false;
                    Ui.Get<CheckEdit>(form, "changeTimeVisibilityCheckEdit").Checked = false;
                    Ui.Get<SimpleButton>(form, "okButton").PerformClick();
                });
                Ui.Call(app.Folders.View, "settingsButton_Click", null, EventArgs.Empty);
                Assert.Equal("HH:mm:ss", app.Infr.UserSettings.MainGridSettings.TimeFormat);
                // The choices apply at once: the tag id column and tree column 2 are shown, and
                // the change time column is hidden.
                Assert.True(app.Folders.TagIdColumn.Visible);
                Assert.Equal(-1, app.Folders.ChangeTimeStringColumn.VisibleIndex);
                Assert.Equal(1, app.Tree.View.treeListColumn2.VisibleIndex);
            }
            // A second viewer reads the settings kept at the first viewer's exit.
            using (var app = new ViewerApp())
            {
                var settings = app.Infr.UserSettings;
                Assert.Equal(UserType.Support, settings.UserType);
                Assert.Equal("HH:mm:ss", settings.MainGridSettings.TimeFormat);
                Assert.False(settings.MainGridSettings.ChangeTimeVisibility);
                // Changed before this viewer exits, so the settings kept at exit no longer carry
                // this test's choices.
                settings.UserType = UserType.Consumer;
                settings.MainGridSettings.ChangeTimeVisibility = true;
                settings.MainGridSettings.TimeFormatMajorPart = TimeFormatMajorPart.Year;
                settings.MainGridSettings.ShowMillisec = true;
            }
        }

        [Fact]
        public void Export_puts_the_chosen_columns_on_the_clipboard()
        {
            using (var app = new ViewerApp())
            {
                app.Tree.Seek(app.Infr.Model.FolderTree.Find(4));
                // Waits until folder 4's second item has a polled value, so the export has values
                // to copy.
                Assert.True(Ui.WaitFor(() => Ui.Get<ItemCollection>(app.Folders, "_items")[1].ValueString != null));
                Ui.OnDialog("InputExportSettingsForm", form =>
                {
                    foreach (var name in new[] { "tagIdCheckEdit", "flagsCheckEdit", "updateTimeCheckEdit", "changeTimeCheckEdit" })
                        Ui.Get<CheckEdit>(form, name).Checked = false;
                    Ui.Get<SimpleButton>(form, "okButton").PerformClick();
                    // The answer for the message box after the export is registered from inside
                    // the dialog handler.
                    Ui.AnswerMessageBox(DialogResult.OK);
                });
                Ui.Call(app.Folders.View, "exportButton_Click", null, EventArgs.Empty);
                var nl = Environment.NewLine;
                // Each line ends with a tab before the newline, and an empty unit leaves an empty
                // field.
                Assert.Equal("Тип\tНаименование объекта\tЗначение\tЕдиница изм.\t" + nl +
                             "ТИТ\tНапряжение секции 10 кВ\t" + 10.52.ToString("N2") + "\tкВ\t" + nl +
                             "ТС\tВыключатель ввода 10 кВ\tВКЛ\t\t" + nl, Clipboard.GetText());
            }
        }

        [Fact]
        public void The_column_header_menu_has_no_best_fit_entry()
        {
            using (var app = new ViewerApp())
            {
                GridViewMenu shown = null;
                app.Folders.View.gridView1.PopupMenuShowing += (s, e) => shown = e.Menu;
                // A right click at 40, 8 lands on the column header.
                Ui.Call(app.Folders.View.gridControl, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 40, 8, 0));
                Assert.IsType<GridViewColumnMenu>(shown);
                // The header menu comes up with no items at all.
                Assert.Empty(shown.Items);
            }
        }

        [Fact]
        public void The_find_box_marks_matching_folders_and_their_parents()
        {
            using (var app = new ViewerApp())
            {
                Ui.Get<TextEdit>(app.Tree.View, "findTextEdit").Text = "SOU";
                var tree = app.Infr.Model.FolderTree;
                // After typing, folders 1 and 3 carry marks 2 and 1, and folders 2 and 4 carry
                // none.
                Assert.Equal(new[] { 2, 0, 1, 0 }, new[] { 1, 2, 3, 4 }.Select(id => tree.Find(id).Mark));
                Ui.Get<TextEdit>(app.Tree.View, "findTextEdit").Text = "";
                // An empty box clears every mark back to 0.
                Assert.All(new[] { 1, 2, 3, 4 }, id => Assert.Equal(0, tree.Find(id).Mark));
            }
        }
    }
}
