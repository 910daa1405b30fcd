/*
 * Opens a folder picker that starts at the caller's current directory when that path is non-blank
 * and exists, and returns the chosen path, or null unless the user confirms with OK.
 */
using System.IO;
using System.Windows.Forms;

namespace BelviTec.repository
{
    public class DirectorySelector : IDirectorySelector
    {
        public string GetDirectory(string CurrentSelectedDirectory)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (!string.IsNullOrWhiteSpace(CurrentSelectedDirectory) && Directory.Exists(CurrentSelectedDirectory))
            {
                dlg.SelectedPath = CurrentSelectedDirectory;
            }
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                return dlg.SelectedPath;
            }

            return null;

        }
    }
}
