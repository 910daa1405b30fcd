/*
 * Contract for choosing a directory, starting from the current selection and returning the chosen
 * path.
 */
using System.Windows.Forms;

namespace BelviTec.repository
{
    public interface IDirectorySelector
    {
        string GetDirectory(string CurrentSelectedDirectory);
    }
}
