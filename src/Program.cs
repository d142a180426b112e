using System;
using System.Windows.Forms;


namespace VLCRemote
{
    static class Program
    {
        /// <summary>
        /// MTA is set here rather than the usual STA for Windows Forms, so COM-based features such
        /// as the clipboard or common dialogs may not work.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            MainForm mainForm = new MainForm();
            // The form closes itself, and so is disposed, when its configuration can't be loaded.
            if (!mainForm.IsDisposed)
            {
                Application.Run(mainForm);
            }
        }
    }
}
