/*
 * A Windows Forms dialog for picking a file from the VLC server's folders through VLCClient. The
 * constructor restores the last folder from the registry, and each activation of the form calls
 * FillListOfFiles to fetch that folder, sort it with folders first and show only files whose
 * extension passes the chosen filter. Activating a row either opens that folder or, for a file,
 * saves the current folder to the registry and closes with OK and SelectedFile set. filteredFiles
 * is kept row-for-row with the list view, so a selected index maps straight to its BrowseItemInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using Microsoft.Win32;
using VLCRemote.Constants;

namespace VLCRemote
{
    public class BrowseForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.ComboBox comboBoxFilter;
        private System.Windows.Forms.ListView listViewFiles;
        private System.Windows.Forms.MenuItem menuItemOK;
        private System.Windows.Forms.MenuItem menuItemSubMenu;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderSize;
        private System.Windows.Forms.ColumnHeader columnHeaderDate;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.MenuItem menuItemUp;
        private System.Windows.Forms.MenuItem menuItemExit;

        VLCClient vlcClient;
        /// <summary>
        /// Cached listing of currentFolder, fetched again only when the folder changes or nothing
        /// is cached yet.
        /// </summary>
        List<BrowseItemInfo> allFiles;
        /// <summary>
        /// Holds the same entries, in the same order, as listViewFiles.Items, so index i of one
        /// matches index i of the other.
        /// </summary>
        List<BrowseItemInfo> filteredFiles;
        SortBy sortOrder = SortBy.Name;
        string currentFolder;
        string[] fileExtentions;
        /// <summary>
        /// Indexed in step with comboBoxFilter.Items: filterValues[i] holds the extensions for the
        /// combo item at index i.
        /// </summary>
        List<string> filterValues;

        public BrowseItemInfo SelectedFile { get; set; }

        /// <summary>
        /// Values follow the column order (Name 0, Size 1, Date 2), so a clicked column index can
        /// be cast directly to SortBy.
        /// </summary>
        enum SortBy
        {
            Name = 0,
            Size,
            Date
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowseForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemOK = new System.Windows.Forms.MenuItem();
            this.menuItemSubMenu = new System.Windows.Forms.MenuItem();
            this.menuItemUp = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.comboBoxFilter = new System.Windows.Forms.ComboBox();
            this.listViewFiles = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSize = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDate = new System.Windows.Forms.ColumnHeader();
            this.imageList = new System.Windows.Forms.ImageList();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemOK);
            this.mainMenu1.MenuItems.Add(this.menuItemSubMenu);
            // 
            // menuItemOK
            // 
            this.menuItemOK.Text = "Add to Playlist";
            this.menuItemOK.Click += new System.EventHandler(this.menuItemOK_Click);
            // 
            // menuItemSubMenu
            // 
            this.menuItemSubMenu.MenuItems.Add(this.menuItemUp);
            this.menuItemSubMenu.MenuItems.Add(this.menuItemExit);
            this.menuItemSubMenu.Text = "Menu";
            // 
            // menuItemUp
            // 
            this.menuItemUp.Text = "Up";
            this.menuItemUp.Click += new System.EventHandler(this.menuItemUp_Click);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Text = "Cancel";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // comboBoxFilter
            // 
            this.comboBoxFilter.Dock = System.Windows.Forms.DockStyle.Top;
            this.comboBoxFilter.Location = new System.Drawing.Point(0, 0);
            this.comboBoxFilter.Name = "comboBoxFilter";
            this.comboBoxFilter.Size = new System.Drawing.Size(320, 22);
            this.comboBoxFilter.TabIndex = 0;
            this.comboBoxFilter.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxFilterSelectedItemChanged);
            // 
            // listViewFiles
            // 
            this.listViewFiles.Columns.Add(this.columnHeaderName);
            this.listViewFiles.Columns.Add(this.columnHeaderSize);
            this.listViewFiles.Columns.Add(this.columnHeaderDate);
            this.listViewFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewFiles.FullRowSelect = true;
            this.listViewFiles.Location = new System.Drawing.Point(0, 22);
            this.listViewFiles.Name = "listViewFiles";
            this.listViewFiles.Size = new System.Drawing.Size(320, 166);
            this.listViewFiles.SmallImageList = this.imageList;
            this.listViewFiles.TabIndex = 1;
            this.listViewFiles.View = System.Windows.Forms.View.Details;
            this.listViewFiles.ItemActivate += new System.EventHandler(this.OnListViewFilesItemActivated);
            this.listViewFiles.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnListViewFilesColumnClick);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 142;
            // 
            // columnHeaderSize
            // 
            this.columnHeaderSize.Text = "Size";
            this.columnHeaderSize.Width = 60;
            // 
            // columnHeaderDate
            // 
            this.columnHeaderDate.Text = "Date";
            this.columnHeaderDate.Width = 95;
            // 
            // imageList
            // 
            this.imageList.Images.Clear();
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            // 
            // BrowseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 188);
            this.Controls.Add(this.listViewFiles);
            this.Controls.Add(this.comboBoxFilter);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "BrowseForm";
            this.Activated += new System.EventHandler(this.OnActivatedBrowseForm);
            this.ResumeLayout(false);
        }

        public BrowseForm(VLCClient vlcClient)
        {
            this.InitializeComponent();
            this.vlcClient = vlcClient;
            this.filteredFiles = new List<BrowseItemInfo>();
            this.filterValues = new List<string>();
            // Null when nothing is stored, in which case null is passed to BrowseFolder, as the Up
            // command does for the server root.
            this.currentFolder = (string)Registry.GetValue(RegEntry.RegKeyApp, RegEntry.RegNameBrowseFolder, null);
        }

        /** Init the filter combo : add one item and one value
         */
        public void AddFilter(string name, string extentions)
        {
            this.comboBoxFilter.Items.Add(name);
            // Kept as typed; it is lowercased and split only when this filter is selected.
            this.filterValues.Add(extentions);
        }

        private void FillListOfFiles(string folder)
        {
            // With no connection the call returns before clearing, so the list keeps its old rows.
            if (this.vlcClient == null || !this.vlcClient.IsConnected)
            {
                return;
            }
            this.listViewFiles.Items.Clear();
            // A re-sort or filter change on the same folder reuses the cached listing without
            // another server call.
            if (this.allFiles == null || this.currentFolder != folder)
            {
                this.allFiles = this.vlcClient.BrowseFolder(folder);
            }
            // If the fetch returns null, the list stays empty and currentFolder still names the
            // previous folder.
            if (this.allFiles == null)
            {
                return;
            }
            this.currentFolder = folder;
            // Set the form name (just a 'pretty' name)
            if (folder != null)
            {
                string formText = null;
                // For "C:\Movies\Films" the title is "Films"; for "C:\" the text after the last
                // backslash is empty, so the full path is shown.
                if (folder.LastIndexOf('\\') >= 0)
                {
                    formText = folder.Substring(folder.LastIndexOf('\\') + 1);
                }
                if (formText == null || formText == "")
                {
                    formText = folder;
                }
                this.Text = formText;
            }
            else
            {
                this.Text = "";
            }
            // Sort the files
            this.allFiles.Sort(delegate (BrowseItemInfo first, BrowseItemInfo second)
            {
                // false sorts before true, so comparing second to first puts directories ahead of
                // files.
                if (first.IsDirectory != second.IsDirectory)
                {
                    // Sort so folders are on top of the list
                    return second.IsDirectory.CompareTo(first.IsDirectory);
                }
                else
                {
                    switch (this.sortOrder)
                    {
                        case SortBy.Date:
                            // Every column sorts ascending; clicking the same column again does
                            // not reverse it.
                            return first.Date.CompareTo(second.Date);
                        case SortBy.Size:
                            return first.Size.CompareTo(second.Size);
                        case SortBy.Name:
                        default:
                            return first.Name.CompareTo(second.Name);
                    }
                }
            }
            );

            this.filteredFiles.Clear();
            foreach (BrowseItemInfo browseInfo in this.allFiles)
            {
                string[] strings = { browseInfo.Name, browseInfo.Size.ToString(), browseInfo.Date.ToString() };
                ListViewItem item = new ListViewItem(strings);
                if (browseInfo.IsDirectory)
                {
                    item.ImageIndex = 0;
                }
                else
                {
                    // Image 0 is the folder icon and image 1 the file icon, in the order they were
                    // added to imageList.
                    item.ImageIndex = 1;
                    // Check if this is a valid movie
                    if (this.fileExtentions != null && !this.fileExtentions.Contains(browseInfo.Extension.ToLower()))
                    {
                        // Only files are filtered, and they are skipped before being added to
                        // either list, which keeps the two lists aligned.
                        continue;
                    }
                }
                // Add the item in the list view
                this.listViewFiles.Items.Add(item);
                this.filteredFiles.Add(browseInfo);
            }
        }

        private void OnActivatedBrowseForm(object sender, EventArgs e)
        {
            this.FillListOfFiles(this.currentFolder);
        }

        private void OnListViewFilesItemActivated(object sender, EventArgs e)
        {
            this.GetSelectedFile();
        }

        private void GetSelectedFile()
        {
            // Acts only when exactly one row is selected.
            if (this.filteredFiles == null || this.listViewFiles.SelectedIndices.Count != 1)
            {
                return;
            }

            try
            {
                this.SelectedFile = this.filteredFiles[this.listViewFiles.SelectedIndices[0]];
            }
            catch
            {
                // An index outside filteredFiles ends the call quietly, and the dialog stays open.
                return;
            }

            if (this.SelectedFile.IsDirectory)
            {
                // Opening a folder keeps the dialog open, with SelectedFile still pointing at that
                // folder.
                this.FillListOfFiles(this.SelectedFile.FullPath);
            }
            else
            {
                // Saves the folder that holds the chosen file, which the constructor reads back
                // the next time.
                Registry.SetValue(RegEntry.RegKeyApp, RegEntry.RegNameBrowseFolder, this.currentFolder);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void OnListViewFilesColumnClick(object sender, ColumnClickEventArgs e)
        {
            this.sortOrder = (SortBy)e.Column;
            this.FillListOfFiles(this.currentFolder);
        }

        private void menuItemOK_Click(object sender, EventArgs e)
        {
            this.GetSelectedFile();
        }

        private void OnComboBoxFilterSelectedItemChanged(object sender, EventArgs e)
        {
            // Relies on AddFilter having added one value per combo item.
            string filter = this.filterValues[this.comboBoxFilter.SelectedIndex];
            if (filter == null || filter == "")
            {
                // A null or empty value turns filtering off, so every file is shown.
                this.fileExtentions = null;
            }
            else
            {
                // lowcase the filter values
                this.fileExtentions = filter.ToLower().Split(new char[] { ' ', ',', ';' });
            }
            // Refresh the list
            this.FillListOfFiles(this.currentFolder);
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            // Return null
            this.SelectedFile = null;
            // The caller sees Cancel with SelectedFile null.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void menuItemUp_Click(object sender, EventArgs e)
        {
            // Try to go up in the parent tree
            if (this.currentFolder != null && this.currentFolder.LastIndexOf('\\') >= 0 && this.currentFolder.LastIndexOf('\\') < this.currentFolder.Length - 1)
            {
                // "C:\Movies\Films" becomes "C:\Movies". A path with no backslash or a trailing
                // one, such as "C:\", falls to the else branch and the root.
                string parent = this.currentFolder.Substring(0, this.currentFolder.LastIndexOf('\\'));
                this.FillListOfFiles(parent);
            }
            else
            {
                // Return the root folder of the VLC server
                this.FillListOfFiles(null);
            }
        }
    }
}
