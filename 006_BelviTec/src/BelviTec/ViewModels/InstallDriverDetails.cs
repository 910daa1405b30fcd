using System;
using BelviTec.Installation;

namespace BelviTec.ViewModels
{
    /// <summary>
    /// Represents an install driver VM.
    /// </summary>
    public class InstallDriverDetails : NotifyPropertyChangedBase
    {
        private InstallDriverStatus _status;
        private bool _isEnabled;
        private string _displayStatus;
        private bool _installFlag;
        private bool _canCancel;

        /// <summary>
        /// Gets or sets the ID of the driver.
        /// </summary>
        public string DriverId { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the release date.
        /// </summary>
        /// <value>
        /// The release date.
        /// </value>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public InstallDriverStatus Status
        {
            get { return _status; }
            // DisplayStatus is set before Status is raised, so listeners of either always see a
            // matching pair. The text is translated only at set time and is not updated on a later
            // language change until Status is set again.
            set
            {
                _status = value;
                DisplayStatus = _status.ToTranslatedString();
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Gets/sets a flag to enable installation of the driver.
        /// </summary>
        public bool IsCheckboxEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsCheckboxEnabled");
            }
        }

        /// <summary>
        /// Gets/sets the display status.
        /// </summary>
        public string DisplayStatus
        {
            get
            {
                return _displayStatus;
            }
            set
            {
                _displayStatus = value;
                RaisePropertyChanged("DisplayStatus");
            }
        }

        /// <summary>
        /// Gets/sets a flag to determine whether this driver should be installed.
        /// </summary>
        public bool InstallFlag
        {
            get
            {
                return _installFlag;
            }
            set
            {
                _installFlag = value;
                RaisePropertyChanged("InstallFlag");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can cancel.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can be canceled ; otherwise, <c>false</c>.
        /// </value>
        public bool CanCancel
        {
            get
            {
                return _canCancel;
            }
            set
            {
                _canCancel = value;
                RaisePropertyChanged("CanCancel");
            }
        }
    }
}
