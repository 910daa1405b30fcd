/*
 * Builds a tree of system-report entries from an XML description, then answers each entry's
 * queries with text from WMI, the registry or localized resources. LoadFromXmlFile reads the XML
 * into a fresh SystemGather. ParseXmlDocument and its helpers turn each Node element into a
 * SystemGatherNode with a name query and a value query. Normalize then expands placeholder nodes
 * into one copy per matching WMI instance and pushes category and WMI location down to children.
 * ExecuteQuery takes a node and one of its queries, fetches a raw value, converts or formats it,
 * falls back to a default resource and returns the string, so the tree must be loaded first to
 * give nodes their WMI location.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml;
using DSACore.Controllers.Computer;
using DSACore.Helpers;
using DSACore.Interfaces;
using DSACore.Models;
using DSACore.Resources;
using DSADownloadCenter;
using DSAUtility;
using Microsoft.Win32;

#endregion

namespace DSACore.Controllers
{
    /// <summary>
    /// The tree in SystemGather is replaced on every load, while the three helper objects made in
    /// the constructor are shared by all loads and all queries.
    /// </summary>
    public class SystemGatherController : LoggingBaseClass
    {
        #region Constructors

        /// <summary>
        /// Creates the XML attribute reader, the system-information source used by the IntelBios
        /// conversion and the WMI search helper; afterwards only SystemInformation can be swapped,
        /// through its public setter.
        /// </summary>
        public SystemGatherController()
        {
            XmlController = new XmlController();
            SystemInformation = new SystemInformationController();
            WmiSearch = new WmiSearchController();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Root of the most recently loaded tree. It is null until the first load and reset to an
        /// empty tree at the start of every load, so a failed load leaves an empty tree rather than
        /// the previous one.
        /// </summary>
        public SystemGather SystemGather { get; private set; }

        /// <summary>
        /// Read only by the IntelBios conversion in ExecuteQuery; the setter lets another
        /// ISystemInformation be supplied.
        /// </summary>
        public ISystemInformation SystemInformation { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// Reads string and bool attributes into node and query fields; used only while parsing.
        /// </summary>
        private XmlController XmlController { get; }

        /// <summary>
        /// Serves every WMI lookup: class and instance searches during expansion, property reads
        /// during queries, and driver and computer-system value cleanup.
        /// </summary>
        private WmiSearchController WmiSearch { get; }

        #endregion

        #region Public Functions

        /// <summary>
        /// The full path built here is combined with the base directory again in the overload,
        /// which leaves it unchanged because Path.Combine returns its second argument when that
        /// argument is rooted.
        /// </summary>
        public bool LoadFromXmlFile()
        {
            var xmlFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SystemGather.xml");
            return LoadFromXmlFile(xmlFileName);
        }

        /// <summary>
        /// Returns true only when the file loads, at least one top-level Node parses fully and
        /// normalization finishes without throwing. A relative fileName is resolved against the
        /// application base directory, and an absolute one is used as given. Any exception from
        /// loading, parsing or expansion is logged and reported as false.
        /// </summary>
        public bool LoadFromXmlFile(string fileName)
        {
            TraceMethodStart("fileName: " + fileName, "LoadFromXmlFile");
            var result = false;
            // Replaced before the load so the tree never mixes nodes from two files, and a failure
            // leaves it empty.
            SystemGather = new SystemGather();
            var xmlDocument = new XmlDocument();
            var xmlFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            try
            {
                xmlDocument.Load(xmlFilePath);
                if (ParseXmlDocument(xmlDocument))
                {
                    // Expansion and propagation run only on a parsed tree, so a document with no
                    // usable Node gives false without any WMI search.
                    Normalize();
                    result = true;
                }
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "LoadFromXmlFile");
                result = false;
            }

            TraceMethodEnd($"{result}", "LoadFromXmlFile");
            return result;
        }

        /// <summary>
        /// Works in four stages. Fixed query types return straight away. Otherwise a WMI or
        /// registry value is fetched using the node's namespace, class and instance. A non-blank
        /// value then goes through the query's conversion or format. Finally a blank result is
        /// replaced by the DefaultResourceKey text before FixSymbols is applied. A null or blank
        /// outcome without a default resource key is returned as is.
        /// </summary>
        public string ExecuteQuery(
            SystemGatherNode node,
            SystemGatherQuery query)
        {
            string result = null;

            //
            // Simple/pre-defined queries
            //
            switch (query.Type)
            {
                // These four types return before conversion, the default-resource fallback and
                // FixSymbols, so their Conversion, Format and DefaultResourceKey settings have no
                // effect.
                case SystemGatherQueryType.Resources:
                    return ExecuteResourcesQuery(query.ResourceKey);
                case SystemGatherQueryType.RegistryDotNetFrameworkVersions:
                    return GetRegistryDotNetFrameworkVersions();
                case SystemGatherQueryType.RegistryDefaultInternetBrowser:
                    return GetRegistryDefaultInternetBrowser();
                case SystemGatherQueryType.RegistryInstalledInternetBrowsers:
                    return GetRegistryInstalledInternetBrowsers();
            }

            //
            // Execute query
            //
            switch (query.Type)
            {
                // Types not handled in either switch leave result null, which can only be filled
                // by the default resource.
                case SystemGatherQueryType.WmiProperty:
                    // Reads the property from the WMI instance the node was bound to during
                    // expansion or inherited from an ancestor during propagation.
                    result = ExecuteWmiPropertyQuery(
                        node.WmiNamespace,
                        node.WmiClass,
                        node.WmiInstance,
                        query.WmiProperty);
                    break;
                case SystemGatherQueryType.WmiDriverProperty:
                    // The first read yields a value naming the driver; GetDriverProperty then
                    // resolves the requested driver property from that value.
                    var driverNameQuery = ExecuteWmiPropertyQuery(
                        node.WmiNamespace,
                        node.WmiClass,
                        node.WmiInstance,
                        query.WmiProperty);
                    result = WmiSearch.GetDriverProperty(
                        driverNameQuery,
                        query.WmiDriverProperty);
                    break;
                case SystemGatherQueryType.WmiProperties:
                    // A blank WmiProperties leaves result null, which can still fall back to the
                    // default resource.
                    if (!string.IsNullOrWhiteSpace(query.WmiProperties))
                    {
                        // Names are used exactly as split, without trimming, and each becomes a
                        // positional argument of Format. With WmiProperties "Caption,Version" and
                        // Format "{0} ({1})" the two values fill the braces in that order.
                        var properties = query.WmiProperties.Split(',');
                        var values = new object[properties.Length];
                        var haveEmptyValues = false;
                        for (var i = 0; i < properties.Length; i++)
                        {
                            values[i] = ExecuteWmiPropertyQuery(
                                node.WmiNamespace,
                                node.WmiClass,
                                node.WmiInstance,
                                properties[i]);
                            // Once any value is blank the flag stays set, and the whole result
                            // becomes null instead of a partly filled Format string.
                            haveEmptyValues = haveEmptyValues || string.IsNullOrWhiteSpace((string)values[i]);
                        }

                        // Format is applied here already, which is why the default branch of the
                        // conversion switch skips WmiProperties queries.
                        result = haveEmptyValues ? null : string.Format(query.Format, values);
                    }

                    break;
                case SystemGatherQueryType.WmiComputerSystem:
                    // Uses fixed CIMV2 classes instead of the node's WMI location, so this query
                    // ignores the node's WmiNamespace, WmiClass and WmiInstance; each class is
                    // read through the first key of its Instances.
                    var namespaceCimv2 = new WmiSearchController.WmiNamespace(@"root\CIMV2");
                    var classComputerSystem = new WmiSearchController.WmiClass(
                        namespaceCimv2,
                        "Win32_ComputerSystem");
                    var classBaseBoard = new WmiSearchController.WmiClass(
                        namespaceCimv2,
                        "Win32_BaseBoard");
                    // Win32_ComputerSystem
                    var csModel = ExecuteWmiPropertyQuery(
                        namespaceCimv2.Name,
                        classComputerSystem.Name,
                        classComputerSystem.Instances.First().Key,
                        "Manufacturer");
                    var csManufacturer = ExecuteWmiPropertyQuery(
                        namespaceCimv2.Name,
                        classComputerSystem.Name,
                        classComputerSystem.Instances.First().Key,
                        "Model");
                    // Win32_BaseBoard
                    var bbModel = ExecuteWmiPropertyQuery(
                        namespaceCimv2.Name,
                        classBaseBoard.Name,
                        classBaseBoard.Instances.First().Key,
                        "Manufacturer");
                    var bbManufacturer = ExecuteWmiPropertyQuery(
                        namespaceCimv2.Name,
                        classBaseBoard.Name,
                        classBaseBoard.Instances.First().Key,
                        "Product");
                    // Fix and combine
                    csModel = WmiSearch.FixComputerSystemValue(csModel);
                    csManufacturer = WmiSearch.FixComputerSystemValue(csManufacturer);
                    bbModel = WmiSearch.FixComputerSystemValue(bbModel);
                    bbManufacturer = WmiSearch.FixComputerSystemValue(bbManufacturer);
                    // Blank computer-system values fall back to the matching base-board values.
                    if (string.IsNullOrWhiteSpace(csModel)) csModel = bbModel;
                    if (string.IsNullOrWhiteSpace(csManufacturer)) csManufacturer = bbManufacturer;
                    // When the second string already contains the first, the first is dropped to
                    // avoid repeating it. With csModel "X" and csManufacturer "X 100", the result
                    // is "X 100" rather than "X X 100".
                    if (csManufacturer.Contains(csModel)) csModel = string.Empty;
                    // Trim removes the leading space left when csModel has been emptied.
                    result = (csModel + ' ' + csManufacturer).Trim();
                    break;
                case SystemGatherQueryType.RegistryValue:
                    result = ExecuteRegistryValueQuery(query.RegistryKey, query.RegistryValue);
                    break;
            }

            //
            // Convert value and/or format value into string
            //
            if (!string.IsNullOrWhiteSpace(result))
            {
                // Conversion runs only on a non-blank result; a blank one goes straight to the
                // default-resource step.
                switch (query.Conversion)
                {
                    // Treats the value as a hexadecimal culture id and returns its display name,
                    // or null when it does not parse or names no culture.
                    case SystemGatherQueryValueConversionType.Culture:
                        result = FormatWmiPropertyValueAsCulture(result);
                        break;
                    // Format receives the gigabyte figure as an unrounded double, so the format
                    // string alone controls the decimals.
                    case SystemGatherQueryValueConversionType.BytesToGbs:
                        result = string.Format(
                            query.Format,
                            FormatWmiPropertyValueAsGigabytesFromBytes(result, false));
                        break;
                    // Rounds to whole gigabytes before formatting.
                    case SystemGatherQueryValueConversionType.BytesToGbsRound:
                        result = string.Format(
                            query.Format,
                            FormatWmiPropertyValueAsGigabytesFromBytes(result));
                        break;
                    // Rounded to one decimal place before formatting, e.g. 16777216 KB gives 16.0.
                    case SystemGatherQueryValueConversionType.KbsToGbs:
                        result = string.Format(
                            query.Format,
                            FormatWmiPropertyValueAsGigabytesFromKilobytes(result));
                        break;
                    // Divides by 1024 without rounding, e.g. 3072 MB gives 3.
                    case SystemGatherQueryValueConversionType.MbsToGbs:
                        result = string.Format(
                            query.Format,
                            FormatWmiPropertyValueAsGigabytesFromMegabytes(result));
                        break;
                    // Reads the first eight characters as year, month and day and prints them as
                    // the current culture's short date.
                    case SystemGatherQueryValueConversionType.FixedWidthDate:
                        result = FormatWmiDatePropertyValue(result);
                        break;
                    // Only "0" and "1" are mapped, to the Off and On resources; any other value
                    // passes through unchanged.
                    case SystemGatherQueryValueConversionType.OnOff:
                        switch (result)
                        {
                            case "0":
                                result = ExecuteResourcesQuery("Off");
                                break;
                            case "1":
                                result = ExecuteResourcesQuery("On");
                                break;
                        }

                        break;
                    // Listed availability codes get their own resource, and every other code gets
                    // the offline resource.
                    case SystemGatherQueryValueConversionType.DeviceAvailability:
                        result = FormatWmiDeviceAvailabilityPropertyValue(result);
                        break;
                    // Codes 0 through 31 each select their own resource, e.g. "22" selects
                    // ConfigManagerErrorCode22. Any other text, including numbers above 31,
                    // selects ConfigManagerErrorCodeUnknown.
                    case SystemGatherQueryValueConversionType.ConfigManagerErrorCode:
                        switch (result)
                        {
                            case "0":
                            case "1":
                            case "2":
                            case "3":
                            case "4":
                            case "5":
                            case "6":
                            case "7":
                            case "8":
                            case "9":
                            case "10":
                            case "11":
                            case "12":
                            case "13":
                            case "14":
                            case "15":
                            case "16":
                            case "17":
                            case "18":
                            case "19":
                            case "20":
                            case "21":
                            case "22":
                            case "23":
                            case "24":
                            case "25":
                            case "26":
                            case "27":
                            case "28":
                            case "29":
                            case "30":
                            case "31":
                                result = ExecuteResourcesQuery("ConfigManagerErrorCode" + result);
                                break;
                            default:
                                result = ExecuteResourcesQuery("ConfigManagerErrorCodeUnknown");
                                break;
                        }

                        break;
                    // Only the values 0, 1, 2, 3, 6 and 9 have their own resources, keyed with the
                    // ProcesorArchitecture prefix as spelled here. Every other value maps to
                    // ProcesorArchitectureUnknown.
                    case SystemGatherQueryValueConversionType.ProcessorArchitecture:
                        switch (result)
                        {
                            case "0":
                            case "1":
                            case "2":
                            case "3":
                            case "6":
                            case "9":
                                result = ExecuteResourcesQuery("ProcesorArchitecture" + result);
                                break;
                            default:
                                result = ExecuteResourcesQuery("ProcesorArchitectureUnknown");
                                break;
                        }

                        break;
                    case SystemGatherQueryValueConversionType.ProcessorVoltage:
                        // A value that is not an unsigned integer in the invariant culture is left
                        // as read.
                        if (!ulong.TryParse(
                            result,
                            NumberStyles.Integer,
                            CultureInfo.InvariantCulture,
                            out var resultUInt64))
                        {
                            break;
                        }

                        // Only the lowest byte of the value is used. Its decimal digits get a
                        // point after the first digit, e.g. "28" gives "2.8".
                        var resultBytes = BitConverter.GetBytes(resultUInt64);
                        if (resultBytes.Length != 8)
                        {
                            break;
                        }

                        // As another example, 300 has lowest byte 44 and gives "4.4", while a
                        // one-digit byte such as 5 gives "5.".
                        result = resultBytes[0].ToString().Insert(1, ".");
                        break;
                    case SystemGatherQueryValueConversionType.ProcessorId:
                        // A value of any other length is left as read.
                        if (result.Length != 16)
                        {
                            break;
                        }

                        // Keeps characters 12 through 16, so a 16-character value becomes "0x"
                        // followed by its last five characters.
                        result = "0x" + result.Substring(11);
                        break;
                    case SystemGatherQueryValueConversionType.SystemType:
                        // Values 1 through 8 select SystemType1 to SystemType8; anything else
                        // selects SystemTypeUnspecified.
                        switch (result)
                        {
                            case "1":
                            case "2":
                            case "3":
                            case "4":
                            case "5":
                            case "6":
                            case "7":
                            case "8":
                                result = ExecuteResourcesQuery("SystemType" + result);
                                break;
                            default:
                                result = ExecuteResourcesQuery("SystemTypeUnspecified");
                                break;
                        }

                        break;
                    case SystemGatherQueryValueConversionType.ChipsetName:
                        // Keeps the text before the first "SMBus", matched without regard to case,
                        // and drops the character just before it. For example, "Chipset X SMBus
                        // Controller" becomes "Chipset X". A value that starts with SMBus or lacks
                        // it is left whole.
                        var indexOfSMBus = result.IndexOf("SMBus", StringComparison.OrdinalIgnoreCase);
                        if (indexOfSMBus <= 0)
                        {
                            break;
                        }

                        result = result.Substring(0, indexOfSMBus - 1).Trim();
                        break;
                    case SystemGatherQueryValueConversionType.NucFix:
                        // Values starting with "NUC", compared case-sensitively, become empty so
                        // that the default resource key, if set, takes their place.
                        if (!result.StartsWith("NUC", false, CultureInfo.InvariantCulture))
                        {
                            break;
                        }

                        result = string.Empty;
                        break;
                    case SystemGatherQueryValueConversionType.IntelBios:
                        // The WMI value is replaced by the version from SystemInformation, unless
                        // that version is empty or the literal "UNKNOWN", in which case the WMI
                        // value is kept.
                        var revision = SystemInformation.GetIntelSystemBiosVersion();
                        if (string.IsNullOrEmpty(revision) || revision == "UNKNOWN")
                        {
                            break;
                        }

                        result = revision;
                        break;
                    case SystemGatherQueryValueConversionType.Revision:
                        // Extracts the text after "REV_" up to the next backslash, or to the end
                        // when none follows, so "PCI\VEN_X&REV_05\4&1" gives "05". A value without
                        // REV_, or with it at the very start, becomes null.
                        var indexOfRev = result.IndexOf("REV_", StringComparison.OrdinalIgnoreCase);
                        var indexOfNextSlash = indexOfRev > 0 ? result.IndexOf("\\", indexOfRev, StringComparison.Ordinal) : -1;
                        if (indexOfRev > 0)
                        {
                            if (indexOfNextSlash > 0)
                            {
                                result = result.Substring(
                                    indexOfRev + "REV_".Length,
                                    indexOfNextSlash - indexOfRev - "REV_".Length).Trim();
                            }
                            else
                            {
                                result = result.Substring(indexOfRev + "REV_".Length).Trim();
                            }
                        }
                        else
                        {
                            result = null;
                        }

                        break;
                    default:
                        // For the remaining conversion types, including no conversion, a non-blank
                        // Format is applied with the value as argument 0.
                        if (!string.IsNullOrWhiteSpace(query.Format) && query.Type != SystemGatherQueryType.WmiProperties)
                        {
                            result = string.Format(query.Format, result);
                        }

                        break;
                }
            }

            //
            // Get default resources value if a value couldn't be found
            //
            if (string.IsNullOrWhiteSpace(result) && !string.IsNullOrWhiteSpace(query.DefaultResourceKey))
            {
                // This also catches values that a conversion turned blank, such as NucFix results
                // or a null from the Culture or Revision conversions.
                result = ExecuteResourcesQuery(query.DefaultResourceKey);
            }

            // Applied to every result from the WMI and registry paths, including null results and
            // default-resource text.
            result = Common.FixSymbols(result);

            return result;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Expects the top-level Node elements inside the first child of the root element; Node
        /// elements elsewhere at that level are ignored. Returns true when at least one top-level
        /// Node parses fully, so one bad Node does not reject the file, and the others stay in the
        /// tree.
        /// </summary>
        private bool ParseXmlDocument(XmlDocument xmlDocument)
        {
            var success = false;
            if (xmlDocument.DocumentElement?.FirstChild?.ChildNodes == null)
            {
                return false;
            }

            foreach (XmlNode xmlNode in xmlDocument.DocumentElement.FirstChild.ChildNodes)
            {
                if (xmlNode.Name == "Node" && ParseNodeXml(xmlNode, SystemGather.RootNode))
                {
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Adds a child to parentSystemGatherNode, fills it from attributes, then reads NameQuery,
        /// ValueQuery and nested Node elements under Children by recursion. Null and non-Node input
        /// return true, so whitespace, comments and other elements inside Children are skipped
        /// without failing. The result is false if this node or any descendant threw while parsing.
        /// </summary>
        private bool ParseNodeXml(XmlNode xmlNode, SystemGatherNode parentSystemGatherNode)
        {
            var success = true;
            if (xmlNode == null)
            {
                return true;
            }

            if (xmlNode.Name != "Node")
            {
                return true;
            }

            try
            {
                // The child is attached before its attributes are read, so a node that throws
                // midway stays in the tree with whatever fields were already set.
                var node = parentSystemGatherNode.AddNewChildNode();
                node.Category = SystemReportHelper.CategoryFromString(xmlNode.Attributes?["Category"]?.Value);
                node.Type = SystemReportHelper.SystemGatherNodeTypeFromString(xmlNode.Attributes?["Type"]?.Value);
                // root\CIMV2 is passed as the fallback for a missing WmiNamespace attribute.
                XmlController.ReadStringAttribute(xmlNode, "WmiNamespace", out node.WmiNamespace, @"root\CIMV2");
                XmlController.ReadStringAttribute(xmlNode, "WmiClass", out node.WmiClass);
                XmlController.ReadBoolAttribute(xmlNode, "Virtual", out node.Virtual);
                XmlController.ReadBoolAttribute(xmlNode, "Placeholder", out node.Placeholder);
                XmlController.ReadBoolAttribute(xmlNode, "NameOnly", out node.NameOnly);
                node.WmiFilterType = SystemReportHelper.SystemGatherNodeWmiFilterTypeFromString(xmlNode.Attributes?["WmiFilterType"]?.Value);
                XmlController.ReadStringAttribute(xmlNode, "FilterProperty", out node.FilterProperty);
                XmlController.ReadStringAttribute(xmlNode, "FilterValue", out node.FilterValue);
                node.FilterMatch = SystemReportHelper.SystemGatherNodeFilterMatchFromString(xmlNode.Attributes?["FilterMatch"]?.Value);
                XmlController.ReadBoolAttribute(xmlNode, "VariableValue", out node.VariableValue);
                // Child elements with other names are ignored; a repeated NameQuery or ValueQuery
                // fills the same query object again.
                foreach (XmlNode xmlChildNode in xmlNode.ChildNodes)
                {
                    switch (xmlChildNode.Name)
                    {
                        case "NameQuery":
                            if (!ParseQueryXml(xmlChildNode, node.NameQuery))
                            {
                                success = false;
                            }

                            break;
                        case "ValueQuery":
                            if (!ParseQueryXml(xmlChildNode, node.ValueQuery))
                            {
                                success = false;
                            }

                            break;
                        case "Children":
                            foreach (XmlNode xmlChildrenNode in xmlChildNode.ChildNodes)
                            {
                                if (!ParseNodeXml(xmlChildrenNode, node))
                                {
                                    success = false;
                                }
                            }

                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "ParseNodeXml");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Fills an existing query object in place from attributes. It returns true in every case:
        /// a null argument is skipped, and an exception is logged while the fields read before it
        /// are kept, so query problems never mark the node as failed.
        /// </summary>
        private bool ParseQueryXml(
            XmlNode queryXmlNode,
            SystemGatherQuery systemGatherQuery)
        {
            if (queryXmlNode == null || systemGatherQuery == null)
            {
                return true;
            }

            try
            {
                systemGatherQuery.Type = SystemReportHelper.SystemGatherQueryTypeFromString(queryXmlNode.Attributes?["Type"]?.Value);
                XmlController.ReadStringAttribute(queryXmlNode, "ResourceKey", out systemGatherQuery.ResourceKey);
                XmlController.ReadStringAttribute(queryXmlNode, "WmiProperties", out systemGatherQuery.WmiProperties);
                XmlController.ReadStringAttribute(queryXmlNode, "WmiProperty", out systemGatherQuery.WmiProperty);
                systemGatherQuery.WmiDriverProperty = SystemReportHelper.WmiDriverPropertyFromString(queryXmlNode.Attributes?["WmiDriverProperty"]?.Value);
                XmlController.ReadStringAttribute(queryXmlNode, "RegistryKey", out systemGatherQuery.RegistryKey);
                XmlController.ReadStringAttribute(queryXmlNode, "RegistryValue", out systemGatherQuery.RegistryValue);
                XmlController.ReadStringAttribute(queryXmlNode, "Format", out systemGatherQuery.Format);
                systemGatherQuery.Conversion = SystemReportHelper.SystemGatherQueryValueConversionTypeFromString(queryXmlNode.Attributes?["Conversion"]?.Value);
                XmlController.ReadStringAttribute(queryXmlNode, "DefaultResourceKey", out systemGatherQuery.DefaultResourceKey);
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "ParseQueryXml");
            }

            return true;
        }

        // Fill in Nodes based on WMI data
        private void Normalize()
        {
            TraceMethodStart("", "Normalize");
            // Expansion runs before propagation. A WmiClassCollapse or WmiClassInstances node
            // therefore needs its own WmiClass and filter when it is expanded, and inherited
            // values arrive only afterwards, when they also reach the copies made during
            // expansion.
            ExpandNodes(null, SystemGather.RootNode);
            PropagateNodeProperties(SystemGather.RootNode);
            TraceMethodEnd("", "Normalize");
        }

        /// <summary>
        /// Walks the tree depth-first, passing each node's parent. A WmiClassCollapse node is bound
        /// to the first instance its filtered class search returns, with a warning unless there is
        /// exactly one. A WmiClassInstances placeholder becomes one Default copy per instance,
        /// added under the parent as siblings and expanded in turn, and the placeholder itself
        /// stays in the tree marked Expanded. A search that returns nothing is logged as a warning
        /// and leaves the node unbound.
        /// </summary>
        private void ExpandNodes(SystemGatherNode parentNode, SystemGatherNode node)
        {
            switch (node.Type)
            {
                case SystemGatherNodeType.WmiClassCollapse:
                    var wmiClassCollapse = WmiSearch.SearchClass(
                        node.WmiNamespace,
                        node.WmiClass,
                        node.FilterProperty,
                        node.FilterValue,
                        node.FilterMatch);
                    // A failed or empty search leaves WmiInstance as it was parsed.
                    if (wmiClassCollapse?.Instances == null || wmiClassCollapse.Instances?.Count < 1)
                    {
                        DsaUtility.Logging.TraceWarning("Failed to load WMI Class " + node.WmiClass, GetType(), "", "ExpandNodes");
                        break;
                    }

                    if (wmiClassCollapse.Instances.Count != 1)
                    {
                        DsaUtility.Logging.TraceWarning(
                            $"Expected one instance of WMI Class {node.WmiClass} but found {wmiClassCollapse.Instances.Count}",
                            GetType(),
                            "",
                            "ExpandNodes");
                    }

                    // With several instances, the one used is whichever key comes first in the
                    // search result's Instances collection.
                    var wmiClassCollapseInstance = wmiClassCollapse.Instances[wmiClassCollapse.Instances.Keys.First()];
                    node.WmiInstance = wmiClassCollapseInstance.Name;
                    break;
                case SystemGatherNodeType.WmiClassInstances:
                    // Expands once per placeholder, and only when the parent is not itself a
                    // placeholder. A placeholder nested inside a placeholder template waits until
                    // the template is copied, because inside each copy its parent has Placeholder
                    // false and a bound WmiInstance.
                    if (node.Placeholder && !node.Expanded && !parentNode.Placeholder)
                    {
                        var wmiClassInstances = WmiSearch.SearchClass(
                            node.WmiNamespace,
                            node.WmiClass,
                            node.FilterProperty,
                            node.FilterValue,
                            node.FilterMatch);

                        if (wmiClassInstances?.Instances == null || wmiClassInstances.Instances?.Count < 1)
                        {
                            DsaUtility.Logging.TraceWarning("Failed to load WMI Class " + node.WmiClass, GetType(), "", "ExpandNodes");
                        }
                        else
                        {
                            foreach (var wmiClassInstanceKey in wmiClassInstances.Instances.Keys)
                            {
                                var includeInstance = true;

                                // With LogicalDisk filtering, the parent must be bound to a disk
                                // drive instance. A candidate is kept only if it is among the
                                // logical disks reached from that drive through its partitions, so
                                // each drive's copy lists just its own volumes.
                                if (node.WmiFilterType == SystemGatherNodeWmiFilterType.LogicalDisk)
                                {
                                    includeInstance = false;
                                    // If the parent's instance cannot be found, includeInstance
                                    // stays false and the candidate is dropped.
                                    var wmiInstanceDiskDrive = WmiSearch.SearchInstance(
                                        parentNode.WmiNamespace,
                                        parentNode.WmiClass,
                                        parentNode.WmiInstance);
                                    if (wmiInstanceDiskDrive != null)
                                    {
                                        // WQL ASSOCIATORS OF query: the drive instance's path goes
                                        // between the braces, and AssocClass limits the walk to
                                        // the drive-to-partition link.
                                        var diskDrivePartitionsQuery =
                                            "ASSOCIATORS OF {" + wmiInstanceDiskDrive.Name + "} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                                        var diskDrivePartitions = WmiSearch.ExecuteWmiQuery(
                                            node.WmiNamespace,
                                            diskDrivePartitionsQuery,
                                            null);
                                        if (diskDrivePartitions?.Count > 0)
                                        {
                                            foreach (var diskDrivePartition in diskDrivePartitions)
                                            {
                                                // Same pattern one step further, from each partition
                                                // to the logical disks placed on it.
                                                var logicalDisksQuery =
                                                    "ASSOCIATORS OF {" + diskDrivePartition.Name + "} WHERE AssocClass = Win32_LogicalDiskToPartition";
                                                var logicalDisks = WmiSearch.ExecuteWmiQuery(
                                                    node.WmiNamespace,
                                                    logicalDisksQuery,
                                                    null);
                                                if (logicalDisks?.Count > 0)
                                                {
                                                    foreach (var logicalDisk in logicalDisks)
                                                    {
                                                        // The logical disk's Name is compared by exact
                                                        // string equality with the candidate instance key.
                                                        if (logicalDisk.Name == wmiClassInstanceKey)
                                                        {
                                                            includeInstance = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (includeInstance)
                                {
                                    var newNode = node.DeepCopy();
                                    // Setting Type to Default and Placeholder to false keeps the
                                    // copy from being expanded again when it is visited.
                                    newNode.Type = SystemGatherNodeType.Default;
                                    newNode.WmiInstance = wmiClassInstanceKey;
                                    newNode.Placeholder = false;
                                    // Copies are appended under the parent, next to the
                                    // placeholder, in the order of the search result's keys.
                                    parentNode.Children.Add(newNode);
                                    // The copy is expanded here because it is not in the snapshot
                                    // of children that the parent's own walk took earlier.
                                    ExpandNodes(parentNode, newNode);
                                }
                            }
                        }

                        // Set even when the search failed, so each placeholder is searched at most
                        // once.
                        node.Expanded = true;
                    }

                    break;
            }

            // The children are copied first because expanding a child placeholder appends to
            // node.Children, which would break a foreach over that same list.
            var childNodes = new List<SystemGatherNode>();
            foreach (var childNode in node.Children)
            {
                childNodes.Add(childNode);
            }

            foreach (var childNode in childNodes)
            {
                ExpandNodes(node, childNode);
            }
        }

        /// <summary>
        /// Copies category and WMI location from each node to children that lack them, then
        /// recurses, so a value set high in the tree reaches every lower level that leaves it
        /// blank. Category Unknown and blank strings count as missing. Existing values are never
        /// overwritten, so expanded copies keep the WmiInstance set for them.
        /// </summary>
        private void PropagateNodeProperties(SystemGatherNode node)
        {
            foreach (var childNode in node.Children)
            {
                if (childNode.Category == SystemReportCategory.Unknown)
                {
                    childNode.Category = node.Category;
                }

                if (!string.IsNullOrWhiteSpace(node.WmiNamespace) && string.IsNullOrWhiteSpace(childNode.WmiNamespace))
                {
                    childNode.WmiNamespace = node.WmiNamespace;
                }

                if (!string.IsNullOrWhiteSpace(node.WmiClass) && string.IsNullOrWhiteSpace(childNode.WmiClass))
                {
                    childNode.WmiClass = node.WmiClass;
                }

                if (!string.IsNullOrWhiteSpace(node.WmiInstance) && string.IsNullOrWhiteSpace(childNode.WmiInstance))
                {
                    childNode.WmiInstance = node.WmiInstance;
                }

                PropagateNodeProperties(childNode);
            }
        }

        /// <summary>
        /// Returns the text for the key in the current UI culture and appends the en-US text in
        /// parentheses when they differ, so a localized "X" whose English is "On" gives "X (On)".
        /// If the first lookup throws, the key itself is returned. A key with no resource gives
        /// null from both lookups and so returns null.
        /// </summary>
        private string ExecuteResourcesQuery(string resourceKey)
        {
            TraceMethodStart("resourceKey: " + resourceKey, "ExecuteResourcesQuery");
            var cultureInfo = new CultureInfo(@"en-US");
            var s = resourceKey;
            try
            {
                s = SystemReport.ResourceManager.GetString(resourceKey);
                var englishString = SystemReport.ResourceManager.GetString(resourceKey, cultureInfo);
                if (s != englishString)
                {
                    s = s + " (" + englishString + ")";
                }
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "ExecuteResourcesQuery");
            }

            TraceMethodEnd(s ?? "", "ExecuteResourcesQuery");
            return s;
        }

        /// <summary>
        /// Returns the property value as text, or null when the property or its value is missing or
        /// the lookup throws; errors are logged with the full WMI path.
        /// </summary>
        private string ExecuteWmiPropertyQuery(
            string wmiNamespace,
            string wmiClass,
            string wmiInstance,
            string wmiProperty)
        {
            TraceMethodStart(
                "wmiNamespace: " + wmiNamespace +
                ", wmiClass: " + wmiClass +
                ", wmiInstance: " + wmiInstance +
                ", wmiProperty: " + wmiProperty,
                "ExecuteWmiPropertyQuery");
            string s = null;
            try
            {
                s = WmiSearch.SearchProperty(
                    wmiNamespace,
                    wmiClass,
                    wmiInstance,
                    wmiProperty)?.Value?.ToString();
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(
                    "Error finding WMI property at " + wmiNamespace + "\\" + wmiClass + "\\" + wmiInstance + "\\" + wmiProperty,
                    exception,
                    GetType(),
                    "",
                    "ExecuteWmiPropertyQuery");
            }

            TraceMethodEnd(s ?? "", "ExecuteWmiPropertyQuery");
            return s;
        }

        public string FormatWmiDatePropertyValue(string stringValue)
        {
            TraceMethodStart("stringValue: " + stringValue, "FormatWmiDatePropertyValue");
            // Fixed width date YYYYMMDD
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                // Shorter input is returned unchanged. Longer input uses only its first eight
                // characters, and a non-numeric or out-of-range part is swallowed, which leaves
                // the input as it was.
                if (stringValue.Length >= 8)
                {
                    try
                    {
                        var dateTime = new DateTime(
                            int.Parse(stringValue.Substring(0, 4)),
                            int.Parse(stringValue.Substring(4, 2)),
                            int.Parse(stringValue.Substring(6, 2)));
                        // ToShortDateString follows the current culture.
                        stringValue = dateTime.ToShortDateString();
                    }
                    catch
                    {
                        // ignored
                    }
                }

                TraceMethodEnd(stringValue ?? "", "FormatWmiDatePropertyValue");
                return stringValue;
            }

            TraceMethodEnd(stringValue ?? "", "FormatWmiDatePropertyValue");
            return stringValue;
        }

        /// <summary>
        /// Maps the listed availability codes to their own resources and every other non-blank
        /// code, known or not, to DeviceAvailabilityOffline; blank input is returned unchanged.
        /// </summary>
        public string FormatWmiDeviceAvailabilityPropertyValue(string stringValue)
        {
            TraceMethodStart("stringValue: " + stringValue, "FormatWmiDeviceAvailabilityPropertyValue");
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                switch (stringValue)
                {
                    case "3":
                    case "4":
                    case "5":
                    case "10":
                    case "13":
                    case "14":
                    case "15":
                    case "17":
                        stringValue = ExecuteResourcesQuery("DeviceAvailability" + stringValue);
                        break;
                    default:
                        stringValue = ExecuteResourcesQuery("DeviceAvailabilityOffline");
                        break;
                }
            }

            TraceMethodEnd(stringValue ?? "", "FormatWmiDeviceAvailabilityPropertyValue");
            return stringValue;
        }

        /// <summary>
        /// Culture ID hex value to its DisplayName 409 -> en-US.
        /// </summary>
        /// <param name="value">Hex value from Culture WMI property</param>
        /// <returns>Culture ID display name, or null if not available</returns>
        private string FormatWmiPropertyValueAsCulture(string value)
        {
            TraceMethodStart("value: " + value, "FormatWmiPropertyValueAsCulture");
            string cultureDisplayName = null;
            try
            {
                // Convert.ToInt32 with base 16 reads the text as hexadecimal, e.g. "1F" gives 31;
                // a parse failure or unknown culture id is logged and yields null.
                var culture = new CultureInfo(Convert.ToInt32(value, 16));

                cultureDisplayName = culture.DisplayName;
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "FormatWmiPropertyValueAsCulture");
            }

            TraceMethodEnd(value ?? "", "FormatWmiPropertyValueAsCulture");
            return cultureDisplayName;
        }

        /// <summary>
        /// Convert based on 1,073,741,824 bytes = 1 Giga bytes.
        /// </summary>
        /// <param name="value">String</param>
        /// <returns>Double</returns>
        private double FormatWmiPropertyValueAsGigabytesFromBytes(string value, bool round = true)
        {
            TraceMethodStart($"value: {value}, round: {round}", "FormatWmiPropertyValueAsGigabytesFromBytes");
            double gigafBytes = 0;

            try
            {
                // Divides by 1024^3 and rounds to whole gigabytes when rounding, e.g. 8589934592
                // bytes gives 8. Unparsable input is logged and gives 0.
                gigafBytes = long.Parse(value) / Math.Pow(1024, 3);
                // Math.Round rounds halves to even by default, so 2.5 GB gives 2. Without
                // rounding, 1610612736 bytes gives 1.5.
                gigafBytes = round ? Math.Round(gigafBytes) : gigafBytes;
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "FormatWmiPropertyValueAsGigabytesFromBytes");
            }

            TraceMethodEnd($"{gigafBytes}", "FormatWmiPropertyValueAsGigabytesFromBytes");
            return gigafBytes;
        }

        /// <summary>
        /// Convert based on 1,048,576 kilobytes = 1 Giga bytes.
        /// </summary>
        /// <param name="value">String to be converted</param>
        /// <returns>Double</returns>
        private double FormatWmiPropertyValueAsGigabytesFromKilobytes(string value, bool round = true)
        {
            TraceMethodStart($"value: {value}, round: {round}", "FormatWmiPropertyValueAsGigabytesFromKilobytes");
            double gigafBytes = 0;

            try
            {
                // Divides by 1024^2 and rounds to tenths when rounding, e.g. 8388608 KB gives 8.0.
                // Unparsable input is logged and gives 0.
                gigafBytes = long.Parse(value) / Math.Pow(1024, 2);
                // Without rounding, 1572864 KB gives 1.5; with rounding the figure keeps one
                // decimal.
                gigafBytes = round ? Math.Round(gigafBytes, 1) : gigafBytes;
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "FormatWmiPropertyValueAsGigabytesFromKilobytes");
            }

            TraceMethodEnd($"{gigafBytes}", "FormatWmiPropertyValueAsGigabytesFromKilobytes");
            return gigafBytes;
        }

        /// <summary>
        /// Convert based on 1024 megabytes = 1 GB
        /// </summary>
        /// <param name="value">Megabyte string</param>
        /// <returns>Double</returns>
        private double FormatWmiPropertyValueAsGigabytesFromMegabytes(string value)
        {
            TraceMethodStart("value: " + value, "FormatWmiPropertyValueAsGigabytesFromMegabytes");
            double gigafBytes = 0;

            try
            {
                // No rounding is applied, so 1536 MB gives 1.5; unparsable input is logged and
                // gives 0.
                gigafBytes = (long.Parse(value) / Math.Pow(1024, 1));
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "FormatWmiPropertyValueAsGigabytesFromMegabytes");
            }

            TraceMethodEnd($"{gigafBytes}", "FormatWmiPropertyValueAsGigabytesFromMegabytes");
            return gigafBytes;
        }

        /// <summary>
        /// Reads a value from HKEY_LOCAL_MACHINE and returns it as text.
        /// </summary>
        private string ExecuteRegistryValueQuery(string registryKey, string registryValue)
        {
            TraceMethodStart(
                "registryKey: " + registryKey + ", registryValue: " + registryValue,
                "ExecuteRegistryValueQuery");
            string stringValue = null;
            try
            {
                using (var rk = RegistryController.GetInstance().GetRegistryKey(RegistryHive.LocalMachine, registryKey))
                {
                    // A value missing from the key makes GetValue return null and ToString throw,
                    // which is logged and gives a null result; a failure opening the key ends the
                    // same way.
                    stringValue = rk.GetValue(registryValue).ToString();
                }
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "ExecuteRegistryValueQuery");
            }

            TraceMethodEnd(stringValue ?? "", "ExecuteRegistryValueQuery");
            return stringValue;
        }

        // .net framework versions installed
        private string GetRegistryDotNetFrameworkVersions()
        {
            // Collects installed .NET Framework version strings from the NDP registry key and
            // returns them sorted and comma-separated.
            TraceMethodStart("", "GetRegistryDotNetFrameworkVersions");
            var versions = new List<string>();
            try
            {
                using (var key = RegistryController.GetInstance().GetRegistryKeyNo32BitOn64Bit(
                    RegistryHive.LocalMachine,
                    @"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
                {
                    var subKeyNames = key?.GetSubKeyNames();
                    if (subKeyNames != null)
                    {
                        foreach (var subKeyName in subKeyNames)
                        {
                            // Only subkeys whose names start with "v" are read. Each contributes
                            // its own Version value and those of its direct subkeys, and a version
                            // found in several places is listed once.
                            if (subKeyName.StartsWith("v"))
                            {
                                var subKey = key.OpenSubKey(subKeyName);
                                if (subKey != null)
                                {
                                    var version = ((string)subKey.GetValue("Version", ""))?.Trim();
                                    if (!string.IsNullOrWhiteSpace(version) && !versions.Contains(version))
                                    {
                                        versions.Add(version);
                                    }

                                    var subKeySubKeyNames = subKey.GetSubKeyNames();
                                    foreach (var subKeySubKeyName in subKeySubKeyNames)
                                    {
                                        version = ((string)subKey.OpenSubKey(subKeySubKeyName)?.GetValue("Version", ""))?.Trim();
                                        if (!string.IsNullOrWhiteSpace(version) && !versions.Contains(version))
                                        {
                                            versions.Add(version);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "GetRegistryDotNetFrameworkVersions");
            }

            // Sorted as strings with the default comparer and joined with ", ", e.g. "3.5.1,
            // 4.0.0". An empty list, or a failure before any version is found, gives an empty
            // string.
            versions.Sort();
            var result = string.Join(", ", versions.ToArray());
            TraceMethodEnd(result ?? "", "GetRegistryDotNetFrameworkVersions");
            return result;
        }

        // Default and installed web browsers
        private string GetRegistryDefaultInternetBrowser()
        {
            // Returns the display name stored for the subkey that the StartMenuInternet default
            // value names. The result is null when that subkey is not among the collected browsers
            // or the lookup throws. A missing default value leaves the key null, and ContainsKey
            // then throws, which is logged.
            try
            {
                var installedInternetBrowsers = GetRegistryInstalledInternetBrowsersAsDictionary(out var defaultBrowserKey);
                if (installedInternetBrowsers?.ContainsKey(defaultBrowserKey) == true)
                {
                    return installedInternetBrowsers[defaultBrowserKey];
                }
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "GetRegistryDefaultInternetBrowser");
            }

            return null;
        }

        private string GetRegistryInstalledInternetBrowsers()
        {
            // Joins the display names with ", " in the dictionary's enumeration order.
            var installedInternetBrowsers = GetRegistryInstalledInternetBrowsersAsDictionary(out _);
            var installedInternetBrowsersArray = installedInternetBrowsers?.Values.ToArray();
            return string.Join(", ", installedInternetBrowsersArray);
        }

        /// <summary>
        /// Maps each StartMenuInternet subkey name to that subkey's trimmed default value, skipping
        /// blank ones, and reports the parent key's default value through defaultBrowserKey. If an
        /// exception occurs, the entries collected so far are returned.
        /// </summary>
        private Dictionary<string, string> GetRegistryInstalledInternetBrowsersAsDictionary(
            out string defaultBrowserKey)
        {
            TraceMethodStart("", "GetRegistryInstalledInternetBrowsersAsDictionary");
            var installedInternetBrowsers = new Dictionary<string, string>();
            defaultBrowserKey = null;
            try
            {
                using (var key = RegistryController.GetInstance().GetRegistryKeyNo32BitOn64Bit(
                    RegistryHive.LocalMachine,
                    @"SOFTWARE\Clients\StartMenuInternet\"))
                {
                    defaultBrowserKey = (string)key?.GetValue("");
                    var subKeyNames = key?.GetSubKeyNames();
                    if (subKeyNames != null)
                    {
                        foreach (var subKeyName in subKeyNames)
                        {
                            var displayName = ((string)key.OpenSubKey(subKeyName)?.GetValue(""))?.Trim();
                            if (!string.IsNullOrWhiteSpace(displayName))
                            {
                                // Only the exact display name "Internet Explorer" is extended,
                                // with a space and the text from
                                // GetRegistryInternetExplorerVersion.
                                if (displayName == "Internet Explorer")
                                {
                                    displayName = displayName + " " + GetRegistryInternetExplorerVersion();
                                }

                                if (!installedInternetBrowsers.ContainsKey(displayName))
                                {
                                    installedInternetBrowsers.Add(subKeyName, displayName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "GetRegistryInstalledInternetBrowsersAsDictionary");
            }

            TraceMethodEnd($"{installedInternetBrowsers}", "GetRegistryInstalledInternetBrowsersAsDictionary");
            return installedInternetBrowsers;
        }

        /// <summary>
        /// Prefers svcVersion and falls back to Version when that is blank. The result is null when
        /// neither exists or the key is missing, and stays an empty string if opening the key
        /// throws before any read.
        /// </summary>
        private string GetRegistryInternetExplorerVersion()
        {
            TraceMethodStart("", "GetRegistryInternetExplorerVersion");
            var version = string.Empty;
            try
            {
                using (var key = RegistryController.GetInstance().GetRegistryKeyNo32BitOn64Bit(
                    RegistryHive.LocalMachine,
                    @"SOFTWARE\Microsoft\Internet Explorer"))
                {
                    version = (string)key?.GetValue("svcVersion");
                    if (string.IsNullOrWhiteSpace(version))
                    {
                        version = (string)key?.GetValue("Version");
                    }
                }
            }
            catch (Exception exception)
            {
                DsaUtility.Logging.TraceError(exception, GetType(), "", "GetRegistryInternetExplorerVersion");
            }

            TraceMethodEnd(version ?? "", "GetRegistryInternetExplorerVersion");
            return version;
        }

        #endregion
    }
}
