/*
 * Builds a tree of report nodes from an XML description, expands it against live WMI data, and
 * turns each node's queries into display strings. LoadFromXmlFile creates a fresh SystemGather.
 * ParseXmlDocument and ParseNodeXml then fill its node tree from "Node" elements, and Normalize
 * expands WMI class nodes into per-instance nodes and pushes category and WMI location down to
 * descendants. ExecuteQuery is called afterwards for a node and one of its queries. It fetches a
 * raw value from resources, the registry or WMI, applies the query's conversion or format, falls
 * back to a default resource key when the result is blank, and passes it through
 * Common.FixSymbols.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using DSACore.Models;
using DSACore.Refactor.Controllers.Computer;
using DSACore.Resources;
using DSAUtility;
using Microsoft.Win32;

namespace DSACore
{
    /// <summary>
    /// A controller for obtaining a SystemGather report populated from an xml SystemGather file.
    /// </summary>
    public class SystemGatherController : LoggingBaseClass
    {
        /// <summary>
        /// Replaced by a new, empty report at the start of every LoadFromXmlFile call, before the
        /// file is read. After a failed load it holds whatever was parsed up to the failure, not
        /// the previous report.
        /// </summary>
        public SystemGather SystemGather { get; private set; }
        /// <summary>
        /// Used by the parsers to read typed attributes; its ReadStringAttribute and
        /// ReadBoolAttribute calls write straight into node and query fields through out
        /// parameters.
        /// </summary>
        private DSADownloadCenter.XmlController XmlController { get; }

        #region initialization

        public SystemGatherController()
        {
            XmlController = new DSADownloadCenter.XmlController();
        }

        /// <summary>
        /// Loads the SystemGather report from the SystemGather xml file into this instance.
        /// Any error will return false and the report will not be usable.
        /// </summary>
        public bool LoadFromXmlFile()
        {
            // The file name comes from application settings. The overload below combines it with
            // the base directory again; Path.Combine returns its second argument unchanged when
            // that argument is rooted, so the already absolute path passes through.
            return LoadFromXmlFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                DsaApp.Settings.SystemGatherFileName));
        }

        /// <summary>
        /// Loads the SystemGather report from the specified SystemGather xml file into this instance.
        /// Any error will return false and the report will not be usable.
        /// </summary>
        public bool LoadFromXmlFile(string fileName)
        {
            TraceMethodStart($"fileName: {fileName}", nameof(LoadFromXmlFile));
            var result = false;
            // Resetting the report first means parsing always starts from an empty root node, and
            // nodes from an earlier load are not mixed in.
            SystemGather = new SystemGather();

            var systemGatherDocument = new XmlDocument();
            // A relative name is resolved against the application base directory, not the current
            // working directory; an absolute name passes through unchanged.
            var systemGatherPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);

            try
            {
                // XmlDocument.Load throws on a missing file or malformed XML; the catch below logs
                // the exception and the method returns false.
                systemGatherDocument.Load(systemGatherPath);
                // Normalize runs only when at least one top-level node parsed without error;
                // otherwise the tree is left as parsed and false is returned.
                if (ParseXmlDocument(systemGatherDocument))
                {
                    Normalize();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(LoadFromXmlFile));
                result = false;
            }

            TraceMethodEnd($"{result}", nameof(LoadFromXmlFile));
            return result;
        }

        #endregion

        #region query

        /// <summary>
        /// Queries the value of the SystemGather query by using the specifications defined in the query object.
        /// For example, a query of Type=WmiProperty obtains the value of the WMI property specified by the query.
        /// Some queries require the context of their parent SystemGather node, for example a WMI property query.
        /// </summary>
        public string ExecuteQuery(SystemGatherNode node, SystemGatherQuery query)
        {
            // Only the cases that break out of this switch reach the conversion step. The
            // Resources case and the three registry browser and framework cases return at once,
            // skipping conversion, the default resource key and FixSymbols.
            string value = null;

            // A query type with no case here leaves value null, so only the query's default
            // resource key can supply a result.
            switch (query.Type)
            {
                case SystemReportTypes.SystemGatherQueryType.Resources:
                    return ExecuteResourcesQuery(query.ResourceKey);

                case SystemReportTypes.SystemGatherQueryType.RegistryDotNetFrameworkVersions:
                    return GetRegistryDotNetFrameworkVersions();

                case SystemReportTypes.SystemGatherQueryType.RegistryDefaultInternetBrowser:
                    return GetRegistryDefaultInternetBrowser();

                case SystemReportTypes.SystemGatherQueryType.RegistryInstalledInternetBrowsers:
                    return GetRegistryInstalledInternetBrowsers();

                case SystemReportTypes.SystemGatherQueryType.WmiProperty:
                    // The WMI location comes from the node, not the query. After Normalize the
                    // node has a namespace, class and instance, either set directly, filled in by
                    // expansion, or inherited from an ancestor.
                    value = ExecuteWmiPropertyQuery(node.WmiNamespace, node.WmiClass, node.WmiInstance,
                        query.WmiProperty);
                    break;

                case SystemReportTypes.SystemGatherQueryType.WmiDriverProperty:
                    // The WMI property is read first, and its value is then handed to
                    // DsaApp.WmiSearch.GetDriverProperty together with the query's
                    // WmiDriverProperty selector, which decides what is returned.
                    var driverVersion = ExecuteWmiPropertyQuery(node.WmiNamespace, node.WmiClass, node.WmiInstance,
                        query.WmiProperty);
                    value =
                        DsaApp.WmiSearch.GetDriverProperty(driverVersion, query.WmiDriverProperty);
                    break;

                case SystemReportTypes.SystemGatherQueryType.WmiProperties:
                    // A blank property list leaves value null, so the default resource key can
                    // apply.
                    if (!string.IsNullOrWhiteSpace(query.WmiProperties))
                    {
                        var wmiProperties = query.WmiProperties.Split(',');
                        // Each property fills the matching positional placeholder in query.Format;
                        // for example WmiProperties "Manufacturer,Model" with Format "{0} {1}"
                        // puts the first result at {0} and the second at {1}.
                        var formatArguments = new object[wmiProperties.Length];

                        var emptyArgument = false;
                        for (var ndx = 0; ndx < wmiProperties.Length; ++ndx)
                        {
                            formatArguments[ndx] = ExecuteWmiPropertyQuery(node.WmiNamespace, node.WmiClass,
                                node.WmiInstance, wmiProperties[ndx]);
                            // Once any property comes back blank, the flag stays set. The combined
                            // value then becomes null rather than a partly filled string, which
                            // lets the default resource key take over.
                            emptyArgument = emptyArgument || string.IsNullOrWhiteSpace((string) formatArguments[ndx]);
                        }

                        value = emptyArgument ? null : string.Format(query.Format, formatArguments);
                    }

                    break;

                case SystemReportTypes.SystemGatherQueryType.WmiComputerSystem:
                    // This case ignores the node's WMI location and always reads root\CIMV2, using
                    // the first instance of Win32_ComputerSystem and of Win32_BaseBoard.
                    var cimv2Namespace = new WmiSearchController.WmiNamespace("root\\CIMV2");

                    var wmiComputerSystemClass = new WmiSearchController.WmiClass(cimv2Namespace, "Win32_ComputerSystem");
                    // First() throws when the class has no instances; nothing in this method
                    // catches that, so the exception reaches the caller of ExecuteQuery.
                    var wmiComputerSystemKey = wmiComputerSystemClass.Instances.First().Key;
                    var wmiComputerSystemManufacturer = ExecuteWmiPropertyQuery(cimv2Namespace.Name,
                        wmiComputerSystemClass.Name, wmiComputerSystemKey, "Manufacturer");
                    var wmiComputerSystemModel = ExecuteWmiPropertyQuery(cimv2Namespace.Name,
                        wmiComputerSystemClass.Name, wmiComputerSystemKey, "Model");

                    var wmiBaseBoardClass = new WmiSearchController.WmiClass(cimv2Namespace, "Win32_BaseBoard");
                    var wmiBaseBoardKey = wmiBaseBoardClass.Instances.First().Key;
                    var wmiBaseBoardManufacturer = ExecuteWmiPropertyQuery(cimv2Namespace.Name, wmiBaseBoardClass.Name,
                        wmiBaseBoardKey, "Manufacturer");
                    var wmiBaseBoardProduct = ExecuteWmiPropertyQuery(cimv2Namespace.Name, wmiBaseBoardClass.Name,
                        wmiBaseBoardKey, "Product");

                    // Every value goes through FixComputerSystemValue before the blank checks, so
                    // a value that helper returns blank is replaced by the base board value below.
                    wmiComputerSystemManufacturer = DsaApp.WmiSearch.FixComputerSystemValue(wmiComputerSystemManufacturer);
                    wmiComputerSystemModel = DsaApp.WmiSearch.FixComputerSystemValue(wmiComputerSystemModel);
                    wmiBaseBoardManufacturer = DsaApp.WmiSearch.FixComputerSystemValue(wmiBaseBoardManufacturer);
                    wmiBaseBoardProduct = DsaApp.WmiSearch.FixComputerSystemValue(wmiBaseBoardProduct);

                    // Base board manufacturer and product stand in for blank computer system
                    // values.
                    if (string.IsNullOrWhiteSpace(wmiComputerSystemManufacturer))
                    {
                        wmiComputerSystemManufacturer = wmiBaseBoardManufacturer;
                    }

                    if (string.IsNullOrWhiteSpace(wmiComputerSystemModel))
                    {
                        wmiComputerSystemModel = wmiBaseBoardProduct;
                    }

                    // Drops the manufacturer when the model already contains it. For example,
                    // manufacturer "ABC" and model "ABC X1" give "ABC X1" rather than "ABC ABC
                    // X1". An empty manufacturer always counts as contained.
                    if (wmiComputerSystemModel.Contains(wmiComputerSystemManufacturer))
                    {
                        wmiComputerSystemManufacturer = string.Empty;
                    }

                    // Trim removes the leading space left when the manufacturer was cleared.
                    value = $"{wmiComputerSystemManufacturer} {wmiComputerSystemModel}".Trim();
                    break;

                case SystemReportTypes.SystemGatherQueryType.RegistryValue:
                    value = ExecuteRegistryValueQuery(query.RegistryKey, query.RegistryValue);
                    break;
            }

            // convert the value to the specified format
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Conversion runs only for a non-blank value, so a null or whitespace raw value
                // goes straight to the default resource check.
                switch (query.Conversion)
                {
                    case SystemReportTypes.SystemGatherQueryValueConversionType.Culture:
                        // The value is read as a hexadecimal culture identifier; on failure it
                        // becomes null and the default resource key can apply.
                        value = FormatWmiPropertyValueAsCulture(value);
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.BytesToGbs:
                        // The size conversions pass query.Format straight to string.Format, so
                        // those queries need a Format. This one keeps the fraction, leaving any
                        // rounding to the format string.
                        value = string.Format(query.Format, FormatWmiPropertyValueAsGigabytesFromBytes(value, false));
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.BytesToGbsRound:
                        // Rounded to whole gigabytes before formatting.
                        value = string.Format(query.Format, FormatWmiPropertyValueAsGigabytesFromBytes(value));
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.KbsToGbs:
                        // Rounded to one decimal place before formatting.
                        value = string.Format(query.Format, FormatWmiPropertyValueAsGigabytesFromKilobytes(value));
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.MbsToGbs:
                        // Divided by 1024 with no rounding before formatting.
                        value = string.Format(query.Format, FormatWmiPropertyValueAsGigabytesFromMegabytes(value));
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.FixedWidthDate:
                        value = FormatWmiDatePropertyValue(value);
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.OnOff:
                        // Only exactly "0" and "1" are mapped to resource text; any other value is
                        // kept as it came from the source.
                        if (value == "0")
                        {
                            value = ExecuteResourcesQuery("Off");
                        }
                        else if (value == "1")
                        {
                            value = ExecuteResourcesQuery("On");
                        }

                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.DeviceAvailability:
                        value = FormatWmiDeviceAvailabilityPropertyValue(value);
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.ConfigManagerErrorCode:
                        // Each code from 0 through 31 has its own key; for example "22" looks up
                        // "ConfigManagerErrorCode22". Anything else, including non-numeric text,
                        // maps to the Unknown key.
                        switch (value)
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
                                value = ExecuteResourcesQuery("ConfigManagerErrorCode" + value);
                                break;

                            default:
                                value = ExecuteResourcesQuery("ConfigManagerErrorCodeUnknown");
                                break;
                        }

                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.ProcessorArchitecture:
                        // Only these six values have their own key, built as
                        // "ProcesorArchitecture" plus the value; every other value maps to the
                        // Unknown key.
                        switch (value)
                        {
                            case "0":
                            case "1":
                            case "2":
                            case "3":
                            case "6":
                            case "9":
                                value = ExecuteResourcesQuery("ProcesorArchitecture" + value);
                                break;

                            default:
                                value = ExecuteResourcesQuery("ProcesorArchitectureUnknown");
                                break;
                        }

                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.ProcessorVoltage:
                        // Text that is not a non-negative integer leaves the value unchanged.
                        if (!ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture,
                            out var voltageValue))
                        {
                            break;
                        }

                        var voltageBytes = BitConverter.GetBytes(voltageValue);
                        if (voltageBytes.Length != 8)
                        {
                            break;
                        }

                        // WMI CurrentVoltage-style value: only the low byte is used, and its
                        // decimal digits get a point after the first. Example: "33" parses to
                        // 33, giving "3.3"; a low byte of 12 gives "1.2". A single-digit low byte
                        // such as 5 has no second digit, so Insert(1, ".") yields "5.".
                        value = voltageBytes[0].ToString().Insert(1, ".");
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.ProcessorId:
                        // Values that are not exactly 16 characters long are kept as they are.
                        if (value.Length != 16)
                        {
                            break;
                        }

                        // Keeps the characters from index 11 onward, which are the last five of
                        // the sixteen, prefixed with "0x"; for example "ABCDEF0123456789" becomes
                        // "0x56789".
                        value = "0x" + value.Substring(11);
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.SystemType:
                        // Values 1 through 8 each have their own key; any other value, including
                        // "0", maps to the Unspecified key.
                        switch (value)
                        {
                            case "1":
                            case "2":
                            case "3":
                            case "4":
                            case "5":
                            case "6":
                            case "7":
                            case "8":
                                value = ExecuteResourcesQuery("SystemType" + value);
                                break;

                            default:
                                value = ExecuteResourcesQuery("SystemTypeUnspecified");
                                break;
                        }

                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.ChipsetName:
                        // The search ignores case. A value without "SMBus", or one that starts
                        // with it (index 0), is left unchanged.
                        var index = value.IndexOf("SMBus", StringComparison.OrdinalIgnoreCase);
                        if (index <= 0)
                        {
                            break;
                        }

                        // Substring(0, index - 1) also drops the character just before "SMBus",
                        // normally the separating space. For example, "Chipset X SMBus Controller"
                        // finds index 10 and keeps the first 9 characters, "Chipset X".
                        value = value.Substring(0, index - 1).Trim();
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.NucFix:
                        // The "NUC" prefix check is case-sensitive. A matching value becomes
                        // empty, so the default resource key below applies when one is set.
                        if (!value.StartsWith("NUC", false, CultureInfo.InvariantCulture))
                        {
                            break;
                        }

                        value = string.Empty;
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.IntelBios:
                        // The raw WMI value is replaced only when the BIOS controller reports an
                        // Intel version; an empty version or "UNKNOWN" keeps the raw value.
                        var biosController = new BiosController();
                        Bios bios = biosController.GetBios();
                        if (String.IsNullOrEmpty(bios.IntelVersion) || bios.IntelVersion == "UNKNOWN")
                        {
                            break;
                        }

                        value = bios.IntelVersion;
                        break;

                    case SystemReportTypes.SystemGatherQueryValueConversionType.Revision:
                        // Takes the text between "REV_" and the next backslash, or to the end if
                        // there is none. For example, "A\B&REV_07\C" gives "07". The marker must
                        // appear after index 0.
                        var idx1 = value.IndexOf("REV_", StringComparison.OrdinalIgnoreCase);
                        var idx2 = idx1 > 0 ? value.IndexOf("\\", idx1, StringComparison.Ordinal) : -1;
                        if (idx1 > 0)
                        {
                            if (idx2 > 0)
                            {
                                value = value.Substring(idx1 + "REV_".Length, idx2 - idx1 - "REV_".Length).Trim();
                            }
                            else
                            {
                                value = value.Substring(idx1 + "REV_".Length).Trim();
                            }
                        }
                        else
                        {
                            // No usable "REV_" marker yields null, which lets the default resource
                            // key apply.
                            value = null;
                        }

                        break;

                    default:
                        // The plain Format applies only to queries with no special conversion.
                        // WmiProperties values were already formatted above, so they are skipped
                        // to avoid formatting twice.
                        if (!string.IsNullOrWhiteSpace(query.Format) &&
                            query.Type != SystemReportTypes.SystemGatherQueryType.WmiProperties)
                        {
                            value = string.Format(query.Format, value);
                        }

                        break;
                }
            }

            // This also catches values that a conversion turned blank, such as NucFix, Revision
            // without a marker, or a failed culture lookup.
            if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(query.DefaultResourceKey))
            {
                value = ExecuteResourcesQuery(query.DefaultResourceKey);
            }

            // Every path that reaches here, including a null value, goes through FixSymbols before
            // returning.
            value = Common.FixSymbols(value);

            return value;
        }

        #endregion

        #region parsing

        /// <summary>
        /// Reads nodes from the children of the document element's first child, for example
        /// &lt;Root&gt;&lt;Nodes&gt;&lt;Node/&gt;...&lt;/Nodes&gt;&lt;/Root&gt;, and skips any
        /// child not named "Node". Returns true when at least one top-level node parsed without
        /// error; the failure of other nodes does not fail the load.
        /// </summary>
        private bool ParseXmlDocument(XmlDocument xmlDocument)
        {
            var result = false;
            // Null when there is no document element or it has no children; the method then
            // returns false and the load fails.
            var items = xmlDocument.DocumentElement?.FirstChild?.ChildNodes;
            if (items == null)
            {
                return false;
            }

            foreach (XmlNode xmlNode in items)
            {
                if (xmlNode.Name != "Node")
                {
                    continue;
                }

                if (ParseNodeXml(xmlNode, SystemGather.RootNode))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds one child under the given parent for a "Node" element, then recurses into its
        /// Children element. A null or non-"Node" input returns true, so text and comment nodes
        /// never count as failures. The child is attached before its attributes are read, so a node
        /// whose parsing throws stays in the tree partly filled.
        /// </summary>
        private bool ParseNodeXml(XmlNode xmlNode, SystemGatherNode parentSystemGatherNode)
        {
            var result = true;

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
                // The node is attached first so that its nested Children can be parsed with it as
                // their parent.
                var systemGatherNode = parentSystemGatherNode.AddNewChildNode();
                systemGatherNode.Category =
                    SystemReportTypes.CategoryFromString(xmlNode.Attributes?["Category"]?.Value);
                systemGatherNode.Type =
                    SystemReportTypes.SystemGatherNodeTypeFromString(xmlNode.Attributes?["Type"]?.Value);
                // Passes "root\CIMV2" as the fallback namespace for a node without a WmiNamespace
                // attribute.
                XmlController.ReadStringAttribute(xmlNode, "WmiNamespace", out systemGatherNode.WmiNamespace,
                    "root\\CIMV2");
                XmlController.ReadStringAttribute(xmlNode, "WmiClass", out systemGatherNode.WmiClass, null);
                XmlController.ReadBoolAttribute(xmlNode, "Virtual", out systemGatherNode.Virtual);
                XmlController.ReadBoolAttribute(xmlNode, "Placeholder", out systemGatherNode.Placeholder);
                XmlController.ReadBoolAttribute(xmlNode, "NameOnly", out systemGatherNode.NameOnly);
                systemGatherNode.WmiFilterType =
                    SystemReportTypes.SystemGatherNodeWmiFilterTypeFromString(
                        xmlNode.Attributes?["WmiFilterType"]?.Value);
                XmlController.ReadStringAttribute(xmlNode, "FilterProperty", out systemGatherNode.FilterProperty);
                XmlController.ReadStringAttribute(xmlNode, "FilterValue", out systemGatherNode.FilterValue);
                systemGatherNode.FilterMatch =
                    SystemReportTypes.SystemGatherNodeFilterMatchFromString(xmlNode.Attributes?["FilterMatch"]?.Value);
                XmlController.ReadBoolAttribute(xmlNode, "VariableValue", out systemGatherNode.VariableValue);

                // Only NameQuery, ValueQuery and Children elements are used; anything else is
                // ignored. A failing nested node marks this node as failed, but its siblings keep
                // parsing.
                foreach (XmlNode childXmlNode in xmlNode.ChildNodes)
                {
                    switch (childXmlNode.Name)
                    {
                        case "NameQuery":
                            if (!ParseQueryXml(childXmlNode, systemGatherNode.NameQuery))
                            {
                                result = false;
                            }

                            break;

                        case "ValueQuery":
                            if (!ParseQueryXml(childXmlNode, systemGatherNode.ValueQuery))
                            {
                                result = false;
                            }

                            break;

                        case "Children":
                            foreach (XmlNode childChildXmlNode in childXmlNode.ChildNodes)
                            {
                                if (!ParseNodeXml(childChildXmlNode, systemGatherNode))
                                {
                                    result = false;
                                }
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(ParseNodeXml));
                result = false;
            }

            return result;
        }

        /// <summary>
        /// A null element or target query returns true. Any exception while reading attributes is
        /// logged, and the method still returns true, so a query never makes its node fail.
        /// </summary>
        private bool ParseQueryXml(XmlNode queryXmlNode, SystemGatherQuery systemGatherQuery)
        {
            if (queryXmlNode == null || systemGatherQuery == null)
            {
                return true;
            }

            try
            {
                systemGatherQuery.Type =
                    SystemReportTypes.SystemGatherQueryTypeFromString(queryXmlNode.Attributes?["Type"]?.Value);
                XmlController.ReadStringAttribute(queryXmlNode, "ResourceKey", out systemGatherQuery.ResourceKey);
                XmlController.ReadStringAttribute(queryXmlNode, "WmiProperties", out systemGatherQuery.WmiProperties);
                XmlController.ReadStringAttribute(queryXmlNode, "WmiProperty", out systemGatherQuery.WmiProperty);
                systemGatherQuery.WmiDriverProperty =
                    SystemReportTypes.WmiDriverPropertyFromString(
                        queryXmlNode.Attributes?["WmiDriverProperty"]?.Value);
                XmlController.ReadStringAttribute(queryXmlNode, "RegistryKey", out systemGatherQuery.RegistryKey);
                XmlController.ReadStringAttribute(queryXmlNode, "RegistryValue", out systemGatherQuery.RegistryValue);
                XmlController.ReadStringAttribute(queryXmlNode, "Format", out systemGatherQuery.Format);
                systemGatherQuery.Conversion =
                    SystemReportTypes.SystemGatherQueryValueConversionTypeFromString(
                        queryXmlNode.Attributes?["Conversion"]?.Value);
                XmlController.ReadStringAttribute(queryXmlNode, "DefaultResourceKey",
                    out systemGatherQuery.DefaultResourceKey);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(ParseQueryXml));
            }

            return true;
        }

        #endregion

        #region normalization

        /// <summary>
        /// Expansion runs before propagation so that the per-instance copies it creates also
        /// receive the inherited category and WMI location.
        /// </summary>
        private void Normalize()
        {
            TraceMethodStart("", nameof(Normalize));
            ExpandNodes(null, SystemGather.RootNode);
            PropagateNodeProperties(SystemGather.RootNode);
            TraceMethodEnd("", nameof(Normalize));
        }

        /// <summary>
        /// Walks the tree depth-first. A WmiClassCollapse node is bound to a single matching
        /// instance. An unexpanded WmiClassInstances placeholder is cloned once per matching
        /// instance, and the clones are added beside it under the same parent; the placeholder
        /// itself stays in the tree, marked Expanded.
        /// </summary>
        private void ExpandNodes(SystemGatherNode parentNode, SystemGatherNode node)
        {
            switch (node.Type)
            {
                case SystemReportTypes.SystemGatherNodeType.WmiClassCollapse:
                    var wmiClass1 = DsaApp.WmiSearch.SearchClass(node.WmiNamespace,
                        node.WmiClass, node.FilterProperty, node.FilterValue, node.FilterMatch);
                    // With no matching instances the node keeps whatever WmiInstance it had, a
                    // warning is logged, and its children are still walked below.
                    if (wmiClass1?.Instances == null || wmiClass1.Instances?.Count < 1)
                    {
                        DsaUtility.Logging.TraceWarning($"Failed to load WMI Class {node.WmiClass}", GetType(), "",
                            nameof(ExpandNodes));
                        break;
                    }

                    // More than one match is only logged; the first enumerated key is still used.
                    if (wmiClass1.Instances.Count != 1)
                    {
                        DsaUtility.Logging.TraceWarning(
                            $"Expected one instance of WMI Class {node.WmiClass} but found {wmiClass1.Instances.Count}",
                            GetType(), "", nameof(ExpandNodes));
                    }

                    var firstInstance = wmiClass1.Instances[wmiClass1.Instances.Keys.First()];
                    node.WmiInstance = firstInstance.Name;
                    break;

                case SystemReportTypes.SystemGatherNodeType.WmiClassInstances:
                    // Only placeholders not yet expanded, whose parent is not itself a
                    // placeholder, are expanded. Nested placeholders inside a template are left
                    // alone here and expand later inside each copy, where their parent is a
                    // concrete instance.
                    if (node.Placeholder && !node.Expanded && !parentNode.Placeholder)
                    {
                        var wmiClass2 = DsaApp.WmiSearch.SearchClass(node.WmiNamespace,
                            node.WmiClass, node.FilterProperty, node.FilterValue, node.FilterMatch);
                        if (wmiClass2?.Instances == null || wmiClass2.Instances?.Count < 1)
                        {
                            DsaUtility.Logging.TraceWarning($"Failed to load WMI Class {node.WmiClass}",
                                GetType(), "", nameof(ExpandNodes));
                        }
                        else
                        {
                            foreach (var instance in wmiClass2.Instances.Keys)
                            {
                                var include = true;

                                // logical disks must be associated with the parent physical disk
                                if (node.WmiFilterType ==
                                    SystemReportTypes.SystemGatherNodeWmiFilterType.LogicalDisk)
                                {
                                    include = false;
                                    // The parent's WMI location identifies the disk; if that
                                    // instance is not found, no logical disk is included.
                                    var item =
                                        DsaApp.WmiSearch.SearchInstance(parentNode.WmiNamespace, parentNode.WmiClass,
                                            parentNode.WmiInstance);
                                    if (item != null)
                                    {
                                        // Two steps of WMI associations: first from the disk to
                                        // its partitions, then from each partition to its logical
                                        // disks, whose Name is compared with the candidate
                                        // instance key.
                                        var query = "ASSOCIATORS OF {" + item.Name +
                                                    "} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                                        List<WmiSearchController.WmiInstance> items =
                                            DsaApp.WmiSearch.ExecuteWmiQuery(node.WmiNamespace, query);
                                        if (items?.Count > 0)
                                        {
                                            foreach (var item1 in items)
                                            {
                                                var querySub = "ASSOCIATORS OF {" + item1.Name +
                                                               "} WHERE AssocClass = Win32_LogicalDiskToPartition";
                                                List<WmiSearchController.WmiInstance> itemsSub =
                                                    DsaApp.WmiSearch.ExecuteWmiQuery(node.WmiNamespace, querySub);
                                                if (itemsSub?.Count > 0)
                                                {
                                                    foreach (var item1Sub in itemsSub)
                                                    {
                                                        if (item1Sub.Name == instance)
                                                        {
                                                            include = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (!include)
                                {
                                    continue;
                                }

                                // Each copy becomes a concrete Default node bound to one instance
                                // and is added as a sibling of the placeholder. It is expanded at
                                // once so that placeholders nested in it use it as their parent.
                                var childNode = node.DeepCopy();
                                childNode.Type = SystemReportTypes.SystemGatherNodeType.Default;
                                childNode.WmiInstance = instance;
                                childNode.Placeholder = false;
                                parentNode.Children.Add(childNode);
                                ExpandNodes(parentNode, childNode);
                            }
                        }

                        // Marked expanded even when no instances were found, so the search is not
                        // repeated for this node.
                        node.Expanded = true;
                    }

                    break;

                case SystemReportTypes.SystemGatherNodeType.Default: break;
            }

            // The snapshot lets expansion add copies to a node's Children while its children are
            // being walked. The new copies are not in the snapshot, and they have already been
            // expanded at the point where they were added.
            var childNodeList = new List<SystemGatherNode>();
            foreach (var childNode in node.Children)
            {
                childNodeList.Add(childNode);
            }

            foreach (var childNode in childNodeList)
            {
                ExpandNodes(node, childNode);
            }
        }

        /// <summary>
        /// Top-down fill. A child with Category Any takes its parent's category, and a blank
        /// namespace, class or instance is copied from the parent. Because a child is filled before
        /// recursing into it, values cascade several levels; for example, a grandchild with no
        /// class receives the class its parent inherited.
        /// </summary>
        private void PropagateNodeProperties(SystemGatherNode node)
        {
            foreach (var childNode in node.Children)
            {
                if (childNode.Category == SystemReportTypes.ReportCategory.Any)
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

        #endregion

        #region query helper functions

        /// <summary>
        /// Looks up the key in the current UI culture and in en-US. When the two differ, both are
        /// shown, as in "Aus (Off)"; when they match, only one copy appears. An unknown key gives
        /// null from both lookups, so null is returned. If the first lookup throws, the key itself
        /// is returned.
        /// </summary>
        private string ExecuteResourcesQuery(string resourceKey)
        {
            TraceMethodStart($"resourceKey: {resourceKey}", nameof(ExecuteResourcesQuery));
            var invariantCulture = new CultureInfo("en-US");
            var value = resourceKey;
            try
            {
                value = SystemReport.ResourceManager.GetString(resourceKey);
                var invariantValue = SystemReport.ResourceManager.GetString(resourceKey, invariantCulture);
                if (value != invariantValue)
                {
                    value = $"{value} ({invariantValue})";
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(ExecuteResourcesQuery));
            }

            TraceMethodEnd(value ?? "", nameof(ExecuteResourcesQuery));
            return value;
        }

        private string ExecuteWmiPropertyQuery(string wmiNamespace, string wmiClass, string wmiInstance,
            string wmiProperty)
        {
            TraceMethodStart($"wmiNamespace: {wmiNamespace}, wmiClass: {wmiClass}, wmiInstance: {wmiInstance}, wmiProperty: {wmiProperty}",
                nameof(ExecuteWmiPropertyQuery));
            string value = null;
            try
            {
                var wmiProp = DsaApp.WmiSearch.SearchProperty(wmiNamespace, wmiClass, wmiInstance, wmiProperty);
                // Null is returned when the property is not found, its value is null, or the
                // search throws; the error log includes the full namespace, class, instance and
                // property path.
                value = wmiProp?.Value?.ToString();
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(
                    $"Error finding WMI property at {wmiNamespace}\\{wmiClass}\\{wmiInstance}\\{wmiProperty}", ex,
                    GetType(), "", nameof(ExecuteWmiPropertyQuery));
            }

            TraceMethodEnd(value ?? "", nameof(ExecuteWmiPropertyQuery));
            return value;
        }

        /// <summary>
        /// Treats the first eight characters as a year, month and day prefix, as in WMI datetime
        /// strings, and rewrites them as a short date in the current culture. Input shorter than
        /// eight characters, or with digits that do not form a valid date, is returned unchanged.
        /// </summary>
        public string FormatWmiDatePropertyValue(string stringValue)
        {
            TraceMethodStart($"stringValue: {stringValue}", nameof(FormatWmiDatePropertyValue));
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                if (stringValue.Length >= 8)
                {
                    try
                    {
                        var wmiDate = new DateTime(int.Parse(stringValue.Substring(0, 4)),
                            int.Parse(stringValue.Substring(4, 2)), int.Parse(stringValue.Substring(6, 2)));
                        stringValue = wmiDate.ToShortDateString();
                    }
                    catch
                    {
                        // ignored
                    }
                }

                TraceMethodEnd(stringValue ?? "", nameof(FormatWmiDatePropertyValue));
                return stringValue;
            }

            TraceMethodEnd(stringValue ?? "", nameof(FormatWmiDatePropertyValue));
            return stringValue;
        }

        /// <summary>
        /// The listed codes each have their own key, built as "DeviceAvailability" plus the code;
        /// any other non-blank value maps to the Offline key. Blank input is returned as it is.
        /// </summary>
        public string FormatWmiDeviceAvailabilityPropertyValue(string stringValue)
        {
            TraceMethodStart($"stringValue: {stringValue}", nameof(FormatWmiDeviceAvailabilityPropertyValue));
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

            TraceMethodEnd(stringValue ?? "", nameof(FormatWmiDeviceAvailabilityPropertyValue));
            return stringValue;
        }

        /// <summary>
        /// The value is parsed as a hexadecimal culture identifier, for example "0409" gives 1033,
        /// and the culture's display name is returned. Any parse or culture failure is logged and
        /// null is returned.
        /// </summary>
        private string FormatWmiPropertyValueAsCulture(string value)
        {
            TraceMethodStart($"value: {value}", nameof(FormatWmiPropertyValueAsCulture));
            string result = null;
            try
            {
                var culture = new CultureInfo(Convert.ToInt32(value, 16));
                result = culture.DisplayName;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(FormatWmiPropertyValueAsCulture));
            }

            TraceMethodEnd(value ?? "", nameof(FormatWmiPropertyValueAsCulture));
            return result;
        }

        /// <summary>
        /// Divides by 1024 cubed. With round true the result goes to the nearest whole number; with
        /// false the fraction is kept for the format string to handle.
        /// </summary>
        private double FormatWmiPropertyValueAsGigabytesFromBytes(string value, bool round = true)
        {
            TraceMethodStart($"value: {value}, round: {round}", nameof(FormatWmiPropertyValueAsGigabytesFromBytes));
            double result = 0;
            try
            {
                // Example: 8589934592 bytes / 1024^3 = 8.0, which rounding keeps at 8. A parse
                // failure returns 0, not null, so the default resource never replaces it.
                result = long.Parse(value) / Math.Pow(1024, 3);
                result = round ? Math.Round(result) : result;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(FormatWmiPropertyValueAsGigabytesFromBytes));
            }

            TraceMethodEnd($"{result}", nameof(FormatWmiPropertyValueAsGigabytesFromBytes));
            return result;
        }

        private double FormatWmiPropertyValueAsGigabytesFromKilobytes(string value, bool round = true)
        {
            TraceMethodStart($"value: {value}, round: {round}",
                nameof(FormatWmiPropertyValueAsGigabytesFromKilobytes));
            double result = 0;
            try
            {
                // Divides by 1024^2, so the result is in GB from KB, rounded to tenths for a
                // one-decimal format. Example: 16777216 KB gives 16.0.
                result = long.Parse(value) / Math.Pow(1024, 2);
                result = round ? Math.Round(result, 1) : result;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(FormatWmiPropertyValueAsGigabytesFromKilobytes));
            }

            TraceMethodEnd($"{result}", nameof(FormatWmiPropertyValueAsGigabytesFromKilobytes));
            return result;
        }

        /// <summary>
        /// Divides by 1024 without rounding; for example, 1536 MB gives 1.5 and 16384 MB gives 16.
        /// Non-integer text is logged and gives 0.
        /// </summary>
        private double FormatWmiPropertyValueAsGigabytesFromMegabytes(string value)
        {
            TraceMethodStart("value: " + value, nameof(FormatWmiPropertyValueAsGigabytesFromMegabytes));
            double result = 0;
            try
            {
                result = long.Parse(value) / Math.Pow(1024, 1);
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(FormatWmiPropertyValueAsGigabytesFromMegabytes));
            }

            TraceMethodEnd($"{result}", nameof(FormatWmiPropertyValueAsGigabytesFromMegabytes));
            return result;
        }

        /// <summary>
        /// Reads a named value under a key in the local machine hive. Any failure, including a
        /// missing value that makes GetValue return null before ToString, is logged and yields
        /// null.
        /// </summary>
        private string ExecuteRegistryValueQuery(string registryKey, string registryValue)
        {
            TraceMethodStart($"registryKey: {registryKey}, registryValue: {registryValue}",
                nameof(ExecuteRegistryValueQuery));
            string result = null;
            try
            {
                var controller = RegistryController.GetInstance();
                using (var key = controller.GetRegistryKey(RegistryHive.LocalMachine, registryKey, false, false))
                {
                    result = key.GetValue(registryValue).ToString();
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(ExecuteRegistryValueQuery));
            }

            TraceMethodEnd(result ?? "", nameof(ExecuteRegistryValueQuery));
            return result;
        }

        /// <summary>
        /// Collects the Version value from each subkey whose name starts with "v" and from each of
        /// its direct subkeys. Duplicates are dropped, and the rest are sorted as text, not
        /// numerically, then joined with ", ". Returns an empty string when nothing is found; an
        /// exception midway keeps the versions collected so far.
        /// </summary>
        private string GetRegistryDotNetFrameworkVersions()
        {
            TraceMethodStart("", nameof(GetRegistryDotNetFrameworkVersions));
            var value = new List<string>();
            try
            {
                using (var registryKey = RegistryController.GetInstance()
                    .GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine,
                        "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\"))
                {
                    var keys = registryKey?.GetSubKeyNames();
                    if (keys != null)
                    {
                        foreach (var key in keys)
                        {
                            // The "v" prefix check is case-sensitive and skips every other subkey.
                            if (!key.StartsWith("v"))
                            {
                                continue;
                            }

                            var subKey = registryKey.OpenSubKey(key);
                            if (subKey != null)
                            {
                                // A Version value that is not a string makes this cast throw,
                                // which ends the scan with the versions gathered so far.
                                var version = ((string) subKey.GetValue("Version", ""))?.Trim();
                                if (!string.IsNullOrWhiteSpace(version) && !value.Contains(version))
                                {
                                    value.Add(version);
                                }

                                // Only one level below each version key is searched.
                                foreach (var subname in subKey.GetSubKeyNames())
                                {
                                    version = ((string) subKey.OpenSubKey(subname)?.GetValue("Version", ""))
                                        ?.Trim();
                                    if (!string.IsNullOrWhiteSpace(version) && !value.Contains(version))
                                    {
                                        value.Add(version);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(GetRegistryDotNetFrameworkVersions));
            }

            value.Sort();
            var result = string.Join(", ", value.ToArray());
            TraceMethodEnd(result ?? "", nameof(GetRegistryDotNetFrameworkVersions));
            return result;
        }

        /// <summary>
        /// The unnamed default value of the browser key names the default browser's subkey, and its
        /// display name is returned. If no default is set, ContainsKey(null) throws, and the catch
        /// logs it and returns null. A default whose entry was skipped as blank or duplicate also
        /// gives null.
        /// </summary>
        private string GetRegistryDefaultInternetBrowser()
        {
            try
            {
                var dictionary = GetRegistryInstalledInternetBrowsersAsDictionary(out var defaultBrowserKey);
                if (dictionary?.ContainsKey(defaultBrowserKey) == true)
                {
                    return dictionary[defaultBrowserKey];
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(GetRegistryDefaultInternetBrowser));
            }

            return null;
        }

        private string GetRegistryInstalledInternetBrowsers()
        {
            // Returns the display names joined with ", " in dictionary order, or an empty string
            // when none were found.
            var dictionary = GetRegistryInstalledInternetBrowsersAsDictionary(out _);
            var array = dictionary.Values.ToArray();
            return string.Join(", ", array);
        }

        /// <summary>
        /// Maps each browser subkey name to its trimmed default value, appending a version for
        /// Internet Explorer. Entries with a blank name or a display name already seen are skipped,
        /// so the first subkey with a given name wins. The default browser's subkey name is
        /// returned through the out parameter.
        /// </summary>
        private Dictionary<string, string> GetRegistryInstalledInternetBrowsersAsDictionary(out string defaultBrowserKey)
        {
            TraceMethodStart("", nameof(GetRegistryInstalledInternetBrowsersAsDictionary));
            var result = new Dictionary<string, string>();
            defaultBrowserKey = null;
            try
            {
                using (var registryKey = RegistryController.GetInstance()
                    .GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, "SOFTWARE\\Clients\\StartMenuInternet\\"))
                {
                    // GetValue("") reads the key's unnamed default value.
                    defaultBrowserKey = (string) registryKey?.GetValue("");
                    var keys = registryKey?.GetSubKeyNames();
                    if (keys != null)
                    {
                        foreach (var key in keys)
                        {
                            var value = ((string) registryKey.OpenSubKey(key)?.GetValue(""))?.Trim();
                            if (string.IsNullOrWhiteSpace(value))
                            {
                                continue;
                            }

                            if (value == "Internet Explorer")
                            {
                                value = value + " " + GetRegistryInternetExplorerVersion();
                            }

                            if (!result.ContainsValue(value))
                            {
                                result.Add(key, value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(GetRegistryInstalledInternetBrowsersAsDictionary));
            }

            TraceMethodEnd($"{result}", nameof(GetRegistryInstalledInternetBrowsersAsDictionary));
            return result;
        }

        /// <summary>
        /// Prefers svcVersion and falls back to Version. When neither exists the result is null,
        /// and the caller's concatenation then leaves "Internet Explorer " with a trailing space.
        /// </summary>
        private string GetRegistryInternetExplorerVersion()
        {
            TraceMethodStart("", nameof(GetRegistryInternetExplorerVersion));
            var value = string.Empty;
            try
            {
                using (var registryKey = RegistryController.GetInstance()
                    .GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Internet Explorer"))
                {
                    value = (string) registryKey?.GetValue("svcVersion");
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        value = (string) registryKey?.GetValue("Version");
                    }
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError(ex, GetType(), "", nameof(GetRegistryInternetExplorerVersion));
            }

            TraceMethodEnd(value ?? "", nameof(GetRegistryInternetExplorerVersion));
            return value;
        }

        #endregion
    }
}
