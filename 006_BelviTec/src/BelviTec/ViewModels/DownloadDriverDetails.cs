/*
 * Holds the display and button state for one driver download row in the download list. Setting
 * Status is the main entry point: it turns the state into a fixed mix of cancel, resume, retry,
 * completion, progress-bar, cancel-button and selection flags, plus localized status text. Every
 * flag property raises its own change notification, so bound controls update as each one is
 * assigned. DoesProcessBarShow also sets DoesStatusStringShow to the opposite value, so the
 * progress bar and the status text normally swap places. The Downloaded case copies IsSelectable
 * into IsSelected, so IsSelectable has to be assigned before Status for a finished row to come out
 * selected.
 */
using System;

namespace BelviTec.ViewModels
{
    public class DownloadDriverDetails : NotifyPropertyChangedBase
    {
        // Member Variables
        private int _progress;
        /// <summary>
        /// Text showing received and total size, filled in by the list view-model's progress
        /// handler; Progress carries the matching whole-number percentage.
        /// </summary>
        private string _ProgressString;
        private DownloadDriverStatus _status;

        // Visibility vars
        private bool _isToResume;
        private bool _isToCancel;
        private bool _isToTry;
        private bool _doesProcessBarShow;
        private bool _doesStatusStringShow;
        private bool _doesCancelButtonShow;
        private bool _isComplete;
        private bool _isSelected;
        private string _displayStatus;

        /// <summary>
        /// Acts as the row key: the list view-model matches commands and service events to rows by
        /// comparing this value, and passes it to the download service.
        /// </summary>
        public string DriverId { get; set; } // file url

        public string Description { get; set; }

        public string Version { get; set; }

        public DateTime Date { get; set; }

        public bool IsSelectable { get; set; }

        public string FileName { get; set; }


        /// <summary>
        /// Every branch assigns all seven of the cancel, resume, retry, complete, progress-bar,
        /// selection and cancel-button flags, so nothing carries over from the previous state.
        /// DoesStatusStringShow follows DoesProcessBarShow, and only two cases also set it
        /// explicitly.
        /// </summary>
        public DownloadDriverStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;                
                switch (_status)
                {
                    // Cancelled gets the same layout as the failure states below: only retry is
                    // offered, and hiding the progress bar shows the status text instead.
                    case DownloadDriverStatus.Cancelled:
                        IsToCancel = false;
                        IsToResume = false;
                        IsToTry = true;
                        IsComplete = false;
                        DoesProcessBarShow = false;
                        IsSelected = false;
                        DoesCancelButtonShow = false;
                        break;
                    case DownloadDriverStatus.Downloaded:
                        IsToCancel = false;
                        IsToResume = false;
                        IsToTry = false;
                        IsComplete = true;
                        DoesProcessBarShow = false;
                        DoesStatusStringShow = true;
                        // Reads IsSelectable as it stands at this moment. In Load's object
                        // initializer IsSelectable is still false here, which is why Load sets
                        // IsSelected again afterwards.
                        IsSelected = IsSelectable;
                        DoesCancelButtonShow = false;
                        break;
                    // Showing the bar hides the status text; cancel is the only action offered.
                    case DownloadDriverStatus.Downloading:
                        IsToCancel = true;
                        IsToResume = false;
                        IsToTry = false;
                        IsComplete = false;
                        DoesProcessBarShow = true;
                        IsSelected = false;
                        DoesCancelButtonShow = true;
                        break;
                    // A queued row offers cancel but shows status text rather than a bar.
                    case DownloadDriverStatus.Queued:
                        IsToCancel = true;
                        IsToResume = false;
                        IsToTry = false;
                        IsComplete = false;
                        DoesProcessBarShow = false;
                        DoesStatusStringShow = true;
                        IsSelected = false;
                        DoesCancelButtonShow = true;
                        break;
                    case DownloadDriverStatus.Failed:
                    case DownloadDriverStatus.Timeout:
                    case DownloadDriverStatus.Unavailable:
                        IsToCancel = false;
                        IsToResume = false;
                        IsToTry = true;
                        IsComplete = false;
                        DoesProcessBarShow = false;
                        IsSelected = false;
                        DoesCancelButtonShow = false;
                        break;
                    // A paused row keeps its progress bar and cancel button and offers resume.
                    case DownloadDriverStatus.Paused:
                        IsToCancel = false;
                        IsToResume = true;
                        IsToTry = false;
                        IsComplete = false;
                        DoesProcessBarShow = true;
                        IsSelected = false;
                        DoesCancelButtonShow = true;
                        break;
                    // Any other status value acts like Queued, except that the cancel button stays
                    // hidden.
                    default:
                        IsToCancel = true;
                        IsToResume = false;
                        IsToTry = false;
                        IsComplete = false;
                        DoesProcessBarShow = false;
                        IsSelected = false;
                        DoesCancelButtonShow = false;
                        break;
                }
                // Set after the flags, so the label always matches the stored state.
                DisplayStatus = _status.ToTranslatedString();
            }
        }

        public bool DoesStatusStringShow
        {
            get { return _doesStatusStringShow; }
            set
            {
                _doesStatusStringShow = value;
                RaisePropertyChanged("DoesStatusStringShow");
            }
        }

        public string DisplayStatus
        {
            get { return _displayStatus; }
            set
            {
                _displayStatus = value;
                RaisePropertyChanged("DisplayStatus");
            }
        }

        /// <summary>
        /// Also sets DoesStatusStringShow to the opposite value; for example, assigning false here
        /// makes the status text visible. Any explicit DoesStatusStringShow must come after this
        /// property or it is overwritten.
        /// </summary>
        public bool DoesProcessBarShow
        {
            get { return _doesProcessBarShow; }
            set
            {
                _doesProcessBarShow = value;
                DoesStatusStringShow = !value;
                RaisePropertyChanged("DoesProcessBarShow");
            }
        }

        public bool DoesCancelButtonShow
        {
            get { return _doesCancelButtonShow; }
            set
            {
                _doesCancelButtonShow = value;
                RaisePropertyChanged("DoesCancelButtonShow");
            }
        }

        public bool IsToCancel
        {
            get { return _isToCancel; }
            set
            {
                _isToCancel = value;
                RaisePropertyChanged("IsToCancel");
            }
        }

        public bool IsToTry
        {
            get { return _isToTry; }
            set
            {
                _isToTry = value;
                RaisePropertyChanged("IsToTry");
            }
        }

        public bool IsToResume
        {
            get { return _isToResume; }
            set
            {
                _isToResume = value;
                RaisePropertyChanged("IsToResume");
            }
        }

        public bool IsComplete
        {
            get { return _isComplete; }
            set
            {
                _isComplete = value;
                RaisePropertyChanged("IsComplete");
            }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public string ProgressString
        {
            get { return _ProgressString; }
            set
            {
                _ProgressString = value;
                RaisePropertyChanged("ProgressString");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
    }
}
