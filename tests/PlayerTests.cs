/*
 * Drive the main form end to end against a VlcHttpServer: each test builds its own Player, which
 * makes a media folder, starts the server on a free port and creates MainForm, and disposing the
 * Player tears all of that down. Dialogs are answered through Player.Answer, handlers and fields
 * are reached by reflection through Private, and results are read from the skin's text areas, the
 * registry and the server's playlist.xml.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using VLCRemote.Constants;
using Xunit;

namespace VLCRemote.Tests
{
    /// <summary>
    /// Shares the UI collection with StartTests, so the two classes never run side by side on the
    /// same registry key and forms.
    /// </summary>
    [Collection("UI")]
    public class PlayerTests
    {
        /// <summary>
        /// Answer for a dialog that only has to be dismissed, here the Error dialog after a failed
        /// connect.
        /// </summary>
        private static readonly Action<Form> Close = dialog => dialog.Close();

        [Fact]
        public void SettingsDoneStoresServerAndPortAndConnects()
        {
            using (Player player = new Player())
            {
                player.Connect(5);

                Assert.True(player.Client.IsConnected);
                Assert.Equal("127.0.0.1", Registry.GetValue(RegEntry.RegKeyApp, RegEntry.RegNameServer, null));
                Assert.Equal(player.Port, Registry.GetValue(RegEntry.RegKeyApp, RegEntry.RegNamePort, null));
                Timer refresh = Private.Get<Timer>(player.Form, "timerRefresh");
                Assert.True(refresh.Enabled);
                // The 5 seconds given in the dialog become 5 × 1000 = 5000 ms.
                Assert.Equal(5000, refresh.Interval);
            }
        }

        [Theory]
        [InlineData("127.0.0.1", false)]
        [InlineData("", true)]
        public void WrongOrEmptySettingsShowTheError(string server, bool rightPort)
        {
            using (Player player = new Player())
            {
                // FreePort hands out a port the system has just released, and the server already
                // holds its own port, so nothing listens on this one and connecting fails.
                string port = rightPort ? player.Port : Player.FreePort().ToString();
                var seen = player.Answer(() => Private.Call(player.Form, "Connect"), Player.Settings(server, port, 1), Close);

                // Answer lists titles in the order the dialogs appeared: Settings gets the bad
                // values and Error gets Close, and any further dialog would fail the test because
                // no answer is left for it.
                Assert.Equal(new[] { "Settings", "Error" }, seen);
                Assert.False(player.Client.IsConnected);
                Assert.False(Private.Get<Timer>(player.Form, "timerRefresh").Enabled);
            }
        }

        [Fact]
        public void SettingsCancelChangesNothing()
        {
            using (Player player = new Player())
            {
                player.Connect(0);
                // Reopening Settings on a connected form, typing other values and pressing Cancel
                // must leave the dialog's server, the stored port and the live connection as they
                // were.
                player.Answer(() => Private.Call(player.Form, "Connect"), dialog =>
                {
                    Private.Get<TextBox>(dialog, "textServer").Text = "otherhost";
                    Private.Get<TextBox>(dialog, "textPort").Text = "1";
                    Private.Call(dialog, "menuItemCancel_Click", dialog, EventArgs.Empty);
                });

                ConnectionForm settings = Private.Get<ConnectionForm>(player.Form, "conForm");
                Assert.Equal("127.0.0.1", settings.Server);
                Assert.Equal(player.Port, Registry.GetValue(RegEntry.RegKeyApp, RegEntry.RegNamePort, null));
                Assert.True(player.Client.IsConnected);
            }
        }

        [Fact]
        public void StatusShowsStateItemVolumeAndTimeAndTheTimerRefreshesIt()
        {
            using (Player player = new Player())
            {
                player.Connect(1);
                // The item name shown is the part of the stored path after its last backslash,
                // here a.mp3.
                player.Client.RunCommand("Add2Playlist", @"C:\\Music\\a.mp3");
                player.Command("Play");

                Assert.Equal("playing - a.mp3", player.Text(TextAreas.NowPlaying));
                // The server starts at volume 256, half of its 512 maximum, so the display reads
                // 50%.
                Assert.Equal("50%", player.Text(TextAreas.Volume));
                // Both values start at zero: played time is cut to whole seconds, and the server's
                // length is always 0.
                Assert.Equal("00:00:00 / 00:00:00", player.Text(TextAreas.Time));
                // Only the 1 second refresh timer, ticking while WaitFor runs, fetches the status
                // again, so the display must reach one second within the 5 allowed.
                Assert.True(Player.WaitFor(() => player.Text(TextAreas.Time) == "00:00:01 / 00:00:00", 5));
            }
        }

        [Fact]
        public void PlayConnectsOnDemandThenStartsAndPauses()
        {
            using (Player player = new Player())
            {
                player.Answer(() => player.Command("Play"), dialog => Private.Call(dialog, "menuItemCancel_Click", dialog, EventArgs.Empty));
                Assert.False(player.Client.IsConnected);
                Assert.Equal("Not connected", player.Text(TextAreas.NowPlaying));

                player.Answer(() => player.Command("Play"), Player.Settings("127.0.0.1", player.Port, 0));
                // The playlist is still empty, and the server's pl_play does nothing on an empty
                // playlist, so the state stays stop and no name follows the dash.
                Assert.Equal("stop - ", player.Text(TextAreas.NowPlaying));

                player.Client.RunCommand("Add2Playlist", @"C:\\top.mp3");
                player.Command("Play");
                Assert.Equal("playing - top.mp3", player.Text(TextAreas.NowPlaying));
                player.Command("Play");
                Assert.Equal("paused - top.mp3", player.Text(TextAreas.NowPlaying));
                player.Command("Play");
                Assert.Equal("playing - top.mp3", player.Text(TextAreas.NowPlaying));
            }
        }

        [Fact]
        public void SkinCommandsAreSentToThePlayer()
        {
            using (Player player = new Player())
            {
                player.Connect(0);
                player.Client.RunCommand("Add2Playlist", @"C:\\Music\\a.mp3");
                player.Client.RunCommand("Add2Playlist", @"C:\\Music\\b.ogg");
                player.Command("Play");

                // With two items and the first current, the server's Move computes (0 + 1 + 2) % 2
                // = 1, which is the second item, b.ogg.
                player.Command("Next");
                Assert.Equal("playing - b.ogg", player.Text(TextAreas.NowPlaying));
                player.Command("VolumeUp");
                Assert.Equal("56%", player.Text(TextAreas.Volume));
                player.Command("Stop");
                Assert.Equal("stop - b.ogg", player.Text(TextAreas.NowPlaying));
            }
        }

        [Fact]
        public void BrowseListsFoldersFirstSortsFiltersGoesUpAndCancelAddsNothing()
        {
            using (Player player = new Player())
            {
                player.Connect(0);
                player.Answer(() => player.Command("Browse"), dialog =>
                {
                    ListView list = Private.Get<ListView>(dialog, "listViewFiles");
                    Func<string[]> names = () => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                    // Lists the remembered folder, which Player set to empty, so the root appears
                    // with folders first and then files.
                    Private.Call(dialog, "OnActivatedBrowseForm", dialog, EventArgs.Empty);
                    Assert.Equal(new[] { "Music", "Video", "top.mp3" }, names());

                    list.Items[0].Selected = true;
                    Private.Call(dialog, "OnListViewFilesItemActivated", list, EventArgs.Empty);
                    Assert.Equal("Music", dialog.Text);
                    Assert.Equal(new[] { "Jazz", "a.mp3", "b.ogg", "notes.txt" }, names());

                    Private.Call(dialog, "OnListViewFilesColumnClick", list, new ColumnClickEventArgs(1));
                    // Column 1 gives the order of the sizes Player wrote, b.ogg 100, notes.txt 200
                    // and a.mp3 300 bytes, with the folder Jazz kept first.
                    Assert.Equal(new[] { "Jazz", "b.ogg", "notes.txt", "a.mp3" }, names());

                    Private.Get<ComboBox>(dialog, "comboBoxFilter").SelectedIndex = 1;
                    // Filter index 1 is Audio, which hides notes.txt but keeps the folder and the
                    // size order.
                    Assert.Equal(new[] { "Jazz", "b.ogg", "a.mp3" }, names());

                    Private.Call(dialog, "menuItemUp_Click", dialog, EventArgs.Empty);
                    Assert.Equal(new[] { "Music", "Video", "top.mp3" }, names());

                    Private.Call(dialog, "menuItemExit_Click", dialog, EventArgs.Empty);
                });

                // Exit closes the dialog without adding anything, so the server's playlist.xml
                // holds no leaf.
                Assert.DoesNotContain("<leaf", player.Playlist());
            }
        }

        [Fact]
        public void ChosenFileIsAddedAndPlaysAndItsFolderIsRemembered()
        {
            using (Player player = new Player())
            {
                player.Connect(0);
                player.Answer(() => player.Command("Browse"), dialog =>
                {
                    ListView list = Private.Get<ListView>(dialog, "listViewFiles");
                    Private.Call(dialog, "OnActivatedBrowseForm", dialog, EventArgs.Empty);
                    list.Items[0].Selected = true;
                    Private.Call(dialog, "OnListViewFilesItemActivated", list, EventArgs.Empty);
                    list.Items[1].Selected = true;
                    Private.Call(dialog, "menuItemOK_Click", dialog, EventArgs.Empty);
                });
                player.Command("Play");

                Assert.Equal("playing - a.mp3", player.Text(TextAreas.NowPlaying));
                // OK stores the chosen file's folder without a trailing backslash, and a new
                // BrowseForm starts there.
                Assert.Equal(@"C:\Music", Registry.GetValue(RegEntry.RegKeyApp, RegEntry.RegNameBrowseFolder, null));
                Assert.Equal(@"C:\Music", Private.Get<string>(new BrowseForm(player.Client), "currentFolder"));
            }
        }
    }
}
