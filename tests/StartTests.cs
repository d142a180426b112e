/*
 * Check what building MainForm sets up with no player running: the configured log level, the
 * skin's text areas, image and command regions, the browse filters, skin discovery and fallback,
 * and the prevent-sleep timer. Internals are read and handlers called through Private, and logging
 * is checked by reading today's log file beside the program's assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using VLCRemote.Constants;
using Xunit;

namespace VLCRemote.Tests
{
    [Collection("UI")]
    public class StartTests
    {
        [Fact]
        public void MainFormLoadsConfigAndSkin()
        {
            using (MainForm form = new MainForm())
            {
                // The configuration the form reads is expected to set the shared Logger to Error.
                Assert.Equal(Logger.LogLevel.Error, Logger.GetInstance().Level);
                ImageScreen screen = Private.Get<ImageScreen>(form, "imageScreen");
                List<TextArea> texts = Private.Get<List<TextArea>>(screen, "textAreas");
                Assert.Equal("Not connected", texts.Single(t => t.Name == TextAreas.NowPlaying).Value);
                Assert.Equal("00:00:00 / 00:00:00", texts.Single(t => t.Name == TextAreas.Time).Value);
                Assert.Equal("0%", texts.Single(t => t.Name == TextAreas.Volume).Value);
                Assert.NotNull(Private.Get<System.Drawing.Image>(screen, "baseImage"));

                List<string> commands = Private.Get<List<string>>(screen, "commands");
                foreach (string command in new[] { "Play", "Stop", "Previous", "Next", "VolumeDown", "VolumeUp", "Browse", "Settings", "Exit" })
                {
                    // Contains rather than Equal, so the skin may define further regions besides
                    // these nine.
                    Assert.Contains(command, commands);
                }

                ComboBox filters = Private.Get<ComboBox>(Private.Get<BrowseForm>(form, "browseForm"), "comboBoxFilter");
                Assert.Equal(new[] { "All files", "Audio", "Video" }, filters.Items.Cast<string>());
            }
        }

        [Fact]
        public void OnlySkinFoldersThatFitAreListed()
        {
            string root = Path.Combine(Path.GetTempPath(), "skins" + Guid.NewGuid().ToString("N"));
            // Small and Big differ only in width, 320 against 640, and only Small may be listed;
            // the twin folder gets two configs, a.xml and b.xml, both named Twin, and neither may
            // be listed.
            WriteSkin(Path.Combine(root, "small"), "skin.xml", "Small", 320, 240);
            WriteSkin(Path.Combine(root, "big"), "skin.xml", "Big", 640, 240);
            WriteSkin(Path.Combine(root, "twin"), "a.xml", "Twin", 100, 100);
            WriteSkin(Path.Combine(root, "twin"), "b.xml", "Twin", 100, 100);
            try
            {
                using (MainForm form = new MainForm())
                {
                    Private.Call(form, "EnumSkinFolder", root);
                    Hashtable skins = Private.Get<Hashtable>(form, "skinsTable");
                    Assert.True(skins.ContainsKey("Small"));
                    Assert.False(skins.ContainsKey("Big"));
                    Assert.False(skins.ContainsKey("Twin"));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary skins never outlive the
                // test.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void UnknownSkinFallsBackToAListedOne()
        {
            using (MainForm form = new MainForm())
            {
                // An unknown name must end on a skin that was listed, and that same name must
                // reach the settings dialog and the registry.
                Private.Call(form, "ApplySkin", "NoSuchSkin");
                string active = Private.Get<string>(form, "activeSkin");
                Assert.True(Private.Get<Hashtable>(form, "skinsTable").ContainsKey(active));
                Assert.Equal(active, Private.Get<ConnectionForm>(form, "conForm").Skin);
                Assert.Equal(active, Registry.GetValue(RegEntry.RegKeyApp, RegEntry.RegNameSkin, null));
            }
        }

        [Fact]
        public void LoggerWritesAtOrBelowItsLevelOnly()
        {
            Logger log = Logger.GetInstance();
            Logger.LogLevel before = log.Level;
            // A fresh mark keeps lines from earlier runs in the same day's log from matching.
            string mark = Guid.NewGuid().ToString("N");
            try
            {
                log.Level = Logger.LogLevel.Warning;
                log.Warning("warning " + mark);
                log.Debug("debug " + mark);
            }
            finally
            {
                // Logger is one shared instance, so its level is restored even on failure;
                // MainFormLoadsConfigAndSkin expects Error.
                log.Level = before;
            }

            string text = LogText();
            Assert.Contains("warning " + mark, text);
            Assert.DoesNotContain("debug " + mark, text);
        }

        [Fact]
        public void PreventSleepTimerTicksAtLeastEveryThirtySecondsAndReachesTheLibrary()
        {
            using (MainForm form = new MainForm())
            {
                Timer timer = Private.Get<Timer>(form, "timerPreventSleep");
                Assert.True(timer.Enabled);
                Assert.Equal(30000, timer.Interval);
                Private.Call(form, "CreatePreventSleepTimer", 10);
                // A request of 10 seconds still leaves 30000 ms, while 45 seconds gives 45 × 1000
                // = 45000 ms.
                Assert.Equal(30000, timer.Interval);
                Private.Call(form, "CreatePreventSleepTimer", 45);
                Assert.Equal(45000, timer.Interval);

                // Split yields one piece more than the word occurs, so two Exception entries give
                // 3; the tick must add none to the log.
                int before = LogText().Split(new[] { "Exception" }, StringSplitOptions.None).Length;
                Private.Call(form, "OnTimerPreventSleepTick", timer, EventArgs.Empty);
                Assert.Equal(before, LogText().Split(new[] { "Exception" }, StringSplitOptions.None).Length);
            }
        }

        private static string LogText()
        {
            // The log is named after today's date in the folder of Logger's assembly; with no file
            // yet the text is empty, and a run across midnight reads a new file.
            string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Logger).Assembly.CodeBase).LocalPath), "log_" + DateTime.Now.ToString("MM_dd_yyyy") + ".txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        private static void WriteSkin(string folder, string file, string name, int width, int height)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, file), string.Format("<config><name>{0}</name><Width>{1}</Width><Height>{2}</Height></config>", name, width, height));
        }
    }
}
