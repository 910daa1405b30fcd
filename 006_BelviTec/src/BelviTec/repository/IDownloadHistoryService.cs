/*
 * Contract for reading the download history as an observable collection, opening the log files,
 * and removing history entries either by driver id or all at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DSADataAccess.Manager;
using BelviTec.ViewModels;

namespace BelviTec.repository
{
    public interface IDownloadHistoryService
    {
        ObservableCollection<DownloadHistoryItem> GetDownloadHistory();
        void ViewLogFiles();
        void ClearSelectedFilesFromHistory(IEnumerable<String> driverIds);
        void ClearAllFilesFromHistory();
    }
}
