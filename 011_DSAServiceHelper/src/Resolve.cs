/*
 * Passes the user's download-directory lookup through for the resolve command.
 */
using DSAUtility;

namespace DSAServiceHelper
{
    class Resolve
    {
        internal static string GetUsersDownloadDirectory()
        {
            return DownloadController.GetUsersDownloadDirectory();
        }
    }
}
