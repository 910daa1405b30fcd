/*
 * Shows a folder browser that opens on the given folder only when that folder exists. Returns the
 * chosen path, or null when the dialog closes without OK.
 */
using System.IO;
using System.Windows.Forms;


namespace BelviTec.repository
{
    public class DirectorySelector : IDirectorySelector
    {
        public string GetDirectory(string CurrentSelectedDirectory)
        {
            
            var folderBrowser = new FolderBrowserDialog();
            if (!string.IsNullOrWhiteSpace(CurrentSelectedDirectory) && Directory.Exists(CurrentSelectedDirectory))
            {
                folderBrowser.SelectedPath = CurrentSelectedDirectory;
            }

            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                return folderBrowser.SelectedPath;
            }

            return null;
        }
    }
}
