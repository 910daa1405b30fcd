/*
 * Reads and edits the driver download history through short-lived DsaClient scopes, and opens the
 * log folder. GetDownloadHistory turns the visible history records, newest download first, into
 * DownloadHistoryItem objects with a localized status and a check that the file is present. The
 * clear methods hide records and then save the history.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DSACore.Models;
using BelviTec.ViewModels;

namespace BelviTec.repository
{
    public class DownloadHistoryService : IDownloadHistoryService
    {
        public void ViewLogFiles()
        {
            using (var client = new DsaClient())
            {
                var path = client.GetStringSetting("LogDirectory");

                // The stored log path goes straight to Process.Start, which opens it through the
                // shell.
                System.Diagnostics.Process.Start(path);
            }
        }

        public void ClearSelectedFilesFromHistory(IEnumerable<string> driverIds)
        {
            using (var client = new DsaClient())
            {
                foreach (var driverId in driverIds)
                {
                    // Each id is hidden first, and then a single save follows within the same
                    // client.
                    client.HideDriverInInstallHistory(driverId);
                }
                client.SaveDriverInstallHistory();
            }
        }

        public void ClearAllFilesFromHistory()
        {
            using (var client = new DsaClient())
            {
                client.HideAllDriversInInstallHistory();
                client.SaveDriverInstallHistory();
            }
        }

        public ObservableCollection<DownloadHistoryItem> GetDownloadHistory()
        {
            List<DriverInstallHistory> downloadHistory;
            using (var client = new DsaClient())
            {
                downloadHistory = client.GetVisibleDriverInstallHistory().OrderByDescending(x => x.DownloadDate).ToList();
            }

            var result = new ObservableCollection<DownloadHistoryItem>();
            foreach (var item in downloadHistory)
            {
                // Path.Combine throws if either part is null.
                var filePath = System.IO.Path.Combine(item.DownloadFolder, item.FileName);
                // A record with an install date shows as installed, and any other shows as
                // downloaded. FileExists is checked once, here, so a file deleted later is not
                // reflected.
                var downloadHistoryItem = new DownloadHistoryItem()
                {
                    DriverId = item.DriverId,
                    FileName = item.FileName,
                    DriverName = item.DriverName,
                    Status = item.InstallDate != null ? StatusExtensions.GetUIString("BelviTec:Resources:InstallList_Status_Installed") : StatusExtensions.GetUIString("BelviTec:Resources:DownloadList_Status_Downloaded"),
                    InstallDate = item.InstallDate,
                    DownloadDate = item.DownloadDate,
                    Version = item.DriverVersion,
                    PackageVersion = item.PackageVersion,
                    FileLocation = filePath,
                    FileExists = System.IO.File.Exists(filePath),
                    OsId = item.OsId,
                    ProductNameId = item.ProductNameId
                };
                result.Add(downloadHistoryItem);
            }
            return result;
        }
    }
}
