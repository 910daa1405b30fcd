/*
 * Returns a chosen directory path, given the currently selected directory as input.
 */
namespace BelviTec.repository
{
    public interface IDirectorySelector
    {
        string GetDirectory(string CurrentSelectedDirectory);
    }
}
