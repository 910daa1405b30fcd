/*
 * Decides whether the machine has an Intel motherboard and, if so, resolves its Intel product id
 * through ProductLookupController. Manufacturer and model are read from the first Win32_BaseBoard
 * instance through the WmiSearch property, which must be assigned before GetIntelSystemId is
 * called. WMI failures are logged and replaced by "Not found", so they lead to a null result
 * rather than an exception.
 */
using DSACore.Controllers.Network;
using DSADownloadCenter;
using DSAUtility;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DSACore.Controllers.Computer
{
    internal class IntelSystemController : LoggingBaseClass
    {
        private const string NOT_FOUND = "Not found";

        public WmiSearchController WmiSearch { get; set; }

        public async Task<int?> GetIntelSystemId()
        {
            TraceMethodStart();

            if (this.WmiSearch == null)
            {
                throw new Exception("WmiSearch not configured");
            }

            var detectedBoardManufacturer = this.GetMotherboardManufacturer();
            var detectedBoardModel = this.GetMotherboardModel();
            DsaUtility.Logging.TraceInformation($"WMI detected motherboard manufacturer {detectedBoardManufacturer} and model {detectedBoardModel}", GetType());

            // This is a case-insensitive substring test: "INTEL Corporation" passes, while the
            // "Not found" fallback fails and returns null without any lookup.
            if (detectedBoardManufacturer.IndexOf("Intel", StringComparison.OrdinalIgnoreCase) < 0)
            {
                TraceMethodEnd($"IsIntelSystem = False");
                return null;
            }

            int? intelSystemId = null;
            ProductLookupController productLookup = new ProductLookupController();

            // An ArgumentOutOfRangeException from the lookup is logged and leaves the id null. A
            // DocumentLoadException is rethrown as a plain Exception that carries only the board
            // details.
            try
            {      
                var productId = await productLookup.GetProductId(detectedBoardModel, DsaApp.Settings);

                intelSystemId = productId;
                DsaUtility.Logging.TraceInformation($"Intel System Id = {intelSystemId}", GetType());
            }
            catch (ArgumentOutOfRangeException)
            {
                DsaUtility.Logging.TraceWarning($"Failed to get Intel product id for {detectedBoardManufacturer} {detectedBoardModel}", GetType());
            }
            catch (DocumentLoadException)
            {
                throw new Exception($"Failed to get Intel product id for {detectedBoardManufacturer} {detectedBoardModel}");
            }

            TraceMethodEnd($"IsIntelSystem = {intelSystemId != null}");

            return intelSystemId;
        }

        private string GetMotherboardManufacturer()
        {
            TraceMethodStart();

            var manufacturer = NOT_FOUND;

            try
            {
                var wmiClass = this.WmiSearch.SearchClass(@"root\CIMV2", "Win32_BaseBoard");
                if (wmiClass != null)
                {
                    // First throws when the class has no instances, and the catch below turns that
                    // into the "Not found" result.
                    var wmiInstance = wmiClass.Instances.Values.First();
                    manufacturer = this.WmiSearch.SearchProperty(@"root\CIMV2", "Win32_BaseBoard", wmiInstance.Name, "Manufacturer").Value.ToString();
                }
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e, GetType());
            }

            TraceMethodEnd(manufacturer);

            return manufacturer;
        }

        private string GetMotherboardModel()
        {
            TraceMethodStart();

            var model = NOT_FOUND;

            try
            {
                // Queries WMI separately from GetMotherboardManufacturer, so the manufacturer and
                // the model come from independent reads.
                var wmiClass = WmiSearch.SearchClass(@"root\CIMV2", "Win32_BaseBoard");
                if (wmiClass != null)
                {
                    var wmiInstance = wmiClass.Instances.Values.First();
                    model = this.WmiSearch.SearchProperty(@"root\CIMV2", "Win32_BaseBoard", wmiInstance.Name, "Product").Value.ToString();
                }
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e, GetType());
            }

            // The model is compared after trimming and lower-casing, so " Cherry Trail CR " is
            // also remapped before the lookup.
            if (model.Trim().ToLower() == "cherry trail cr")
            {
                DsaUtility.Logging.TraceInformation($"In {nameof(GetMotherboardModel)}() remapped {model} to 'STK1A32SC'", GetType());
                model = "STK1A32SC";
            }

            TraceMethodEnd(model);

            return model;
        }
    }
}
