/*
 * Backs the download history view. The collection is loaded once from the history service at
 * construction, and each command updates the service first and then the in-memory collection,
 * keeping the two in step. Selection is tracked by each item's Selected flag rather than by a list
 * of selected items, and picking an item toggles that flag. Commands that act on a single item
 * receive its DriverId as a string command parameter.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BelviTec.repository;

namespace BelviTec.ViewModels
{
    public class DownloadHistoryVM
    {
        private readonly IDownloadHistoryService _downloadHistoryService;
        /// <summary>
        /// The parameterless constructor creates its own DownloadHistoryService.
        /// </summary>
        public DownloadHistoryVM() : this(new DownloadHistoryService())
        {
        }

        public DownloadHistoryVM(IDownloadHistoryService downloadHistoryService)
        {
            _downloadHistoryService = downloadHistoryService;
            // Loaded once; later changes reach the collection only through the commands below.
            DownloadHistoryItems = _downloadHistoryService.GetDownloadHistory();
        }

        public ObservableCollection<DownloadHistoryItem> DownloadHistoryItems { get; private set; }

        private DownloadHistoryItem _selectedItem;

        public DownloadHistoryItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Assigning the item that is already selected does nothing, so it does not toggle
                // back.
                if (value == _selectedItem)
                    return;

                _selectedItem = value;
                // Picking an item flips its flag rather than setting it: choosing A, then B, then
                // A again leaves A unchecked and B checked. Assigning null resets the selection
                // without touching any flag.
                if (_selectedItem != null)
                    _selectedItem.Selected = !_selectedItem.Selected;
            }
        }

        private RelayCommand _viewLogsCommand;

        public ICommand ViewLogsCommand
        {
            get
            {
                if (_viewLogsCommand == null)
                {
                    _viewLogsCommand = new RelayCommand(param => _downloadHistoryService.ViewLogFiles());
                }

                return _viewLogsCommand;
            }
        }

        private RelayCommand _clearSelectedCommand;

        public ICommand ClearSelectedCommand
        {
            get
            {
                if (_clearSelectedCommand == null)
                {
                    _clearSelectedCommand = new RelayCommand(param =>
                    {
                        var selectedItems = DownloadHistoryItems.Where(x => x.Selected);
                        // The service receives the ids of every selected item before the
                        // collection is changed.
                        _downloadHistoryService.ClearSelectedFilesFromHistory(selectedItems.Select(x => x.DriverId));
                        // Walks backwards so that removing at i does not shift the indexes still
                        // to be visited.
                        for (var i = DownloadHistoryItems.Count - 1; i >= 0; i--)
                        {
                            if (DownloadHistoryItems[i].Selected)
                                DownloadHistoryItems.RemoveAt(i);
                        }
                    });
                }

                return _clearSelectedCommand;
            }
        }

        private RelayCommand _clearHistoryCommand;

        public ICommand ClearHistoryCommand
        {
            get
            {
                if (_clearHistoryCommand == null)
                {
                    _clearHistoryCommand = new RelayCommand(param =>
                    {
                        _downloadHistoryService.ClearAllFilesFromHistory();
                        // Cleared after the service call, so the view matches the emptied history.
                        DownloadHistoryItems.Clear();
                    });
                }

                return _clearHistoryCommand;
            }
        }

        private RelayCommand _selectAllCommand;
        public ICommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    _selectAllCommand = new RelayCommand(param =>
                    {
                        foreach (DownloadHistoryItem item in DownloadHistoryItems)
                        {
                            item.Selected = true;
                        }
                    });
                }

                return _selectAllCommand;
            }
        }

        private RelayCommand _clearAllCommand;
        public ICommand ClearAllCommand
        {
            get
            {
                if (_clearAllCommand == null)
                {
                    _clearAllCommand = new RelayCommand(param =>
                    {
                        foreach (DownloadHistoryItem item in DownloadHistoryItems)
                        {
                            item.Selected = false;
                        }
                    });
                }

                return _clearAllCommand;
            }
        }

        private RelayCommand _showInFolderCommand;

        public ICommand ShowInFolderCommand
        {
            get
            {
                if (_showInFolderCommand == null)
                {
                    _showInFolderCommand = new RelayCommand(param =>
                    {
                        // First throws InvalidOperationException when no item has the given
                        // DriverId, and the cast requires the parameter to be a string.
                        var item = (from i in DownloadHistoryItems where i.DriverId == (string)param select i).First();
                        var fileExplorerPath = item.FileLocation;
                        // Explorer's /Select switch opens the containing folder with the file
                        // highlighted, and the path is quoted so spaces survive. For
                        // C:\Downloads\a.exe the argument is /Select, "C:\Downloads\a.exe".
                        var argument = string.Format("/Select, \"{0}\"", fileExplorerPath);
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("Explorer.exe", argument));                       
                    });
                }

                return _showInFolderCommand;
            }
        }

        private RelayCommand _clearCurrentItemCommand;

        public ICommand ClearCurrentItemCommand
        {
            get
            {
                if (_clearCurrentItemCommand == null)
                {
                    _clearCurrentItemCommand = new RelayCommand(param =>
                    {
                        // Every item carrying the id is sent to the service for clearing.
                        var itemsToClear = DownloadHistoryItems.Where(x => x.DriverId == (string)param);
                        _downloadHistoryService.ClearSelectedFilesFromHistory(itemsToClear.Select(x => x.DriverId));
                        // Scans from the end and stops after the first match, so only the last
                        // item with that id leaves the collection.
                        for (var i = DownloadHistoryItems.Count - 1; i >= 0; i--)
                        {
                            if (DownloadHistoryItems[i].DriverId == (string) param)
                            {
                                DownloadHistoryItems.RemoveAt(i);
                                return;
                            }
                        }
                    });
                } 

                return _clearCurrentItemCommand;
            }
        }

    }
}
