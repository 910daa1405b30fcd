/*
 * Turns the selected driver view models into Download records, passes all of them to a single
 * DsaClient.DownloadDrivers call, and keeps the returned list so that GetDownloadingDrivers can
 * report it later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSACore.Models;
using BelviTec.ViewModels;

namespace BelviTec.repository
{
    public class AvailableDriversService : IAvailableDriversService
    {
        private List<Download> _downloads;

        public void DownloadSelectedDrivers(List<AvailableDriverInfoVM> availableDriversList, IntelMotherboard motherboard, string downloadDirectory)
        {
            // One slot per selected driver, filled in list order.
            Download[] downloadList = new Download[availableDriversList.Count];

            int i = 0;

            foreach (var driver in availableDriversList)
            {
                // The file URL also serves as the record id, so two drivers with the same URL
                // share an id.
                Download download = new Download()
                {
                    DownloadRecordId = driver.FileURL,
                    FileName = driver.FileName,
                    FileUrl = driver.FileURL,
                    ExpectedFileSize = driver.ExpectedFileSize,
                    Name = driver.Title,
                    InstalledVersion = driver.InstalledVersion,
                    Version = driver.LatestVersion,
                    ReleaseDate = driver.ReleaseDate,
                    Hash = driver.Hash
                };
                downloadList[i++] = download;
            }

            using (var client = new DsaClient())
            {
                // Replaces any list kept from an earlier call.
                _downloads = client.DownloadDrivers(downloadList, motherboard, downloadDirectory).ToList();
            }
        }

        /// <summary>
        /// Returns null until DownloadSelectedDrivers has run.
        /// </summary>
        public List<Download> GetDownloadingDrivers()
        {
            return _downloads;
        }
    }
}
