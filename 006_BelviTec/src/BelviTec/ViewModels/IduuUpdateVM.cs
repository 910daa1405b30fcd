using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using DSACore.Models;

namespace BelviTec.ViewModels
{
    ///<summary>Represents the IduuUpdate ViewModel.</summary>
    public class IduuUpdateVM
    {
        private RelayCommand _updateIduu;
        private RelayCommand _exitIduu;
        private RelayCommand _updateIduuLater;

        /// <summary>
        /// Initializes a new instance of the <see cref="IduuUpdateVM"/> class.
        /// </summary>
        public IduuUpdateVM()
            : this(new DsaVersionDetails())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IduuUpdateVM"/> class.
        /// </summary>
        /// <param name="versionDetails">The version details.</param>
        public IduuUpdateVM(DsaVersionDetails versionDetails)
        {
            // Everything is copied once here, so later changes to the details object do not reach
            // this view model.
            VersionNumber = versionDetails.VersionNumber;
            IsExitButtonVisible = versionDetails.IsCriticalUpdate;
            IsLaterButtonVisible = !versionDetails.IsCriticalUpdate;
            DownloadUrl = versionDetails.DownloadUrl;
            LaunchFilePath = versionDetails.LaunchFilePath;
            Is32BitApp = versionDetails.Is32BitApp;
        }

        /// <summary>
        /// Gets or sets the version number.
        /// </summary>
        /// <value>The version number.</value>
        public Version VersionNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is exit button visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is exit button visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsExitButtonVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is later button visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is later button visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsLaterButtonVisible { get; set; }

        /// <summary>
        /// Gets or sets the download URL.
        /// </summary>
        /// <value>The download URL.</value>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Gets or sets the launch file path.
        /// </summary>
        /// <value>The launch file path.</value>
        public string LaunchFilePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is this a 32 bit application.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is 32 bit application; otherwise, <c>false</c>.
        /// </value>
        public bool Is32BitApp { get; set; }

        /// <summary>
        /// Installs the new iduu version.
        /// </summary>
        /// <param name="url">The URL.</param>
        private void InstallNewIduuVersion(string url)
        {
            var preCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            string tempFolder;
            bool isSuccess;

            using (var client = new DsaClient())
            {
                // Downloads go into a "Temp" subfolder of the client's download directory, and the
                // same folder is handed to the installer.
                tempFolder = Path.Combine(Utility.GetDownloadDirectory(client), "Temp");
                isSuccess = client.DownloadLatestIduu(url, tempFolder);
            }

            // The installer is only run if the download reported success, and the app only exits
            // and relaunches if both steps succeed. On failure the user stays on this screen.
            if (isSuccess && Utility.InstallNewIduu(url, tempFolder))
            {
                // Shutdown is only requested here; this method keeps running, so the relaunch
                // below still happens.
                ExitIduuApp();

                // A 32-bit build on a 64-bit OS lives under the x86 Program Files folder. A 64-bit
                // build, or any build on a 32-bit OS, lives under the regular one.
                if (Is32BitApp && Environment.Is64BitOperatingSystem)
                {
                    // The paths are joined with plain concatenation, so LaunchFilePath must start
                    // with a separator. For example, "C:\Program Files (x86)" + "\Folder\App.exe".
                    Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + LaunchFilePath);
                }
                else
                {
                    Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + LaunchFilePath);
                }
            }
            Mouse.OverrideCursor = preCursor;
        }

        /// <summary>
        /// Exits the iduu application.
        /// </summary>
        private void ExitIduuApp()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Goes to iduu home.
        /// </summary>
        private void GoToIduuHome()
        {
            if (Command.ShowMain.CanExecute(null, null))
            {
                Command.ShowMain.Execute(null, null);
            }
        }

        /// <summary>
        /// Gets the update iduu.
        /// </summary>
        /// <value>The update iduu.</value>
        public ICommand UpdateIduu
        {
            // Each command is created on first access and then reused. The URL is read when the
            // command runs, not when it is created.
            get { return _updateIduu ?? (_updateIduu = new RelayCommand(param => InstallNewIduuVersion(DownloadUrl))); }
        }

        /// <summary>
        /// Gets the exit iduu.
        /// </summary>
        /// <value>The exit iduu.</value>
        public ICommand ExitIduu
        {
            get { return _exitIduu ?? (_exitIduu = new RelayCommand(param => ExitIduuApp())); }
        }

        /// <summary>
        /// Gets the update iduu later.
        /// </summary>
        /// <value>The update iduu later.</value>
        public ICommand UpdateIduuLater
        {
            get { return _updateIduuLater ?? (_updateIduuLater = new RelayCommand(param => GoToIduuHome())); }
        }
    }
}
