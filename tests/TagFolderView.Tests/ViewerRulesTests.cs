/*
 * Unit tests pin down the viewer's display and input rules: command-line parsing, folder-config
 * loading, time-format building and an item's flag and time strings. Each test builds its own
 * objects. The loader test writes a config file into a ViewerApp's replica path and then calls
 * Reload before reading FolderTree.
 */
using System;
using System.IO;
using System.Linq;
using TallaNix.Data;
using TallaNix.UI.Folders.FolderView;
using Xunit;
using TagType = TallaNix.MetaData.TagType;

namespace TallaNix.Viewer.Tests
{
    public class ViewerRulesTests
    {
        [Fact]
        public void Command_lines_name_this_machine_for_a_dot_or_a_bare_tms_and_keep_the_second_server()
        {
            // A leading ".\" and a bare name both resolve to this machine's name, so the two
            // connection strings must be equal.
            var dot = CommandLineArgs.Prepare(new[] { @".\tms1" });
            var bare = CommandLineArgs.Prepare(new[] { "tms1" });
            Assert.Equal(Environment.MachineName + @"\tms1", dot.ConnectionString);
            Assert.Equal(dot.ConnectionString, bare.ConnectionString);
            Assert.False(bare.IsAutoStru);

            // "/STRU" turns on auto-structure mode and the surrounding spaces are trimmed. The
            // braced second server stays in the connection string, while Server and TmServer come
            // only from the part before the brace.
            var full = CommandLineArgs.Prepare(new[] { "/STRU", @" srv\tms{srv2\tms} ", "ignored" });
            Assert.Equal(@"srv\tms{srv2\tms}", full.ConnectionString);
            Assert.Equal("srv", full.Server);
            Assert.Equal("tms", full.TmServer);
            Assert.True(full.IsAutoStru);
            // The key is the prefix followed by the uppercased server and tm-server names.
            Assert.Equal("TagFolderViewSRVTMS", full.AppInstanceKey);
        }

        [Fact]
        public void The_loader_skips_folders_without_an_id_with_their_subfolders_and_items_without_a_full_tag()
        {
            using (var app = new ViewerApp())
            {
                // Folder id 0 is dropped along with its child id 7. Items whose tag has fewer than
                // four parts, or no tag at all, are skipped, which leaves only a and b.
                File.WriteAllText(app.Infr.GetReplicaTmsPath("conf_folders.xml"),
                    "<InterfaceSSHConfig><f id=\"0\" title=\"NoId\"><f id=\"7\" title=\"Lost\" /></f>" +
                    "<f id=\"8\" title=\"Good\"><items><i alias=\"a\" tag=\"1:1:1:1\" /><i alias=\"short\" tag=\"1:1:1\" />" +
                    "<i alias=\"notag\" /><i alias=\"b\" tag=\"2:1:1:1\" /></items><f id=\"9\" title=\"Sub\" /></f></InterfaceSSHConfig>");
                // Reload has to follow the file write, because FolderTree is read from the
                // reloaded model.
                app.Infr.Model.Reload();
                var tree = app.Infr.Model.FolderTree;
                var good = Assert.Single(tree.TopFolders);
                Assert.Equal(new[] { "a", "b" }, good.Items.Select(i => i.Alias));
                Assert.Equal("Sub", Assert.Single(good.Children).Title);
                Assert.Null(tree.Find(7));
                // The empty subfolder adds nothing to the total.
                Assert.Equal(2, good.TotalItemCount);
            }
        }

        [Fact]
        public void Time_formats_follow_the_major_part_and_the_milliseconds()
        {
            var settings = new MainGridSettings();
            Assert.Equal("yyyy.MM.dd HH:mm:ss.fff", settings.TimeFormat);
            settings.TimeFormatMajorPart = TimeFormatMajorPart.Month;
            settings.ShowMillisec = false;
            // Proceed rebuilds TimeFormat. Month as the major part drops the year, and turning
            // milliseconds off removes ".fff".
            settings.Proceed();
            Assert.Equal("MM.dd HH:mm:ss", settings.TimeFormat);
            settings.TimeFormatMajorPart = TimeFormatMajorPart.Day;
            settings.Proceed();
            Assert.Equal("dd HH:mm:ss", settings.TimeFormat);
        }

        [Fact]
        public void Item_flags_show_the_strongest_state_and_unset_times_stay_blank()
        {
            // The instance is discarded right away; only its construction before any Item matters
            // here.
            new AppInfrastructure();
            var item = new Item(null, new FolderItem(TagType.Status, 1, 1, 1)) { IsUnreliableManu = true, IsManuallySet = true };
            // Error outranks every other flag, and unreliable-manual outranks plain manual. With
            // no flags set, the string is null.
            Assert.Equal("Недостоверность(Руч)", item.FlagsString);
            item.IsUnreliableManu = false;
            Assert.Equal("Руч", item.FlagsString);
            item.IsError = true;
            Assert.Equal("ОШИБКА", item.FlagsString);
            item.IsError = false;
            item.IsManuallySet = false;
            Assert.Null(item.FlagsString);

            // UpdateTimeString is null until RemoteTime is set, and then it uses the default
            // format with milliseconds.
            Assert.Null(item.UpdateTimeString);
            item.RemoteTime = new DateTime(2026, 12, 14, 8, 5, 6, 789);
            Assert.Equal("2026.12.14 08:05:06.789", item.UpdateTimeString);
            Assert.Equal("ТС", item.TagTypeString);
        }
    }
}
