/*
 * Turns install and download status enum values into localized text. It builds a resource key from
 * the value's name, for example "BelviTec:Resources:DownloadList_Status_" plus the name, and
 * resolves it through a LocExtension under a shared lock.
 */
using BelviTec.Installation;
using WPFLocalizeExtension.Extensions;

namespace BelviTec.ViewModels
{
    public static class StatusExtensions
    {
        public static string ToTranslatedString(this InstallDriverStatus status)
        {
           return GetUIString($"BelviTec:Resources:InstallList_Status_{status}");
        }


        public static string ToTranslatedString(this DownloadDriverStatus status)
        {
            return GetUIString($"BelviTec:Resources:DownloadList_Status_{status}");
        }

        private static readonly object _locker = new object();

        public static string GetUIString(string key)
        {
            string val;
            // Resolutions are serialized, so only one thread at a time creates and uses a
            // LocExtension.
            lock (_locker)
            {
                LocExtension resolver = new LocExtension(key);
                resolver.ResolveLocalizedValue(out val);
            }

            return val;
        }

    }
}
