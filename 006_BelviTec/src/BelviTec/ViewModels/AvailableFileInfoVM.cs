/*
 * Row model for one downloadable file of a driver. Only IsChecked raises change notification, so
 * it is the one value whose later changes, such as select all or clear all, update the view.
 */
using System.Collections.Generic;

namespace BelviTec.ViewModels
{
    public class AvailableFileInfoVM : NotifyPropertyChangedBase
    {
        private bool _isChecked;


        public string FileName { get; set; }
        public string FileURL { get; set; }
        public List<int> SupportedOSID { get; set; }

        public string ToolTip { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
    }
}
