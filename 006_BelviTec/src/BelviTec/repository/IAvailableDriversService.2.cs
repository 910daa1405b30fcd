/*
 * Contract for starting downloads of chosen drivers for one motherboard into a directory, and for
 * listing the downloads it tracks.
 */
using BelviTec.ViewModels;
using DSACore.Models;
using System.Collections.Generic;

namespace BelviTec.repository
{
    public interface IAvailableDriversService
    {
        void DownloadSelectedDrivers(List<AvailableDriverInfoVM> availableDriversList, IntelMotherboard motherboard, string downloadDirectory);

        List<Download> GetDownloadingDrivers();
    }
}
