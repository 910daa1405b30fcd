/*
 * One entry in the download history, with plain properties describing a downloaded driver file and
 * a Selected flag used by the history list's selection commands. Only Selected raises change
 * notification; the other properties are read when bound, and later changes to them do not update
 * the view.
 */
using System;

namespace BelviTec.ViewModels
{
    public class DownloadHistoryItem : NotifyPropertyChangedBase
    {
        public string DriverId { get; set; }
        public bool FileExists { get; set; }
        public string DriverName { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public string FileLocation { get; set; }
        public DateTime? InstallDate { get; set; }
        public DateTime DownloadDate { get; set; }
        public string Version { get; set; }
        public int OsId { get; set; }
        public string PackageVersion { get; set; }
        public string HWSig { get; set; }
        public int ProductNameId { get; set; }

        private bool _selected;

        /// <summary>
        /// Toggled by DownloadHistoryVM's SelectedItem setter and set in bulk by its select-all and
        /// clear-all commands; clear-selected removes every item where it is true.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }

        public bool IsInstalled
        {
            get
            {
                // If an install date has been set this must be an installed item.
                return InstallDate.HasValue;
            }
        }
    }
}
