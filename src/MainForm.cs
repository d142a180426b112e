/*
 * Main window of a remote control that sends commands to a media player through VLCClient and
 * shows its status on a skinnable ImageScreen. The constructor reads the main XML configuration
 * beside the executable, sets the log level, collects usable skin folders, builds the settings and
 * browse dialogs, and starts a timer that keeps the device awake. Clicks on the screen arrive as
 * named commands. Most commands first make sure a connection exists by showing the settings
 * dialog, then run and redraw status. A second timer, configured from the settings dialog, polls
 * the player and refreshes the shown state, volume and time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Xml;
using System.Data;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using VLCRemote.Constants;

namespace VLCRemote
{
    public class MainForm : System.Windows.Forms.Form
    {
        #region Class members
        /// <summary>
        /// Created once with the skin names and reused for every Connect, so its fields keep the
        /// last accepted settings.
        /// </summary>
        private ConnectionForm conForm;
        private BrowseForm browseForm;
        private VLCClient vlcClient;

        private XmlDocument xmlConfig;
        private Hashtable skinsTable;
        /// <summary>
        /// Name of the skin currently drawn; Connect compares it with the dialog's Skin to decide
        /// whether to reload.
        /// </summary>
        private string activeSkin;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Timer timerRefresh;
        private System.Windows.Forms.Timer timerPreventSleep;
        private ImageScreen imageScreen;

        /// <summary>
        /// P/Invoke into the Windows CE core library; resetting the system idle timer keeps the
        /// device from suspending for lack of input.
        /// </summary>
        [DllImport("CoreDll.dll")]
        public static extern void SystemIdleTimerReset();
        #endregion

        public MainForm()
        {

            InitializeComponent();
            this.vlcClient = new VLCClient(ConfigFiles.Commands);

            this.xmlConfig = new XmlDocument();
            this.skinsTable = new Hashtable();
            // CodeBase is a URI, so it is turned into a local path before its directory is taken.
            string curDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

            bool isValid = LoadXmlFile(Path.Combine(curDir, ConfigFiles.MainConfig), this.xmlConfig);
            // Without the main config nothing else is set up, so the form closes and the
            // application exits before the dialogs or timers are configured.
            if (!isValid)
            {
                Logger.GetInstance().Error("Failed to load main config file");
                MessageBox.Show("Couldn't load configuration File");
                this.Close();
                Application.Exit();
                return;
            }

            // An exception anywhere below is only logged, and the steps after the failing one do
            // not run.
            try
            {
                XmlNode mainConfigRoot = this.xmlConfig.SelectSingleNode(XMLTags.DecendantConfig);
                Logger log = Logger.GetInstance();
                log.Level = (Logger.LogLevel)Convert.ToInt32(mainConfigRoot.SelectSingleNode(XMLTags.LogLevel).InnerText);
                log.Debug("Log Created");

                EnumSkinFolder(mainConfigRoot.SelectSingleNode(XMLTags.SkinFolder).InnerText);

                // The settings dialog must exist before ApplySkin, which writes the chosen skin
                // name into it.
                this.conForm = new ConnectionForm(this.skinsTable);
                string currSkin = (string)Registry.GetValue(RegEntry.RegKeyApp, RegEntry.RegNameSkin, null);
                ApplySkin(currSkin);

                this.browseForm = new BrowseForm(this.vlcClient);

                XmlNode fileBrowseNode = this.xmlConfig.SelectSingleNode(XMLTags.DecendantFileBrowse);
                XmlNodeList filters = fileBrowseNode.SelectNodes(XMLTags.DecendantFilter);

                //passing each one of them to the browse form
                foreach (XmlNode filterNode in filters)
                {
                    // Each filter node supplies a display name and its extension list, passed to
                    // the browse form as plain text.
                    string filterName = filterNode.SelectSingleNode(XMLTags.Name).InnerText;
                    string filterExt = filterNode.SelectSingleNode(XMLTags.Extentions).InnerText;
                    this.browseForm.AddFilter(filterName, filterExt);
                }
                //create the prevent sleep timer according to the defined timeout in main configuration
                this.CreatePreventSleepTimer(Convert.ToInt32(mainConfigRoot.SelectSingleNode(XMLTags.SystemIdealTimeout).InnerText));
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(ex);
            }
        }

        /// <summary>
        /// The interval arrives in seconds, is raised to the configured minimum when smaller, and
        /// is converted to milliseconds; for example, 60 becomes 60000 ms.
        /// </summary>
        private void CreatePreventSleepTimer(int timeout)
        {
            //verify that the given timeout is minimum 30 seconds
            if (timeout < XMLTags.IdealTimeoutMinVal)
            {
                timeout = XMLTags.IdealTimeoutMinVal;
            }
            this.timerPreventSleep.Interval = timeout*1000;
            this.timerPreventSleep.Enabled = true;
        }

        private void EnumSkinFolder(string folder)
        {
            string curDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            string skinFolder = Path.Combine(curDir, folder);
            DirectoryInfo skinBaseFolder = new DirectoryInfo(skinFolder);
            DirectoryInfo[] skinFolders = skinBaseFolder.GetDirectories();
            XmlDocument skinConfig = new XmlDocument();

            //going over all the sub folders in the skin folder, looking for
            // folders that have the required skin config file.

            foreach (DirectoryInfo dir in skinFolders)
            {
                // A folder counts only if it holds exactly one file matching the skin config name.
                FileInfo[] skinFiles = dir.GetFiles(ConfigFiles.Skin);

                if (skinFiles.Length == 1)
                {
                    //skin file was found, check if valid
                    bool isValid = LoadXmlFile(skinFiles[0].FullName, skinConfig);

                    if (isValid)
                    {
                        try
                        {
                            XmlNode skinConfigRoot = skinConfig.SelectSingleNode(XMLTags.DecendantConfig);
                            string skinName = skinConfigRoot.SelectSingleNode(XMLTags.Name).InnerText;
                            int width = Convert.ToInt32(skinConfigRoot.SelectSingleNode(XMLTags.Width).InnerText);
                            int height = Convert.ToInt32(skinConfigRoot.SelectSingleNode(XMLTags.Height).InnerText);

                            //verifying that the required height and width
                            //is not larger than allowed
                            if ((this.ClientSize.Height >= height) && (this.ClientSize.Width >= width))
                            {
                                // Hashtable.Add throws on a duplicate name, and the catch below
                                // logs that, so the first folder found with a given name is kept.
                                this.skinsTable.Add(skinName, dir.FullName);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.GetInstance().Error(ex);
                        }
                    }
                }
            }

        }

        private void ApplySkin(string skinName)
        {
            // With no skins, neither the active skin nor the registry entry is touched.
            if ((null == this.skinsTable) || (0 == this.skinsTable.Count))
            {
                //no skin information is available, leave function
                return;
            }

            string skinPath = null;

            if (null != skinName)
            {
                //we got a skin name something is wrong if skinPath will be null after
                skinPath = (string)this.skinsTable[skinName];
                this.activeSkin = skinName;
            }

            if (null == skinPath)
            {
                //no skin was found yet, get first skin in the list and call it default
                IDictionaryEnumerator en = this.skinsTable.GetEnumerator();
                en.MoveNext();

                skinPath = (string)en.Value;
                this.activeSkin = (string)en.Key;
            }

            this.imageScreen.XmlSettingsFolder = skinPath;

            // The resolved name, possibly the default, is saved, so the next start and the
            // settings dialog both show the skin actually in use.
            Registry.SetValue(RegEntry.RegKeyApp, RegEntry.RegNameSkin, this.activeSkin);
            this.conForm.Skin = this.activeSkin;

        }

        private bool LoadXmlFile(string fullPath, XmlDocument xmlDoc)
        {
            if (null != xmlDoc)
            {
                if ((null != fullPath) && (File.Exists(fullPath)))
                {
                    try
                    {
                        // A null resolver stops the loader from fetching external DTDs or entities
                        // referenced by the file.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(fullPath);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.GetInstance().Error(ex);
                    }
                }
            }

            // False covers a null document, a null or missing path, and any load or parse error.
            return false;
        }

        /// <summary>
        /// Shows the settings dialog and acts only on OK. It applies a changed skin, connects with
        /// the dialog's server and port, then starts or stops polling and refreshes status once.
        /// </summary>
        private void Connect()
        {
            DialogResult drslt = this.conForm.ShowDialog();

            if (DialogResult.Cancel == drslt)
            {
                return;
            }

            if (this.conForm.Skin != this.activeSkin)
            {
                ApplySkin(this.conForm.Skin);
            }

            if (vlcClient.Connect(this.conForm.Server, this.conForm.Port))
            {
                // RefreshTimeout is -1 when auto-refresh is off, so the positive check separates
                // the two cases; for example, 5 seconds gives a 5000 ms interval.
                if (this.conForm.RefreshTimeout > 0)
                {
                    this.timerRefresh.Interval = this.conForm.RefreshTimeout * 1000;
                    this.timerRefresh.Enabled = true;
                }
                else
                {
                    this.timerRefresh.Enabled = false;
                }

                UpdateStatus();
            }
            else
            {
                // A failed connection also stops polling, so the tick never runs against a dead
                // link.
                this.timerRefresh.Enabled = false;
                MessageBox.Show("Could not connect, please verify your settings", "Error");
            }
        }

        private void Browse()
        {
            // browseForm is null only when the constructor stopped before creating it.
            if (null == this.browseForm)
            {
                this.browseForm = new BrowseForm(this.vlcClient);
            }

            DialogResult drslt = this.browseForm.ShowDialog();

            if (DialogResult.Cancel == drslt)
            {
                return;
            }

            // A command is sent only when the dialog returned a file with a path.
            if ((null!=this.browseForm.SelectedFile) && (null!=this.browseForm.SelectedFile.FullPath))
            {
                // Backslashes are doubled first and quotes escaped after, so the backslash added
                // before a quote is not doubled again. For example, C:\a'b becomes C:\\a\'b.
                string fPath = this.browseForm.SelectedFile.FullPath.Replace("\\", "\\\\");
                fPath = fPath.Replace("'","\\'");
                vlcClient.RunCommand(Commands.Add2Playlist, fPath);
            }
        }

        #region Event Handlers
        private void OnTimerRefreshTick(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // Returns quietly while disconnected, so timer ticks and command handlers do nothing
            // until a connection exists.
            if (!vlcClient.IsConnected)
            {
                return;
            }

            vlcClient.UpdateStatus();

            imageScreen.SetText(TextAreas.NowPlaying, vlcClient.GetParam(Parameters.State) + " - " + vlcClient.GetCurrentPlayedItem());
            // The raw volume is scaled to a percentage of Parameters.MaxVolume and truncated by
            // the cast; for example, a raw value of half the maximum shows 50%.
            int volume = (int)((double.Parse(vlcClient.GetParam(Parameters.Volume)) * 100) / Parameters.MaxVolume);
            imageScreen.SetText(TextAreas.Volume, volume+"%");

            long lPlayedSecond = long.Parse(vlcClient.GetParam(Parameters.Time));
            long lLengthSeconds = long.Parse(vlcClient.GetParam(Parameters.Length));

            // Seconds become TimeSpan values so the text reads hours:minutes:seconds; for example,
            // 125 shows as 00:02:05.
            TimeSpan playedSecond = TimeSpan.FromSeconds(lPlayedSecond);
            TimeSpan lengthSeconds = TimeSpan.FromSeconds(lLengthSeconds);

            imageScreen.SetText(TextAreas.Time, playedSecond.ToString() +" / "+ lengthSeconds.ToString());
        }

        private void OnImageScreenCommandEvent(object sender, CommandEventArgs e)
        {
            switch (e.name)
            {
                case Commands.Browse:
                    // Commands that need the player open the settings dialog while disconnected,
                    // and stop if the connection still fails.
                    if (!vlcClient.IsConnected)
                    {
                        this.Connect();

                        if (!vlcClient.IsConnected)
                        {
                            return;
                        }
                    }

                    this.Browse();
                    break;
                case Commands.Exit:
                    // Button2 makes No the default answer, so quitting needs an explicit Yes.
                    DialogResult diaRslt = MessageBox.Show("Quit?",
                                                            Assembly.GetExecutingAssembly().GetName().Name,
                                                            MessageBoxButtons.YesNo,
                                                            MessageBoxIcon.Question,
                                                            MessageBoxDefaultButton.Button2);
                    if (diaRslt == DialogResult.Yes)
                    {
                        this.Close();
                        Application.Exit();
                    }
                    break;
                case Commands.Settings:
                    this.Connect();
                    break;
                case Commands.Play:
                    if (!vlcClient.IsConnected)
                    {
                        this.Connect();

                        if (!vlcClient.IsConnected)
                        {
                            return;
                        }
                    }

                    // Status is fetched fresh so the toggle uses the current state. A stopped
                    // player is started; any other state, including playing, gets Pause.
                    vlcClient.UpdateStatus();
                    string status = vlcClient.GetParam(Parameters.State);
                    if ((null != status) && (status.ToLower() == States.Stop))
                    {
                        vlcClient.RunCommand(Commands.Play);
                    }
                    else
                    {
                        vlcClient.RunCommand(Commands.Pause);
                    }
                    break;
                default:
                    if (!vlcClient.IsConnected)
                    {
                        this.Connect();

                        if (!vlcClient.IsConnected)
                        {
                            return;
                        }
                    }

                    vlcClient.RunCommand(e.name);
                    break;
            }

            // Every command that is not cut short ends by redrawing status, which does nothing
            // while disconnected.
            UpdateStatus();
        }

        private void OnTimerPreventSleepTick(object sender, EventArgs args)
        {
            try
            {
                Logger.GetInstance().Debug("OnTimerPreventSleepTick:" + DateTime.Now.ToString("HH:mm:ss.ff"));
                // Called on every tick so the idle timer is reset before it can expire. Failures
                // are only logged, so the timer keeps firing.
                SystemIdleTimerReset();
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(ex);
            }
        }
        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.panelMain = new System.Windows.Forms.Panel();
            this.timerRefresh = new System.Windows.Forms.Timer();
            this.timerPreventSleep = new System.Windows.Forms.Timer();
            this.imageScreen = new ImageScreen();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.imageScreen);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(320, 240);
            // 
            // timerRefresh
            // 
            this.timerRefresh.Tick += new System.EventHandler(OnTimerRefreshTick);
            // 
            // timerPreventSleep
            // 
            this.timerPreventSleep.Tick += new System.EventHandler(OnTimerPreventSleepTick);
            // 
            // imageScreen
            // 
            this.imageScreen.BaseImage = null;
            this.imageScreen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imageScreen.Location = new System.Drawing.Point(0, 0);
            this.imageScreen.MouseDownImage = null;
            this.imageScreen.MouseOverImage = null;
            this.imageScreen.Name = "imageScreen";
            this.imageScreen.Size = new System.Drawing.Size(320, 240);
            this.imageScreen.TabIndex = 0;
            this.imageScreen.Text = "imageScreen";
            this.imageScreen.CommandEvent += new VLCRemote.ImageScreen.CommandEventHandler(this.OnImageScreenCommandEvent);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.Controls.Add(this.panelMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Location = new Point(0, 0);
            this.Name = "MainForm";
            this.Text = "VLC Remote";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.KeyPreview = true;
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
