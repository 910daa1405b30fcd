/*
 * Drives a three-level manual product search form. Choosing a product line reloads the product
 * names, choosing a product name reloads the operating systems, and the search command can run
 * once an OS is chosen. The option lists are ObservableCollections refilled in place, while the
 * Selected properties raise no change notifications. The search runs on a background task, and its
 * result, or null if it failed, goes to the goToResult callback on the captured synchronization
 * context. GoOnline opens a vendor web page in the stored language.
 */
using BelviTec.repository;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using OperatingSystem = BelviTec.repository.OperatingSystem;

namespace BelviTec.ViewModels
{
    public class ManualSearchVM
    {
        /// <summary>
        /// Held through the interface, although the constructor requires the concrete
        /// SearchService.
        /// </summary>
        private readonly ISearchService _searchService;

        /// <summary>
        /// Callbacks supplied by the owner: _showBusy runs before each search, and _goToResult
        /// receives the outcome.
        /// </summary>
        private readonly Action _showBusy;
        private readonly Action<SearchResult> _goToResult;

        private ProductName _selectedProductName;
        private ProductLine _selectedProductLine;

        private RelayCommand _searchCommand;

        private RelayCommand _goOnline;

        public ManualSearchVM(SearchService manualSearchService, Action showBusy, Action<SearchResult> goToResult)
        {
            _searchService = manualSearchService;
            _goToResult = goToResult;
            _showBusy = showBusy;
            OSOptions = new ObservableCollection<OperatingSystem>();
            ProductNameOptions = new ObservableCollection<ProductName>();
            ProductLineOptions = new ObservableCollection<ProductLine>(); 
            // Product lines are loaded once, here. The name and OS lists start empty and are
            // filled by the setters below.
            foreach (var productline in manualSearchService.GetProductLineList())
            {
                ProductLineOptions.Add(productline);
            }
        }

        public ObservableCollection<OperatingSystem> OSOptions { get; set; }

        public ObservableCollection<ProductName> ProductNameOptions { get; set; }

        public ObservableCollection<ProductLine> ProductLineOptions { get; set; }

        public OperatingSystem SelectedOS { get; set; }

        public ProductName SelectedProductName
        {
            get
            {
                return _selectedProductName;
            }
            set
            {
                _selectedProductName = value;
                OSOptions.Clear();
                // A null product name just empties the OS list. Otherwise the OSes for the new
                // product are loaded, sorted by Name. SelectedOS itself is not reset.
                if (value != null)
                {
                    foreach (var osx in _searchService.GetOperatingSystemList(_selectedProductName.Id).OrderBy(x => x.Name))
                    {
                        OSOptions.Add(osx);
                    }
                }
            }
        }

        public ProductLine SelectedProductLine
        {
            get
            {
                return _selectedProductLine;
            }
            set
            {
                // There is no null check, so the value must be non-null because its Id is read.
                // Both dependent lists are cleared, but SelectedProductName and SelectedOS keep
                // their old values.
                _selectedProductLine = value;
                OSOptions.Clear();
                ProductNameOptions.Clear();
                foreach (var productname in _searchService.GetProductNameList(_selectedProductLine.Id).OrderBy(x => x.Name))
                {
                    ProductNameOptions.Add(productname);
                }
            }
        }

        //button to perform manual search
        public ICommand SearchCommand
        {
            get
            {
                // Created on first read and reused after that, so every binding gets the same
                // command.
                if (_searchCommand == null)
                {
                    // CanExecute checks only SelectedOS. The product name and line are read inside
                    // the task without any check.
                    _searchCommand = new RelayCommand(param =>
                    {
                        _showBusy();
                        // The search runs on a thread-pool task. The continuation is scheduled on
                        // the synchronization context current when the command executes, so
                        // _goToResult runs there. A faulted task yields null instead of reading
                        // Result, which would rethrow. For example, a null SelectedProductName
                        // makes the lambda throw, and _goToResult then receives null.
                        Task.Factory.StartNew(() => _searchService.ManualSearch(SelectedProductName.Id, SelectedOS.Id, SelectedOS.Name, SelectedProductLine.Name, SelectedProductName.Name)).ContinueWith(result => _goToResult(result.Exception == null ? result.Result : null), TaskScheduler.FromCurrentSynchronizationContext());
                    }, param => SelectedOS != null);
                }
                return _searchCommand;
            }
        }

        public ICommand GoOnline
        {
            // Built on first read through ?? and reused afterwards. CanExecute is always true
            // here.
            get => _goOnline ??
                   (_goOnline = new RelayCommand(param =>
                   {
                       string currentLang;

                       // Return the current locale if set, otherwise English
                       using (DsaClient dsaClient = new DsaClient())
                       {
                           currentLang = dsaClient.GetStringSetting("Language");
                       }
                       // A missing setting or "en" in any casing becomes empty, so the address
                       // gets no language segment. Any other value, such as "de", is appended as
                       // the last path segment.
                       currentLang = currentLang == null || currentLang.Equals("en", StringComparison.OrdinalIgnoreCase) ? "" : currentLang;

                       //open the manual product entry page
                       Process.Start($"https://downloads.vendor.example/{currentLang}");
                   }));
        }
    }
}
