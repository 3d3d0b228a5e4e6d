/*
 * Checks rules that hold below the user interface. These cover folder ids and moves in FolderTree,
 * the rerun of a LaggedExecutionManager action after it throws, a save-and-reload round trip of
 * folders and items, and when EnsureReplicaFile copies conf_folders.xml. The first two tests build
 * their objects directly; the others run inside an EditorApp.
 */
using System;
using System.IO;
using System.Linq;
using TallaNix.Data;
using TallaNix.Tests;
using TallaNix.UI.Sevices;
using Xunit;

namespace TallaNix.Editor.Tests
{
    public class EditorRulesTests
    {
        [Fact]
        public void Folder_ids_follow_the_largest_and_moves_keep_parent_and_order()
        {
            // Created only so that IsModified can be read at the end; the tree changes set it even
            // though this tree is not its model.
            var infr = new AppInfrastructure();
            var tree = new FolderTree();
            var a = tree.AddFolder(null, "A", null);
            var b = tree.AddFolder(700, null, "B", null);
            var c = tree.AddFolder(null, "C", null);
            // Without an id the first folder gets 501; after folder 700, the next automatic id
            // lies above 700.
            Assert.Equal(501, a.Id);
            Assert.True(c.Id > b.Id);
            Assert.Throws<ArgumentException>(() => tree.AddFolder(700, null, "B2", null));

            // The index counts among siblings: 2 puts A last, and -1 is refused.
            Assert.True(tree.TryMoveFolder(a, 2));
            Assert.Equal(new[] { "B", "C", "A" }, tree.TopFolders.Select(f => f.Title));
            Assert.False(tree.TryMoveFolder(a, -1));
            // C is already at top level, so this move returns false; moving B under its own child
            // is refused and both parents stay.
            Assert.False(tree.TryChangeParent(c, null));
            Assert.True(tree.TryChangeParent(c, b));
            Assert.Same(b, c.Parent);
            Assert.Equal(new[] { "B", "A" }, tree.TopFolders.Select(f => f.Title));
            Assert.Same(c, Assert.Single(b.Children));
            Assert.False(tree.TryChangeParent(b, c));
            Assert.Null(b.Parent);
            Assert.Same(b, c.Parent);
            Assert.True(infr.IsModified);
        }

        [Fact]
        public void A_lagged_action_that_threw_runs_again_on_the_next_order()
        {
            int runs = 0;
            // Throws only on the first run; the second order must still run the action.
            var manager = new LaggedExecutionManager(() => { if (++runs == 1) throw new InvalidOperationException(); });
            manager.OrderExecution();
            Assert.True(Ui.WaitFor(() => runs == 1));
            manager.OrderExecution();
            Assert.True(Ui.WaitFor(() => runs == 2));
            manager.Dispose();
        }

        [Fact]
        public void Saved_folders_load_back_with_items_with_and_without_a_point()
        {
            using (var app = new EditorApp())
            {
                var model = app.Infr.Model;
                var added = model.FolderTree.AddFolder("x", "Добавлена", model.FolderTree.Find(4));
                Assert.True(added.TryAddItem(model.ChannelCollection[2].RtuCollection[1].FindAccum(1), "Wq2"));
                Assert.True(added.TryAddItem(null, "noPoint"));
                // A point already in the folder is refused, while items without a point are
                // accepted.
                Assert.False(added.TryAddItem(added.Items[0].Tag, "again"));
                model.Serialize();
                model.Reload();

                var loaded = model.FolderTree.Find(added.Id);
                Assert.Equal("Добавлена", loaded.Title);
                Assert.Equal("x", loaded.Alias);
                Assert.Same(model.FolderTree.Find(4), loaded.Parent);
                Assert.Equal(new[] { "Wq2", "noPoint" }, loaded.Items.Select(i => i.Alias));
                Assert.Same(model.ChannelCollection[2].RtuCollection[1].FindAccum(1), loaded.Items[0].Tag);
                Assert.Null(loaded.Items[1].Tag);
                Assert.Equal(new[] { "Q35", "T_TR", "Wq", "Q35_OLD" }, model.FolderTree.Find(3).Items.Select(i => i.Alias));
            }
        }

        [Fact]
        public void Conf_folders_is_copied_only_when_the_server_time_differs()
        {
            using (var app = new EditorApp())
            {
                var serverFile = TestServer.FoldersFile(app.Root);
                var serverPath = app.Infr.GetServerRelativeTmsPath("conf_folders.xml");
                var local = app.Infr.GetReplicaTmsPath("conf_folders.xml");
                bool fileNotFound;
                // A local copy with the same time as the server file is left as it is.
                File.WriteAllText(local, "local");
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
    }
}
