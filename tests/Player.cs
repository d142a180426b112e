using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;
using VLCRemote.Constants;
using VlcHttp;

namespace VLCRemote.Tests
{
    /// <summary>
    /// The program's main form against the player's stand-in, started on a free port over a media
    /// folder made here; dialogs are answered from a timer on the UI thread, as a person would.
    /// </summary>
    sealed class Player : IDisposable
    {
        public readonly string Port = FreePort().ToString();
        public readonly string MediaFolder = Path.Combine(Path.GetTempPath(), "media" + Guid.NewGuid().ToString("N"));
        public readonly MainForm Form;
        private readonly VlcHttpServer server;

        public Player()
        {
            foreach (string folder in new[] { "Music", @"Music/Jazz", "Video" })
            {
                Directory.CreateDirectory(Path.Combine(this.MediaFolder, folder));
            }
            File.WriteAllBytes(Path.Combine(this.MediaFolder, "Music/a.mp3"), new byte[300]);
            File.WriteAllBytes(Path.Combine(this.MediaFolder, "Music/b.ogg"), new byte[100]);
            File.WriteAllBytes(Path.Combine(this.MediaFolder, "Music/notes.txt"), new byte[200]);
            File.WriteAllBytes(Path.Combine(this.MediaFolder, "top.mp3"), new byte[10]);

            this.server = new VlcHttpServer(int.Parse(this.Port), this.MediaFolder);
            this.server.Start();

            // The browse form starts in the remembered folder; every test starts at the root.
            Registry.SetValue(RegEntry.RegKeyApp, RegEntry.RegNameBrowseFolder, "");
            this.Form = new MainForm();
        }

        public VLCClient Client
        {
            get { return Private.Get<VLCClient>(this.Form, "vlcClient"); }
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Fills the Settings dialog and presses Done; refresh 0 leaves it unchecked.</summary>
        public static Action<Form> Settings(string server, string port, int refresh)
        {
            return dialog =>
            {
                Private.Get<TextBox>(dialog, "textServer").Text = server;
                Private.Get<TextBox>(dialog, "textPort").Text = port;
                Private.Get<CheckBox>(dialog, "checkBoxAutoRefresh").Checked = refresh > 0;
                if (refresh > 0)
                {
                    Private.Get<NumericUpDown>(dialog, "numericUpDownRefreshTimeout").Value = refresh;
                }
                Private.Call(dialog, "menuItemDone_Click", dialog, EventArgs.Empty);
            };
        }

        public void Connect(int refresh)
        {
            this.Answer(() => Private.Call(this.Form, "Connect"), Settings("127.0.0.1", this.Port, refresh));
        }

        /// <summary>What a click on the skin's region of that name does.</summary>
        public void Command(string name)
        {
            Private.Call(this.Form, "OnImageScreenCommandEvent", this.Form, new CommandEventArgs(name));
        }

        public string Text(string textArea)
        {
            ImageScreen screen = Private.Get<ImageScreen>(this.Form, "imageScreen");
            return Private.Get<List<TextArea>>(screen, "textAreas").Single(t => t.Name == textArea).Value;
        }

        public string Playlist()
        {
            using (WebClient web = new WebClient())
            {
                return web.DownloadString("http://127.0.0.1:" + this.Port + "/requests/playlist.xml");
            }
        }

        /// <summary>
        /// Runs the action and answers each modal dialog it shows with the next answer; a dialog
        /// beyond them is closed. Returns the titles of the dialogs shown; a failed assertion in an
        /// answer closes its dialog and is thrown here.
        /// </summary>
        public List<string> Answer(Action run, params Action<Form>[] answers)
        {
            Queue<Action<Form>> pending = new Queue<Action<Form>>(answers);
            List<string> seen = new List<string>();
            Exception failure = null;
            Form answered = null;

            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (dialog == null || dialog == answered)
                    {
                        return;
                    }
                    answered = dialog;
                    seen.Add(dialog.Text);
                    try
                    {
                        if (pending.Count == 0)
                        {
                            throw new InvalidOperationException("unexpected dialog " + dialog.Text);
                        }
                        pending.Dequeue()(dialog);
                    }
                    catch (Exception e)
                    {
                        failure = failure ?? e;
                        dialog.Close();
                    }
                };
                timer.Start();
                run();
            }

            if (failure != null)
            {
                throw failure;
            }
            return seen;
        }

        /// <summary>Runs the message loop until the condition holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        public void Dispose()
        {
            this.Form.Dispose();
            this.server.Stop();
            Directory.Delete(this.MediaFolder, true);
        }
    }
}
