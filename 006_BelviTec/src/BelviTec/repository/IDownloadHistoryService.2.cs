/*
 * Contract for reading download history as an observable collection for binding, opening log
 * files, and removing history entries either by driver id or all at once.
 */
using BelviTec.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelviTec.repository
{
    public interface IDownloadHistoryService
    {
        ObservableCollection<DownloadHistoryItem> GetDownloadHistory();

        void ViewLogFiles();

        void ClearSelectedFilesFromHistory(IEnumerable<string> driverIds);

        void ClearAllFilesFromHistory();
    }
}
