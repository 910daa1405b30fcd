using System;
using System.Collections.Generic;
using System.Linq;
using DSACore.Interfaces;
using DSACore.Models;

namespace DSACore
{
	public class OemSupportController
	{
		// The OEM support source is where the OEM support information lives (ex. web, github, local file, etc.)
        private readonly IOemSupportSource _oemSupportSource;

        /// <summary>
        /// Without a supplied source, the manufacturer list is read from the build-specific remote
        /// JSON file.
        /// </summary>
        public OemSupportController()
		{
			_oemSupportSource = new OemSupportSourceController();
		}

		/// <summary>
		/// Lets callers or tests supply a different source of manufacturers.
		/// </summary>
		public OemSupportController(IOemSupportSource supportSource)
        {
            _oemSupportSource = supportSource;
        }

        /// <summary>
        /// Check each matched pattern to see if the description contains the text for a particular OemSupport
        /// </summary>
        /// <param name="description"></param>
        /// <returns>The OemSupport object if it will match</returns>
        public OemSupport GetManufacturer(string description)
		{
			// Null, empty or whitespace-only descriptions never match anything, so the
			// manufacturer list is not fetched at all.
			if (string.IsNullOrWhiteSpace(description))
				return null;

            // The list is fetched on every call; nothing is cached between calls.
            var manufacturerList = _oemSupportSource.GetManufacturerList();

            // Put everything into a flat list element
            // where each element has ManufacturerMatchPattern and the corresponding instance of OemSupport
            var manufacturerPatternAndElementList = new Dictionary<string, OemSupport>();
            foreach (var manufacturer in manufacturerList)
            {
                foreach (var pattern in manufacturer.ManufacturerMatchPatterns)
                {
                    // A pattern listed by two manufacturers makes Add throw ArgumentException, and
                    // this method does not catch it.
                    manufacturerPatternAndElementList.Add(pattern, manufacturer);
                }
            }

            // Go though each of the match patterns from longest to shortest
            // see which has the longest pattern contained in the Description
            // this should return the longest result which should be the more specific one
            foreach (var element in manufacturerPatternAndElementList.OrderBy(element => element.Key.Length).Reverse())
            {
                // Reverse after a stable OrderBy means that among patterns of equal length, the
                // one added last (the later manufacturer, or later pattern) is tried first. For
                // example, "Inc" and "Ltd" are both length 3, so a later "Ltd" is checked before
                // an earlier "Inc".
                if (description.IndexOf(element.Key, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return element.Value;
                }
            }

            // No pattern occurs in the description, or the source returned no manufacturers.
            return null;
		}
	}
}
