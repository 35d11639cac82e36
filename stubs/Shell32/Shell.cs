/*
 * Stands in for the Windows shell's interop assembly (Shell32): BrowseForFolder, which BelvaTo uses
 * to let the user pick a folder, shown here as a Windows Forms folder dialog that starts at the
 * given special folder. It returns the chosen folder, or null when the dialog is cancelled.
 */
using System;
using System.Windows.Forms;

namespace Shell32
{
    public enum ShellSpecialFolderConstants { ssfDRIVES = 17 }

    public class ShellClass
    {
        public Folder2 BrowseForFolder(int Hwnd, string Title, int Options, object RootFolder)
        {
            using (var dialog = new FolderBrowserDialog { Description = Title, RootFolder = (Environment.SpecialFolder)Convert.ToInt32(RootFolder) })
                return dialog.ShowDialog() == DialogResult.OK ? new Folder2 { Self = new FolderItem { Path = dialog.SelectedPath } } : null;
        }
    }

    public class Folder2
    {
        public FolderItem Self { get; set; }
    }

    public class FolderItem
    {
        public string Path { get; set; }
    }
}
