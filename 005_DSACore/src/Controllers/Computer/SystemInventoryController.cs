/*
 * Builds a tree of inventory nodes describing the device from a system gather definition, then
 * patches that tree. PopulateInventory walks the gather tree recursively, running each node's name
 * and value queries and creating inventory nodes only where results exist, so empty branches
 * collapse into their parents. AddMissingProducts grafts on nodes for matched devices from the
 * available software list that the walk did not produce, filling them with WMI PnP entity and
 * signed driver properties. InventoryCleanup removes nodes listed in SystemInventoryExceptions and
 * then empty top-level categories. The manufacturer getters read values from the finished tree, so
 * they give results only after population.
 */
using DSAUtility;
using DSACore.Models;
using DSADownloadCenter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using DSACore.Resources;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// Represents physical and/or logical structure of the device
    /// </summary>
    public class SystemInventoryController : LoggingBaseClass
    {
        /// <summary>
        /// Information about the device itself
        /// </summary>
        public SystemInventory SystemInventory { get; set; }

        /// <summary>
        /// Defines system gather items excepion from showing to the report in inventory
        /// </summary>
        public List<SystemInventoryException> SystemInventoryExceptions = new List<SystemInventoryException>()
        {
            // Disables Bluetooth devices inventory compiling
            new SystemInventoryException() { Name = "Service Name", Value = "BthPan", RemoveParent = true },
        };

        /// <summary>
        /// Null when the parameterless constructor could not load the gather XML, in which case
        /// PopulateInventory returns false. AddMissingProducts and its label lookups call this
        /// controller directly, so they need a loaded instance.
        /// </summary>
        private SystemGatherController SystemGatherController { get; }

        /// <summary>
        /// Runs the two WMI queries used by AddMissingProducts and formats their property values.
        /// </summary>
        private WmiSearchController WmiSearch { get; }
        #region Constructor(s)

        /// <summary>
        /// Default constructor
        /// </summary>
        public SystemInventoryController(SystemGatherController systemGatherController)
        {
            // The injected controller is used as given. It is neither loaded nor null-checked
            // here, so the caller must supply one that is ready to query.
            SystemInventory = new SystemInventory();
            SystemGatherController = systemGatherController;
            WmiSearch = new WmiSearchController();
        }

        /// <summary>
        /// Uses the System Gather Xml file (SystemInfoRequests.xml) as the source of the system report device tree.  
        /// </summary>
        public SystemInventoryController()
        {
            SystemInventory = new SystemInventory();
            SystemGatherController = new SystemGatherController();
            // If the system gather xml fails to load, then don't try to use it
            if (!SystemGatherController.LoadFromXmlFile())
            {
                // Clearing the controller makes PopulateInventory report failure instead of
                // walking an unloaded tree.
                SystemGatherController = null;
            }
            WmiSearch = new WmiSearchController();
        }
        #endregion
        #region Population of the System Inventory

        /// <summary>
        /// Populates the system inventory from the same data used to populate the system report.
        /// </summary>
        public bool PopulateInventory()
        {
            TraceMethodStart("", "PopulateInventory");
            // Returns before TraceMethodEnd, so this failure leaves only a start trace.
            if (SystemGatherController == null)
            {
                return false;
            }

            bool opSuccessful = true;
            // The gather root itself produces no inventory node. Each of its children is processed
            // even after an earlier one fails, and any failure makes the overall result false.
            foreach (SystemGatherNode node in SystemGatherController.SystemGather.RootNode.Children)
            {
                // Go through each child node of the Root and pass the inventory root for parent
                if (!PopulateInventoryNode(node, SystemInventory.RootNode))
                {
                    opSuccessful = false;
                }
            }

            TraceMethodEnd($"{opSuccessful}", "PopulateInventory");
            return opSuccessful;
        }

        public string GetSystemManufacturer()
        {
            return GetNodeValue(SystemReport.ComputerSystemManufacturer);
        }

        public string GetMotherboardManufacturer()
        {
            return GetNodeValue(SystemReport.ComputerBaseBoardManufacturer);
        }

        public void InventoryCleanup()
        {
            // Exceptions are removed first so that categories they leave empty are then dropped by
            // Normalize. The flag returned for the root is ignored, so the root itself is never
            // removed.
            RemoveInventoryExceptions(SystemInventory.RootNode);
            Normalize();
        }

        public void AddMissingProducts(List<AvailableSoftware> availableSoftware)
        {
            // availableSoftware must not be null, since its Count is read first.
            TraceMethodStart($"Available software: {availableSoftware.Count}", "AddMissingProducts");
            var devicesToAdd = new List<AvailableSoftware>();
            foreach (var item in availableSoftware)
            {
                // A candidate is a non-software item with a matched device and no node anywhere in
                // the tree with the same category and either its Name or its DeviceName.
                if (item.ComponentType != ManifestTypes.ComponentType.Software
                    && item.MatchedDevice != null
                    && !FindAvailableSoftwareInInventory(SystemInventory.RootNode, item))
                {
                    devicesToAdd.Add(item);
                    DsaUtility.Logging.TraceInformation($"Software {item} ({item.Name}/{item.DeviceName}) does not exist in system inventory",
                        GetType(), "", "AddMissingProducts");
                }
            }

            // With no candidates, the method returns before any WMI query runs.
            if (devicesToAdd.Count <= 0)
            {
                TraceMethodEnd($"No devices to add to system inventory", "AddMissingProducts");
                return;
            }

            // Both WMI result sets are fetched once for all candidates. Below, each instance's
            // Name is compared with the device's class GUID to narrow them.
            var allWmiPnpEntities = WmiSearch.ExecuteWmiQuery("root\\CIMV2", "SELECT * FROM Win32_PnPEntity", "ClassGuid");
            var allWmiSignedDrivers = WmiSearch.ExecuteWmiQuery("root\\CIMV2", "SELECT * FROM Win32_PnPSignedDriver", "ClassGuid");
            // Child node labels are resource strings, looked up once through the gather controller
            // and reused for every added device.
            var manufacturerLabel = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery() { Type = SystemGatherQueryType.Resources, ResourceKey = "Manufacturer" });
            var availabilityLabel = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery() { Type = SystemGatherQueryType.Resources, ResourceKey = "Availability" });
            var statusLabel = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery() { Type = SystemGatherQueryType.Resources, ResourceKey = "Status" });
            var driverProviderNameLabel = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery() { Type = SystemGatherQueryType.Resources, ResourceKey = "DriverProviderName" });
            var driverVersionLabel = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery() { Type = SystemGatherQueryType.Resources, ResourceKey = "DriverVersion" });
            var driverDateLabel = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery() { Type = SystemGatherQueryType.Resources, ResourceKey = "DriverDate" });
            var pnpDeviceIdLabel = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery() { Type = SystemGatherQueryType.Resources, ResourceKey = "PNPDeviceID" });
            foreach (var updateToAdd in devicesToAdd)
            {
                var node = new SystemInventoryNode { Category = updateToAdd.Category.ToString(), Name = updateToAdd.DeviceName };
                string deviceHardwareId = updateToAdd.DeviceHardwareId;
                // The revision part is cut off so that any revision of the same device matches;
                // for example, PCI\VEN_AAAA&DEV_BBBB&REV_01 becomes PCI\VEN_AAAA&DEV_BBBB. The
                // search below looks for that text anywhere in the WMI DeviceID, ignoring case.
                // DeviceHardwareId must not be null.
                int firstAppearanceOfRev = updateToAdd.DeviceHardwareId.IndexOf("&REV", StringComparison.InvariantCultureIgnoreCase);
                if (firstAppearanceOfRev != -1)
                {
                    deviceHardwareId = updateToAdd.DeviceHardwareId.Substring(0, firstAppearanceOfRev);
                }

                var wmiCollection = allWmiPnpEntities.Where(x => x.Name.Equals(updateToAdd.MatchedDevice.ClassGuid, StringComparison.InvariantCultureIgnoreCase));
                WmiSearchController.WmiInstance matchingEntity = null;
                // The loop does not stop at the first hit, so when several entities contain the
                // trimmed id, the last one enumerated is used.
                foreach (var entityInstance in wmiCollection)
                {
                    string deviceStringPiece = (string)entityInstance.Properties["DeviceID"].Value;
                    if (deviceStringPiece != null && deviceStringPiece.IndexOf(deviceHardwareId, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        DsaUtility.Logging.TraceInformation($"Found matchingEntity {entityInstance} with DeviceID {deviceStringPiece} to {deviceHardwareId}",
                            GetType(), "", "AddMissingProducts");
                        matchingEntity = entityInstance;
                    }
                }

                if (matchingEntity != null)
                {
                    // Each property becomes a child only when present and not blank, so a matched
                    // entity can still add no children.
                    if (matchingEntity.Properties.ContainsKey("Manufacturer"))
                    {
                        var value = WmiSearch.FormatWmiPropertyValue(matchingEntity.Properties["Manufacturer"]);
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            var manufacturerNode = new SystemInventoryNode { Category = updateToAdd.Category.ToString(), Name = manufacturerLabel, NameOnly = false, Value = value };
                            node.Children.Add(manufacturerNode);
                        }
                    }

                    if (matchingEntity.Properties.ContainsKey("Availability"))
                    {
                        var value = matchingEntity.Properties["Availability"].Value?.ToString();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            // The raw Availability value is turned into display text by the gather
                            // controller rather than by WmiSearch.
                            var availabilityNode = new SystemInventoryNode { Category = updateToAdd.Category.ToString(), Name = availabilityLabel, NameOnly = false, Value = SystemGatherController.FormatWmiDeviceAvailabilityPropertyValue(matchingEntity.Properties["Availability"].Value.ToString()) };
                            node.Children.Add(availabilityNode);
                        }
                    }

                    if (matchingEntity.Properties.ContainsKey("Status"))
                    {
                        var value = WmiSearch.FormatWmiPropertyValue(matchingEntity.Properties["Status"]);
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            var statusNode = new SystemInventoryNode { Category = updateToAdd.Category.ToString(), Name = statusLabel, NameOnly = false, Value = value };
                            node.Children.Add(statusNode);
                        }
                    }
                }
                else
                {
                    DsaUtility.Logging.TraceInformation($"Did not find an entityInstance that matched hardware id {deviceHardwareId}",
                        GetType(), "", "AddMissingProducts");
                }

                // Signed drivers are matched the same way as entities, with the last match
                // winning.
                var signedDrivers = allWmiSignedDrivers.Where(x => x.Name.Equals(updateToAdd.MatchedDevice.ClassGuid, StringComparison.InvariantCultureIgnoreCase));
                WmiSearchController.WmiInstance matchingSignedDriver = null;
                foreach (var signedDriverInstance in signedDrivers)
                {
                    string deviceStringPiece = (string)signedDriverInstance.Properties["DeviceID"].Value;
                    if (deviceStringPiece != null && deviceStringPiece.IndexOf(deviceHardwareId, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        DsaUtility.Logging.TraceInformation($"Found matchingSignedDriver {signedDriverInstance} with DeviceID {deviceStringPiece} to {deviceHardwareId}",
                            GetType(), "", "AddMissingProducts");
                        matchingSignedDriver = signedDriverInstance;
                    }
                }

                if (matchingSignedDriver != null)
                {
                    if (matchingSignedDriver.Properties.ContainsKey("DriverProviderName"))
                    {
                        var value = WmiSearch.FormatWmiPropertyValue(matchingSignedDriver.Properties["DriverProviderName"]);
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            var driverProviderNameNode = new SystemInventoryNode { Category = updateToAdd.Category.ToString(), Name = driverProviderNameLabel, NameOnly = false, Value = value };
                            node.Children.Add(driverProviderNameNode);
                        }
                    }

                    if (matchingSignedDriver.Properties.ContainsKey("DriverVersion"))
                    {
                        var value = WmiSearch.FormatWmiPropertyValue(matchingSignedDriver.Properties["DriverVersion"]);
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            var driverVersionNode = new SystemInventoryNode { Category = updateToAdd.Category.ToString(), Name = driverVersionLabel, NameOnly = false, Value = value };
                            node.Children.Add(driverVersionNode);
                        }
                    }

                    if (matchingSignedDriver.Properties.ContainsKey("DriverDate"))
                    {
                        var value = matchingSignedDriver.Properties["DriverDate"].Value?.ToString();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            // DriverDate is the raw WMI datetime string, formatted into display
                            // text by the gather controller.
                            var driverDateNode = new SystemInventoryNode { Category = updateToAdd.Category.ToString(), Name = driverDateLabel, NameOnly = false, Value = SystemGatherController.FormatWmiDatePropertyValue(matchingSignedDriver.Properties["DriverDate"].Value.ToString()) };
                            node.Children.Add(driverDateNode);
                        }
                    }
                }
                else
                {
                    DsaUtility.Logging.TraceInformation($"Did not find a signedDriverInstance that matched signature {deviceHardwareId}",
                        GetType(), "", "AddMissingProducts");
                }

                // The hardware id child is always added, using the full id including any &REV
                // part. Every added device node therefore has at least one child, and its category
                // survives Normalize.
                var hardwareIdNode = new SystemInventoryNode { Category = updateToAdd.Category.ToString(), Name = pnpDeviceIdLabel, NameOnly = false, Value = updateToAdd.DeviceHardwareId };
                node.Children.Add(hardwareIdNode);

                // Categories are matched on the Category string, not on their display Name.
                var categoryIndex = SystemInventory.RootNode.Children.FindIndex(x => x.Category == node.Category);
                // A missing category is created as a NameOnly node, named by the resource string
                // keyed by the category, with the device node as its first child.
                if (categoryIndex == -1)
                {
                    //make category first
                    SystemInventory.RootNode.Children.Add(new SystemInventoryNode { Name = this.SystemGatherController.ExecuteQuery(null, new SystemGatherQuery() { Type = SystemGatherQueryType.Resources, ResourceKey = updateToAdd.Category.ToString() }), Category = updateToAdd.Category.ToString(), Value = null, NameOnly = true, Children = { node } });
                    DsaUtility.Logging.TraceInformation($"Added new SystemInventory Category: {node.Category}",
                        GetType(), "", "AddMissingProducts");
                }
                else
                {
                    // An existing node with the same DeviceName directly under the category is
                    // replaced, so two candidates sharing a DeviceName leave only the later one.
                    // Only the first such existing node is removed.
                    var nameIndex = SystemInventory.RootNode.Children[categoryIndex].Children.FindIndex(x => x.Name == updateToAdd.DeviceName);
                    if (nameIndex != -1)
                    {
                        SystemInventory.RootNode.Children[categoryIndex].Children.RemoveAt(nameIndex);
                        DsaUtility.Logging.TraceInformation($"Removed existing node with Name {updateToAdd.DeviceName}",
                           GetType(), "", "AddMissingProducts");
                    }

                    SystemInventory.RootNode.Children[categoryIndex].Children.Add(node);
                }

                DsaUtility.Logging.TraceInformation($"Added the DeviceName {node.Name} to {node.Category}",
                    GetType(), "", "AddMissingProducts");
            }

            TraceMethodEnd($"Added {devicesToAdd.Count} devices to system inventory", "AddMissingProducts");
        }
        #endregion
        #region Helper methods

        /// <summary>
        /// Recursively goes through the system gather structure and build the same structure for the inventory based on return valid results.
        /// </summary>
        /// <param name="systemGatherNode">A node in the system gather structure representing logic to get system device tree data.</param>
        /// <param name="systemInventoryParentNode">A node in the system inventory that would contain the information about the device</param>
        /// <returns>True if the operation was successfully completed.</returns>
        private bool PopulateInventoryNode(SystemGatherNode systemGatherNode, SystemInventoryNode systemInventoryParentNode)
        {
            // Returns false only when a null gather or parent node is met anywhere in the subtree;
            // empty query results are not failures.
            TraceMethodStart("", "PopulateInventoryNode");
            bool opSuccessful = true;

            // Create a new System gather node if valid or Placeholder or Virtual
            if (systemGatherNode != null && systemInventoryParentNode != null)
            {
                // SystemInventory parent will depend on whether or not this node is valid or not.
                SystemInventoryNode systemInventoryParentNodeForNextCall = systemInventoryParentNode;

                // Don't log placeholder, or virtual nodes. These are used to structure the resultant tree.
                if (!systemGatherNode.Placeholder)
                {
                    // Placeholder nodes skip this whole block, children included. Virtual nodes
                    // create no inventory node, but their children are still walked and attach to
                    // the current parent.
                    if (!systemGatherNode.Virtual)
                    {
                        // Process the name query - EmptyIfFalse - no name, no value, no node 
                        var name = SystemGatherController.ExecuteQuery(systemGatherNode, systemGatherNode.NameQuery);
                        // Both queries run before either is checked, so the value query executes
                        // even when the name turns out blank.
                        var value = SystemGatherController.ExecuteQuery(systemGatherNode, systemGatherNode.ValueQuery);

                        // A blank name drops the node, and a blank value drops it unless NameOnly
                        // is set. The children are not lost in either case: they attach to the
                        // nearest created ancestor, flattening the tree.
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            if (systemGatherNode.NameOnly || !string.IsNullOrWhiteSpace(value))
                            {
                                // there is either a name and a value or NameOnly is true
                                var node = systemInventoryParentNode.AddNewChildNode();
                                node.Name = name;
                                // For a Revision child under a parent whose name contains this
                                // adapter name, the value is stored as translated by
                                // Common.TranslateDualBandRevision. A parent without a name skips
                                // the check.
                                if((systemInventoryParentNode.Name?.Contains("Intel® Dual Band Wireless-AC 7265") ?? false) && node.Name == "Revision")
                                {
                                    node.Value = Common.TranslateDualBandRevision(value);
                                }
                                else
                                {
                                    node.Value = value;
                                }
                                node.NameOnly = systemGatherNode.NameOnly;
                                node.Category = systemGatherNode.Category.ToString();
                                node.IsValueVariable = systemGatherNode.VariableValue;
                                // The new node becomes the parent for this gather node's children.
                                systemInventoryParentNodeForNextCall = node;
                            }
                        }
                    }

                    // Recursively populate the children
                    foreach (SystemGatherNode child in systemGatherNode.Children)
                    {
                        if (!PopulateInventoryNode(child, systemInventoryParentNodeForNextCall))
                        {
                            opSuccessful = false;
                        }
                    }
                }
            }
            else
            {
                opSuccessful = false;
            }

            TraceMethodEnd($"{opSuccessful}", "PopulateInventoryNode");
            return opSuccessful;
        }

        /// <summary>
        /// Depth-first search that stops at the first match. Nodes with a null Category or Name are
        /// not compared, but their children are still searched. The comparisons are exact and
        /// case-sensitive.
        /// </summary>
        private bool FindAvailableSoftwareInInventory(SystemInventoryNode node, AvailableSoftware software)
        {
            if (node.Category != null && node.Name != null)
            {
                if (node.Category == software.Category.ToString()
                    && (node.Name == software.Name || node.Name == software.DeviceName))
                {
                    DsaUtility.Logging.TraceInformation($"Found {software} ({software.Name}/{software.DeviceName}) in {node.Category}/{node.Name}",
                        GetType(), "", "FindAvailableSoftwareInInventory");
                    return true;
                }
            }
            if (node.Children.Count > 0)
            {
                foreach (var child in node.Children)
                {
                    var result = FindAvailableSoftwareInInventory(child, software);
                    if (result)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Removes one empty top-level category per call and then starts over, because removing
        /// from the list inside foreach would invalidate the enumerator. With n empty categories,
        /// the recursion is n+1 calls deep. Nested nodes are not examined.
        /// </summary>
        private void Normalize()
        {
            foreach (var category in this.SystemInventory.RootNode.Children)
            {
                if (category.Children.Count == 0)
                {
                    this.SystemInventory.RootNode.Children.Remove(category);
                    Normalize();
                    return;
                }
            }
        }

        /// <summary>
        /// Returns true when a direct child matched an exception whose RemoveParent is set, telling
        /// the caller to remove this node. For example, a device node with a child Service Name =
        /// BthPan loses that child and returns true, so its parent removes the whole device node.
        /// The grandparent is unaffected because the flag goes up only one level.
        /// </summary>
        private bool RemoveInventoryExceptions(SystemInventoryNode node)
        {
            bool removeParent = false;
            // Iterates a copy so that children can be removed from node.Children inside the loop.
            foreach (var child in node.Children.ToList())
            {
                foreach (var exception in SystemInventoryExceptions)
                {
                    if (child.Name == exception.Name && child.Value == exception.Value)
                    {
                        node.Children.Remove(child);
                        removeParent = removeParent || exception.RemoveParent;
                    }
                    else
                    {
                        // Non-matching children are searched once per exception entry. Removing a
                        // child that an earlier entry already removed is a no-op.
                        if (RemoveInventoryExceptions(child))
                        {
                            node.Children.Remove(child);
                        }
                    }
                }
            }

            return removeParent;
        }

        /// <summary>
        /// Looks only two levels below the Computer category, in NameOnly subcategories, and
        /// returns the first item with exactly that name. Returns an empty string when there is
        /// none, including before population.
        /// </summary>
        private string GetNodeValue(string nodeName)
        {
            foreach (var category in this.SystemInventory.RootNode.Children)
            {
                if (category.Name == SystemReport.Computer)
                {
                    foreach (var subCategory in category.Children)
                    {
                        if (subCategory.NameOnly)
                        {
                            foreach(var item in subCategory.Children)
                            {
                                if(item.Name == nodeName)
                                {
                                    return item.Value;
                                }
                            }
                        }
                    }
                }
            }

            return "";
        }
        #endregion
    }
}
