using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DSACore.Interfaces;
using DSACore.Models;
using DSAUtility;
using Newtonsoft.Json.Linq;

namespace DSACore
{
	public class OemSupportSourceController : IOemSupportSource
	{
		/// <summary>
        /// Use the JsonController to read the set of Manufacturers from a JSON file.
        /// </summary>
        /// <returns>A list of OemSupport items - each containing match patterns for the manufacturer.</returns>
        public List<OemSupport> GetManufacturerList()
        {
            var jsonController = new JsonController();
            var manufacturerList = new List<OemSupport>();

            var json = GetJson();

            try {
                jsonController.GetArray(json, out JArray jarrayObject);

                foreach (var child in jarrayObject.Children<JObject>())
                {
                    var oemSupport = new OemSupport();

                    // A missing name or link leaves that property at its default instead of
                    // failing the entry.
                    if (jsonController.ReadStringValueByKey(child, "ManufacturerName", out var manufacturerNameValue))
                    {
                        oemSupport.ManufacturerName = manufacturerNameValue;
                    }

                    if (jsonController.ReadStringValueByKey(child, "SupportLink", out var supportLinkValue))
                    {
                        oemSupport.SupportLink = supportLinkValue;
                    }

                    if (jsonController.ReadStringValueByKey(child, "SoftwareLink", out var softwareLinkValue))
                    {
                        oemSupport.SoftwareLink = softwareLinkValue;
                    }

                    // All manufacturers are automatically added to the match patterns list - and sorted by the size of the string length
                    oemSupport.ManufacturerMatchPatterns = child["ManufacturerMatchPatterns"].ToObject<string[]>()
                        .OrderBy(x => x.Length).Reverse().ToList();

                    manufacturerList.Add(oemSupport);
                }

                return manufacturerList;
            }
            catch (Exception ex) {
                DsaUtility.Logging.TraceError(ex, GetType(), "", "GetManufacturerList");
                return manufacturerList;
            }
        }

		/// <summary>
		/// Get the JSON string from the URL
		/// </summary>
		/// <returns>The json.</returns>
		private string GetJson()
		{
            var newUrl = CreateOemSupportListUrl();

            try
			{
                var jsonString = DsaUtility.Web.GetJson(newUrl, out var statusString, (NetworkCredential)null);
                // A null body is turned into an exception carrying the status text so it is logged
                // the same way as a network error.
                if (jsonString == null)
                {
                    throw new Exception(statusString);
                }

                return jsonString;
            }
			catch (Exception ex)
			{
				DsaUtility.Logging.TraceError(ex, GetType(), "", "GetJson");
				// The empty string signals failure to GetManufacturerList, whose parse fails and
				// falls into its catch.
				return "";
			}
		}

		/// <summary>
		/// Create the Url for getting the OEM support page list
		/// </summary>
		/// <param name="includeCacheBreaker">Add a cache breaking parameter that will be ignored</param>
		/// <returns>Url for this file</returns>
		private string CreateOemSupportListUrl(bool includeCacheBreaker = false)
		{
            Uri newMainUrl;
            // Dev builds always add the current tick count as a query, whatever
            // includeCacheBreaker says, so each request gets a distinct URL. Beta and release
            // builds add it only on request.
            if (Common.IsDevBuild())
            {
                newMainUrl = new Uri($@"https://dev.vendor.example/content/dam/support/us/en/include/dsa/config/oem-support-list-dev.json?{DateTime.UtcNow.Ticks}");
            }
            else if (Common.IsBetaBuild())
            {
                newMainUrl = new Uri(@"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/oem-support-list-beta.json" + (includeCacheBreaker ? DateTime.UtcNow.Ticks.ToString() : ""));
            }
            else
            {
                newMainUrl = new Uri(@"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/oem-support-list.json" + (includeCacheBreaker ? DateTime.UtcNow.Ticks.ToString() : ""));
            }
            return newMainUrl.ToString();
		}
	}
}
