namespace DSACore.Controllers.Network
{
    using DSACore.Interfaces;
    using DSACore.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Handles locating matching OEM Support website based on BIOS and model
    /// </summary>
    public class OemSupportController
    {
        private readonly IOemSupportSource _oemSupportSource;

        /// <summary>Creates an instance of the OemSupportController.</summary>
        public OemSupportController()
        {
            _oemSupportSource = new OemSupportSourceController();
        }

        /// <summary>Creates an instance of the OemSupportController that uses the given support source.</summary>
        /// <param name="supportSource">The support source containing OEM Support resources.</param>
        public OemSupportController(IOemSupportSource supportSource)
        {
            _oemSupportSource = supportSource;
        }

        /// <summary>
        /// Determines the manufacturer support resources to use when reporting a download center
        /// error based on the system manufacturer and motherboard manufacturer. Tries the system
        /// manufacturer first and falls back to the motherboard manufacturer if no matching
        /// support resources can be found using the system manufacturer.
        /// </summary>
        /// <param name="systemManufacturer">The system manufacturer.</param>
        /// <param name="motherboardManufacturer">The motherboard manufacturer.</param>
        /// <returns>OemSupport object.</returns>
        public OemSupport GetManufacturer(string systemManufacturer, string motherboardManufacturer)
        {
            // The system manufacturer wins whenever it matches; the motherboard manufacturer is
            // only consulted when that lookup returns null, and null comes back if neither
            // matches.
            return GetManufacturerFromDescription(systemManufacturer) ?? GetManufacturerFromDescription(motherboardManufacturer);
        }

        private OemSupport GetManufacturerFromDescription(string description)
        {
            // use whitespace instead of null or empty because match will fail if the element is null or empty
            if (string.IsNullOrWhiteSpace(description))
            {
                return null;
            }

            // The list is fetched and the pattern map rebuilt on every call, so two lookups here
            // can mean two downloads.
            var configurations = _oemSupportSource.GetManufacturerList();
            var oemSupportDictionary = new Dictionary<string, OemSupport>();
            foreach (var oemSupport in configurations)
            {
                foreach (var pattern in oemSupport.ManufacturerMatchPatterns)
                {
                    // Add throws if two entries share a pattern, or one entry repeats a pattern,
                    // and a null pattern also throws here.
                    oemSupportDictionary.Add(pattern, oemSupport);
                }
            }

            // do reverse order by length, so "Hewlett" will be checked before "HP"
            foreach (var s in oemSupportDictionary.OrderBy((element) => element.Key.Length).Reverse())
            {
                // Substring match, so a pattern like "HP" also hits any description containing
                // those letters; checking longer patterns first keeps the more specific one in
                // front.
                if (description.IndexOf(s.Key, StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    return s.Value;
                }
            }

            return null;
        }
    }
}
