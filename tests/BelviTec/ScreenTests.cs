/*
 * Checks two view models of the desktop client without opening a window. GroupDrivers turns search
 * results into one row per title. DownloadDriverListVM builds its rows from the download service
 * and updates them on the service's progress event and on its pause command. The nested Downloads
 * class is passed as both services, so Load reads its five fixed downloads and Progress raises the
 * event that drives the rows. Flags sums up all of a row's visibility flags in one string, so each
 * assertion compares every flag at once.
 */
extern alias BelviTecClient;

using System;
using System.Collections.Generic;
using System.Linq;
using BelviTecClient::BelviTec.repository;
using BelviTecClient::BelviTec.ViewModels;
using BelviTecClient::DSACore;
using BelviTecClient::DSACore.Models;
using Xunit;

namespace Tests.BelviTec
{
    /// <summary>
    /// The results and download screens' view models of the desktop client (006), which name no WPF type; their texts
    /// come from BelviTec's resources through the WPFLocalizeExtension stand-in.
    /// </summary>
    public class ScreenTests
    {
        [Fact]
        public void ResultsKeepOneRowATitleWithItsFileToTickItsSystemsAsTipAndItsTypeTranslated()
        {
            // OSList maps OS ids to names. A file's tooltip lists the names of its supported ids
            // that the map holds, each followed by a newline, so id 42, which the map lacks, adds
            // nothing.
            var header = new AvailableDriversHeaderVM
            {
                OSList = new Dictionary<int, DownloadCenterOperatingSystem> { [88002] = new DownloadCenterOperatingSystem { Id = 88002, Name = "Windows 10 64-bit" } }
            };
            // Two results share the title Graphics, and the row is expected to keep only gfx.exe,
            // the later and selected one, as its single file.
            var results = new List<DriverResult>
            {
                new DriverResult { Title = "Graphics", FileName = "gfx-old.exe", IsSelectedForDownload = false, SupportedOsId = new List<int> { 88002 } },
                new DriverResult { Title = "Wi-Fi", FileName = "wifi.exe", IsSelectedForDownload = false, SupportedOsId = new List<int> { 88002 } },
                new DriverResult { Title = "Graphics", Type = "GRAPHICS", FileName = "gfx.exe", FileUrl = "https://downloadmirror.vendor.example/gfx.exe", IsSelectedForDownload = true, SupportedOsId = new List<int> { 42, 88002 } },
            };

            var rows = header.GroupDrivers(results);

            // The keys are sorted before comparing, so the dictionary's own order plays no part in
            // the check.
            Assert.Equal(new[] { "Graphics", "Wi-Fi" }, rows.Keys.OrderBy(title => title));
            var file = rows["Graphics"].FileList.Single();
            // IsChecked follows IsSelectedForDownload. The expected tooltip uses
            // Environment.NewLine, so it differs between platforms.
            Assert.Equal(new object[] { "gfx.exe", "https://downloadmirror.vendor.example/gfx.exe", true, "Windows 10 64-bit" + Environment.NewLine },
                new object[] { file.FileName, file.FileURL, file.IsChecked, file.ToolTip });
            Assert.False(rows["Wi-Fi"].FileList.Single().IsChecked);
            // The row's type, upper-cased by the search, shows the resources' text as the latest-drivers list sets it.
            Assert.Equal("Driver type: Graphics", Common.GetTranslatedType(rows["Graphics"].Type));
        }

        [Fact]
        public void DownloadRowsOfferTheActionsOfTheirStatusAndShowProgress()
        {
            // One Downloads object fills both service parameters. The empty lambda is the last
            // constructor argument.
            var downloads = new Downloads();
            var list = new DownloadDriverListVM(downloads, downloads, new MainpageButtonsVM { IsManualSearch = false }, () => { });

            // Load builds one row per download from GetDownloadingDrivers, and each row's DriverId
            // matches the id set on that download.
            list.Load(true);

            var rows = list.DownloadDriverListVMs.ToDictionary(row => row.DriverId);
            // The list's directory is read from the downloads' ThreadedDownload, which all carry
            // "/downloads".
            Assert.Equal("/downloads", list.DownloadDirectory);
            // Each state gets its own flags: Downloaded is complete and selected, Partial offers
            // retry and shows "failed", Unavailable offers no action, and Paused offers resume and
            // keeps the bar.
            Assert.Equal("Flags: resume False, retry False, cancel False, bar False, status True, complete True, selected True; Download status: downloaded", Flags(rows["done"]));
            Assert.Equal("Flags: resume False, retry True, cancel False, bar False, status True, complete False, selected False; Download status: failed", Flags(rows["partial"]));
            Assert.Equal("Flags: resume False, retry False, cancel False, bar False, status True, complete False, selected False; Download status: unavailable", Flags(rows["gone"]));
            Assert.Equal("Flags: resume True, retry False, cancel False, bar True, status False, complete False, selected False; Download status: paused", Flags(rows["paused"]));

            // A progress event moves the Unstarted row to downloading. 524288 of 2097152 bytes
            // gives Progress 25 and the text "512.0 KB of 2.0 MB".
            downloads.Progress("queued", 512 * 1024, 2 * 1024 * 1024);
            Assert.Equal("Flags: resume False, retry False, cancel True, bar True, status False, complete False, selected False; Download status: downloading", Flags(rows["queued"]));
            Assert.Equal(25, rows["queued"].Progress);
            // The format uses the current culture, so the expected decimal separator matches the
            // one the view model produces.
            Assert.Equal(string.Format("{0:0.0} KB of {1:0.0} MB", 512.0, 2.0), rows["queued"].ProgressString);

            // Pausing reaches PauseDriverDownload and sets the row to Paused. A later event with 1
            // MB received leaves Progress at 25, so progress for a paused row is not applied.
            list.PauseItemDriverCommand.Execute("queued");
            downloads.Progress("queued", 1024 * 1024, 2 * 1024 * 1024);
            Assert.Equal(new[] { "queued" }, downloads.Paused);
            Assert.Equal(DownloadDriverStatus.Paused, rows["queued"].Status);
            Assert.Equal(25, rows["queued"].Progress);
        }

        /// <summary>
        /// Joins a row's seven flags and its DisplayStatus into one comparable string.
        /// </summary>
        static string Flags(DownloadDriverDetails row) =>
            $"Flags: resume {row.IsToResume}, retry {row.IsToTry}, cancel {row.IsToCancel}, bar {row.DoesProcessBarShow}, status {row.DoesStatusStringShow}, " +
            $"complete {row.IsComplete}, selected {row.IsSelected}; {row.DisplayStatus}";

        /// <summary>The downloads that the service runs, as the download list reads them, and its progress events.</summary>
        class Downloads : IAvailableDriversService, IDriverDownloadInstallService
        {
            /// <summary>
            /// Records, in order, each id that the list asks to pause.
            /// </summary>
            public readonly List<string> Paused = new List<string>();

            /// <summary>
            /// Builds a new list on each call: five downloads, one per state, with only "done"
            /// marked as downloaded.
            /// </summary>
            public List<Download> GetDownloadingDrivers() => new[]
            {
                Download("done", DownloadState.Downloaded, true), Download("partial", DownloadState.Partial, false),
                Download("gone", DownloadState.Unavailable, false), Download("paused", DownloadState.Paused, false),
                Download("queued", DownloadState.Unstarted, false),
            }.ToList();

            /// <summary>
            /// The id goes into both FileUrl and DownloadRecordId, and every download shares the
            /// directory "/downloads".
            /// </summary>
            static Download Download(string id, DownloadState state, bool downloaded) => new Download
            {
                FileUrl = id,
                DownloadRecordId = id,
                ThreadedDownload = new ThreadedDownload { DownloadState = state, IsDownloaded = downloaded, DownloadDirectory = "/downloads" }
            };

            /// <summary>
            /// Raises DriverDownloadServiceProgress at once on the caller's thread. It needs a
            /// subscriber, which the list provides after it is created.
            /// </summary>
            public void Progress(string id, long received, long total) =>
                DriverDownloadServiceProgress(this, new DataReceivedEventArgs { DriverId = id, BytesReceived = received, TotalSize = total });

            public void PauseDriverDownload(string driverId) => Paused.Add(driverId);

            public event DriverDownloadInstallService.DriverDownloadProgressHandler DriverDownloadServiceProgress;
            /// <summary>
            /// Each event other than progress discards its handlers. The members below do nothing
            /// or return null.
            /// </summary>
            public event DriverDownloadInstallService.DriverDownloadStopHandler DownloadServiceStopped { add { } remove { } }
            public event DriverDownloadInstallService.AllDownloadsStoppedHandler AllDownloadServiceStopped { add { } remove { } }
            public event DriverDownloadInstallService.InstallStartedEventHandler InstallStartedEvent { add { } remove { } }
            public event DriverDownloadInstallService.InstallCompletedEventHandler InstallCompletedEvent { add { } remove { } }
            public void DownloadSelectedDrivers(List<AvailableDriverInfoVM> availableDriversList, IntelMotherboard motherboard, string downloadDirectory) { }
            public void StartDownloadProgressPoll() { }
            public void StopDownloadProgressPoll() { }
            public void CancelDriverDownload(string driverId) { }
            public void ResumeDownDownload(string driverId) { }
            public void RetryDriverDownload(string driverId) { }
            public void SetDriversToInstall(List<string> driverIds) { }
            public List<AvailableUpdate> LoadInstallQueueDrivers(int motherboardId, List<AvailableUpdate> availableUpdates, int currentOsId) => null;
            public void InstallDrivers(List<string> driverIds) { }
            public void CancelDriverInstall(string driverId) { }
        }
    }
}
