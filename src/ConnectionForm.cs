/*
 * Modal settings dialog that collects the server address, port, auto-refresh interval and skin
 * name, and exposes them through read-only properties after it closes. Server and port are read
 * from the registry when the form is built and written back on Done. The refresh interval lives
 * only in memory, where -1 means refresh is off, and the owner supplies the skin name through
 * Skin. On each load the accepted values are copied into the controls, and Done copies the
 * controls back, so edits are kept only when the user confirms.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using VLCRemote.Constants;

namespace VLCRemote
{
    public class ConnectionForm : System.Windows.Forms.Form
    {
        #region Class members

        private System.ComponentModel.IContainer components;
        private MainMenu connectionFormMenu;
        private MenuItem menuItemDone;
        private MenuItem menuItemCancel;
        private Panel panelMain;
        private CheckBox checkBoxAutoRefresh;
        private NumericUpDown numericUpDownRefreshTimeout;
        private TextBox textServer;
        private TextBox textPort;
        private Label labelTimeout;
        private ComboBox comboBoxSkin;

        /// <summary>
        /// Each key press is tested as a one-character string, and inside a character class \b
        /// means backspace. The port box therefore accepts only digits and backspace: for example
        /// '7' passes and 'a' is swallowed.
        /// </summary>
        private static Regex validPortChars = new Regex(@"[0-9\b]");
        /// <summary>
        /// The server box allows ASCII letters, digits, dots and backspace; any other character,
        /// such as '-' or ':', is dropped.
        /// </summary>
        private static Regex validServerChars = new Regex(@"[a-zA-Z0-9\b\.]");

        private string server = "";
        private string port = "";
        /// <summary>
        /// Holds -1 while auto-refresh is off; otherwise it holds seconds within the up-down
        /// control's 1 to 60 range.
        /// </summary>
        private int refreshTimeout = -1;
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.labelTimeout = new System.Windows.Forms.Label();
            this.connectionFormMenu = new System.Windows.Forms.MainMenu();
            this.menuItemDone = new System.Windows.Forms.MenuItem();
            this.menuItemCancel = new System.Windows.Forms.MenuItem();
            this.panelMain = new System.Windows.Forms.Panel();
            this.textPort = new System.Windows.Forms.TextBox();
            this.textServer = new System.Windows.Forms.TextBox();
            this.numericUpDownRefreshTimeout = new System.Windows.Forms.NumericUpDown();
            this.checkBoxAutoRefresh = new System.Windows.Forms.CheckBox();
            this.comboBoxSkin = new System.Windows.Forms.ComboBox();
            System.Windows.Forms.Label labelPort = new System.Windows.Forms.Label();
            System.Windows.Forms.Label labelServer = new System.Windows.Forms.Label();
            System.Windows.Forms.Label labelSkin = new System.Windows.Forms.Label();
            System.Windows.Forms.Label labelNone = new System.Windows.Forms.Label();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelPort
            // 
            labelPort.Location = new System.Drawing.Point(20, 52);
            labelPort.Name = "labelPort";
            labelPort.Size = new System.Drawing.Size(81, 16);
            labelPort.Text = "Port:";
            // 
            // labelServer
            // 
            labelServer.Location = new System.Drawing.Point(20, 7);
            labelServer.Name = "labelServer";
            labelServer.Size = new System.Drawing.Size(106, 16);
            labelServer.Text = "Server Name / IP:";
            // 
            // labelTimeout
            // 
            this.labelTimeout.Enabled = false;
            this.labelTimeout.Location = new System.Drawing.Point(192, 102);
            this.labelTimeout.Name = "labelTimeout";
            this.labelTimeout.Size = new System.Drawing.Size(106, 24);
            this.labelTimeout.Text = "sec.";
            // 
            // connectionFormMenu
            // 
            this.connectionFormMenu.MenuItems.Add(this.menuItemDone);
            this.connectionFormMenu.MenuItems.Add(this.menuItemCancel);
            // 
            // menuItemDone
            // 
            this.menuItemDone.Text = "Done";
            this.menuItemDone.Click += new System.EventHandler(this.menuItemDone_Click);
            // 
            // menuItemCancel
            // 
            this.menuItemCancel.Text = "Cancel";
            this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(labelNone);
            this.panelMain.Controls.Add(labelSkin);
            this.panelMain.Controls.Add(this.comboBoxSkin);
            this.panelMain.Controls.Add(this.textPort);
            this.panelMain.Controls.Add(this.textServer);
            this.panelMain.Controls.Add(this.labelTimeout);
            this.panelMain.Controls.Add(this.numericUpDownRefreshTimeout);
            this.panelMain.Controls.Add(this.checkBoxAutoRefresh);
            this.panelMain.Controls.Add(labelPort);
            this.panelMain.Controls.Add(labelServer);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(320, 188);
            // 
            // textPort
            // 
            this.textPort.Location = new System.Drawing.Point(20, 72);
            this.textPort.Name = "textPort";
            this.textPort.Size = new System.Drawing.Size(130, 21);
            this.textPort.TabIndex = 15;
            this.textPort.KeyPress += new KeyPressEventHandler(OnKeyPressPortTextBox);
            // 
            // textServer
            // 
            this.textServer.Location = new System.Drawing.Point(20, 27);
            this.textServer.Name = "textServer";
            this.textServer.Size = new System.Drawing.Size(130, 21);
            this.textServer.TabIndex = 10;
            this.textServer.KeyPress += new KeyPressEventHandler(OnKeyPressServerTextBox);
            // 
            // numericUpDownRefreshTimeout
            // 
            this.numericUpDownRefreshTimeout.Enabled = false;
            this.numericUpDownRefreshTimeout.Location = new System.Drawing.Point(138, 99);
            this.numericUpDownRefreshTimeout.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numericUpDownRefreshTimeout.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownRefreshTimeout.Name = "numericUpDownRefreshTimeout";
            this.numericUpDownRefreshTimeout.Size = new System.Drawing.Size(48, 22);
            this.numericUpDownRefreshTimeout.TabIndex = 6;
            this.numericUpDownRefreshTimeout.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // checkBoxAutoRefresh
            // 
            this.checkBoxAutoRefresh.Location = new System.Drawing.Point(20, 102);
            this.checkBoxAutoRefresh.Name = "checkBoxAutoRefresh";
            this.checkBoxAutoRefresh.Size = new System.Drawing.Size(115, 16);
            this.checkBoxAutoRefresh.TabIndex = 5;
            this.checkBoxAutoRefresh.Text = "Refresh every";
            this.checkBoxAutoRefresh.CheckStateChanged += new System.EventHandler(this.checkBoxAutoRefresh_CheckStateChanged);
            // 
            // comboBoxSkin
            // 
            this.comboBoxSkin.Location = new System.Drawing.Point(20, 155);
            this.comboBoxSkin.Name = "comboBoxSkin";
            this.comboBoxSkin.Size = new System.Drawing.Size(199, 22);
            this.comboBoxSkin.TabIndex = 19;
            // 
            // labelSkin
            // 
            labelSkin.Location = new System.Drawing.Point(20, 135);
            labelSkin.Name = "labelSkin";
            labelSkin.Size = new System.Drawing.Size(81, 16);
            labelSkin.Text = "Skin:";
            // 
            // labelNone
            // 
            labelNone.BackColor = System.Drawing.Color.Gray;
            labelNone.Location = new System.Drawing.Point(14, 128);
            labelNone.Name = "labelNone";
            labelNone.Size = new System.Drawing.Size(208, 2);
            // 
            // ConnectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 188);
            this.Controls.Add(this.panelMain);
            this.Menu = this.connectionFormMenu;
            this.Name = "ConnectionForm";
            this.Text = "Settings";
            this.Load += new EventHandler(OnLoadConnectionForm);
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Properties

        public string Server
        {
            get { return server; }
        }

        public string Port
        {
            get { return port; }
        }

        public int RefreshTimeout
        {
            get { return refreshTimeout; }
        }

        public string Skin
        {
            get { return _skin; }
            set { _skin = value; }
        }
        private string _skin;
        #endregion

        public ConnectionForm()
        {
            InitializeComponent();
            // Registry.GetValue returns null here when the key or the value is absent, because
            // null is the default passed in.
            server = (string)Registry.GetValue(RegEntry.RegKeyApp, RegEntry.RegNameServer, null);
            port = (string)Registry.GetValue(RegEntry.RegKeyApp, RegEntry.RegNamePort, null);
        }

        public ConnectionForm(Hashtable skinsTable)
            : this()
        {
            // Only the skin names, the table keys, are listed; the folder paths stay in the
            // owner's table. Hashtable enumeration order decides the list order.
            foreach (DictionaryEntry entry in skinsTable)
            {
                this.comboBoxSkin.Items.Add(entry.Key);
            }
        }

        private bool ValidateKey(char KeyChar, Regex regex)
        {
            return (regex.IsMatch(KeyChar.ToString()));
        }

        private void OnKeyPressPortTextBox(object sender, KeyPressEventArgs e)
        {
            // Setting Handled to true stops the character from reaching the text box, so a
            // rejected key does nothing.
            e.Handled = !ValidateKey(e.KeyChar, validPortChars);
        }

        private void OnKeyPressServerTextBox(object sender, KeyPressEventArgs e)
        {
            e.Handled = !ValidateKey(e.KeyChar, validServerChars);
        }

        /// <summary>
        /// Runs each time the dialog is shown, so anything edited and then cancelled is replaced by
        /// the last accepted values; coming back from another window keeps the edits.
        /// </summary>
        private void OnLoadConnectionForm(object sender, EventArgs e)
        {
            this.textPort.Text = port;
            this.textServer.Text = server;
            this.comboBoxSkin.Text = this.Skin;

            // Changing the check state raises checkBoxAutoRefresh_CheckStateChanged, which enables
            // or disables the interval controls to match.
            if (this.refreshTimeout == -1)
            {
                this.checkBoxAutoRefresh.CheckState = CheckState.Unchecked;
            }
            else
            {
                this.checkBoxAutoRefresh.CheckState = CheckState.Checked;
                this.numericUpDownRefreshTimeout.Value = this.refreshTimeout;
            }
        }

        private void menuItemDone_Click(object sender, EventArgs e)
        {
            // Update values according to UI
            this.port = textPort.Text;
            this.server = textServer.Text;
            this.Skin = this.comboBoxSkin.Text;

            // An unchecked box stores -1 whatever the up-down shows; for example, unchecked with
            // 10 shown still gives -1.
            if (checkBoxAutoRefresh.Checked == true)
            {
                this.refreshTimeout = (int)(numericUpDownRefreshTimeout.Value);
            }
            else
            {
                this.refreshTimeout = -1;
            }

            // Only server and port are written to the registry here; the refresh interval is kept
            // in the field only.
            Registry.SetValue(RegEntry.RegKeyApp, RegEntry.RegNameServer, this.server);
            Registry.SetValue(RegEntry.RegKeyApp, RegEntry.RegNamePort, this.port);

            // Setting DialogResult makes the caller's ShowDialog return OK. Cancel leaves the
            // stored fields untouched, so the next load restores them into the controls.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void menuItemCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void checkBoxAutoRefresh_CheckStateChanged(object sender, EventArgs e)
        {
            if (checkBoxAutoRefresh.Checked == true)
            {
                this.labelTimeout.Enabled = true;
                this.numericUpDownRefreshTimeout.Enabled = true;
            }
            else
            {
                this.labelTimeout.Enabled = false;
                this.numericUpDownRefreshTimeout.Enabled = false;
            }
        }
    }
}
