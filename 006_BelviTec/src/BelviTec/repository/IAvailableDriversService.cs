/*
 * Contract for starting downloads of the chosen drivers for a given motherboard into a target
 * directory, and for listing the downloads currently known.
 */
using System.Collections.Generic;
using DSADataAccess.Manager;
using Intel.DSADownloadInstallAdapter.Interface;
using BelviTec.ViewModels;
using DSACore.Models;

namespace BelviTec.repository
{
    public interface IAvailableDriversService
    {
        void DownloadSelectedDrivers(List<AvailableDriverInfoVM> availableDriversList, IntelMotherboard motherboard, string downloadDirectory);
        List<Download> GetDownloadingDrivers();
    }
}
