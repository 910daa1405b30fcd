/*
 * Builds the SystemInventory tree from the gather tree held by SystemGatherController, then
 * adjusts it. PopulateInventory first walks each gather node recursively, runs its name and value
 * queries and creates matching inventory nodes. It then adds a node for every matched
 * available-software item that is not yet present, filling manufacturer, availability, status and
 * driver details from WMI Win32_PnPEntity and Win32_PnPSignedDriver instances. Next it strips
 * nodes listed in SystemInventoryExceptions, and last it removes top-level categories left without
 * children. GetManufacturer reads the finished tree, so it is only meaningful after
 * PopulateInventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DSACore.Refactor.Models;
using DSACore.Resources;
using DSADownloadCenter;
using DSADownloadCenter.ManifestTypes;
using DSAUtility;
using WmiSearchController;
using static DSACore.Refactor.Controllers.Computer.SystemReportTypes;

namespace DSACore.Refactor.Controllers.Computer
{
    public class SystemInventoryController : LoggingBaseClass
    {
        /// <summary>
        /// Created empty by the constructor; PopulateInventory appends to its RootNode rather than
        /// replacing it.
        /// </summary>
        public SystemInventory SystemInventory { get; set; }
        private SystemGatherController SystemGatherController { get; }
        /// <summary>
        /// A node whose Name and Value both equal an entry is removed. RemoveParent additionally
        /// makes the node that contained it get removed by its own parent. The default entry
        /// targets a service node with value BthPan.
        /// </summary>
        public List<SystemInventoryException> SystemInventoryExceptions = new List<SystemInventoryException>()
            {new SystemInventoryException() {Name = "Service Name", Value = "BthPan", RemoveParent = true}};

        public SystemInventoryController(SystemGatherController systemGatherController)
        {
            SystemInventory = new SystemInventory();
            SystemGatherController = systemGatherController;
        }

        /// <summary>
        /// Build the SystemInventory tree, one node at a time, with the help of the SystemGather controls
        /// </summary>
        /// <returns>true for success, false for failure</returns>
        public bool PopulateInventory(List<AvailableSoftware> availableUpdates)
        {
            // A failing top-level subtree only clears success; the remaining subtrees and all
            // later steps still run.
            TraceMethodStart();
            var success = true;

            foreach (var node in SystemGatherController.SystemGather.RootNode.Children)
            {
                if (!PopulateInventoryNode(node, SystemInventory.RootNode))
                {
                    success = false;
                }
            }

            // Missing products are added before exceptions are stripped and empty categories
            // pruned, so added nodes are also subject to both.
            AddMissingProducts(availableUpdates);
            RemoveInventoryExceptions(SystemInventory.RootNode);
            Normalize();

            TraceMethodEnd($"{success}");
            return success;
        }

        public string GetManufacturer()
        {  
            // Follows a fixed path: the Computer category, then any NameOnly child, then a child
            // named ComputerSystemManufacturer. It returns the first value found, or "" when that
            // path does not exist.
            foreach (var computer in SystemInventory.RootNode.Children)
            {
                if (computer.Name == SystemReport.Computer)
                {
                    foreach (var systemInfo in computer.Children)
                    {
                        if (systemInfo.NameOnly)
                        {
                            foreach (var manufacturer in systemInfo.Children)
                            {
                                if (manufacturer.Name == SystemReport.ComputerSystemManufacturer)
                                {
                                    return manufacturer.Value;
                                }
                            }
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Build a SystemInventoryNode from the equivalent SystemGatherNode
        /// </summary>
        /// <param name="systemGatherNode">the SystemGather node to build from</param>
        /// <param name="systemInventoryParentNode"></param>
        /// <returns>true for success, false for failure</returns>
        private bool PopulateInventoryNode(SystemGatherNode systemGatherNode, SystemInventoryNode systemInventoryParentNode)
        {
            TraceMethodStart();
            var success = true;

            // The single & evaluates both null checks; either null makes this call fail without
            // creating anything. A gather node marked Placeholder contributes nothing, not even
            // its children.
            if ((systemGatherNode != null) & (systemInventoryParentNode != null))
            {
                // set up the parentInventoryNode for any children we find
                var parentInventoryNode = systemInventoryParentNode;

                // create a child SystemInventoryNode
                if (!systemGatherNode.Placeholder)
                {
                    // A Virtual node creates no inventory node of its own, but its children are
                    // still visited and attach to the current parent, which flattens one level.
                    if (!systemGatherNode.Virtual)
                    {
                        var name = SystemGatherController.ExecuteQuery(systemGatherNode, systemGatherNode.NameQuery);
                        var value = SystemGatherController.ExecuteQuery(systemGatherNode, systemGatherNode.ValueQuery);

                        // A node is created only when the name is non-blank and either the node is
                        // NameOnly or the value is non-blank. For example, name "Driver Version"
                        // with value "" on a non-NameOnly node is dropped, and its children attach
                        // to the existing parent instead.
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            if ((systemGatherNode.NameOnly || !string.IsNullOrWhiteSpace(value)))
                            {
                                var newNode = systemInventoryParentNode.AddNewChildNode();
                                newNode.Name = name;
                                // Only a child named Revision under a parent whose name contains
                                // that adapter string gets its value translated; every other value
                                // is stored as queried.
                                if (systemInventoryParentNode.Name?.Contains("Intel® Dual Band Wireless-AC 7265") == true && newNode.Name == "Revision")
                                {
                                    newNode.Value = Common.TranslateDualBandRevision(value);
                                }
                                else
                                {
                                    newNode.Value = value;
                                }
                                newNode.NameOnly = systemGatherNode.NameOnly;
                                // The category enum is stored as its string, which is what later
                                // comparisons against AvailableSoftware.Category.ToString() rely
                                // on.
                                newNode.Category = systemGatherNode.Category.ToString();
                                newNode.IsValueVariable = systemGatherNode.VariableValue;

                                // since we didn't fail, parent the forthcoming child under the unnamed node we just added
                                parentInventoryNode = newNode;
                            }
                        }
                    }
                
                    // recurse for each child node
                    foreach (var childNode in systemGatherNode.Children)
                    {
                        // A failing child marks this node as failed, but its siblings are still
                        // processed.
                        if (!PopulateInventoryNode(childNode, parentInventoryNode))
                        {
                            success = false;
                        }
                    }
                }
            }
            else
            {
                success = false;
            }

            TraceMethodEnd($"{success}");
            return success;
        }

        /// <param name="availableSoftware">A SoftwareList Product</param>
        private void AddMissingProducts(List<AvailableSoftware> availableSoftware)
        {
            // availableSoftware is dereferenced immediately, so it must not be null.
            TraceMethodStart($"Available software: {availableSoftware.Count}");
            var availableSoftwaresAdded = new List<AvailableSoftware>();

            // these software updates should be added to the inventory
            foreach (var availableSoftwareToAdd in availableSoftware)
            {
                // An item is queued only when it is not a SoftPaqCabinet, has a MatchedDevice, and
                // no node anywhere in the tree already has its category together with its Name or
                // DeviceName.
                if (availableSoftwareToAdd.ComponentType != ComponentType.SoftPaqCabinet)
                {
                    if (availableSoftwareToAdd.MatchedDevice != null)
                    {
                        if (!FindAvailableSoftwareInInventory(SystemInventory.RootNode, availableSoftwareToAdd))
                        {
                            availableSoftwaresAdded.Add(availableSoftwareToAdd);
                            DsaUtility.Logging.TraceInformation(
                                $"Software {availableSoftwareToAdd} ({availableSoftwareToAdd.Name}/{availableSoftwareToAdd.DeviceName}) does not exist in system inventory",
                                GetType());
                        }
                    }
                }
            }

            // Returning here skips the WMI queries when there is nothing to add.
            if (availableSoftwaresAdded.Count <= 0)
            {
                TraceMethodEnd("No devices to add to system inventory");
                return;
            }

            // Both WMI queries run once for all queued items. The per-item lookups below compare
            // each instance's Name with the matched device's ClassGuid.
            var wmiInstances = DsaApp.WmiSearch.ExecuteWmiQuery(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity", "ClassGuid");
            var wmiSignedDriverInstances = DsaApp.WmiSearch.ExecuteWmiQuery(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver", "ClassGuid");

            // The display labels for the child nodes are fetched once through Resources-type
            // queries, with no gather node.
            var manufacturerName = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery
            {
                Type = SystemGatherQueryType.Resources,
                ResourceKey = "Manufacturer"
            });
            var availabilityName = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery
            {
                Type = SystemGatherQueryType.Resources,
                ResourceKey = "Availability"
            });
            var statusName = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery
            {
                Type = SystemGatherQueryType.Resources,
                ResourceKey = "Status"
            });
            var driverProviderName = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery
            {
                Type = SystemGatherQueryType.Resources,
                ResourceKey = "DriverProviderName"
            });
            var driverVersionName = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery
            {
                Type = SystemGatherQueryType.Resources,
                ResourceKey = "DriverVersion"
            });
            var driverDateName = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery
            {
                Type = SystemGatherQueryType.Resources,
                ResourceKey = "DriverDate"
            });

            var pnpDeviceIdName = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery
            {
                Type = SystemGatherQueryType.Resources,
                ResourceKey = "PNPDeviceID"
            });

            foreach (var updateToAdd in availableSoftwaresAdded)
            {
                // build a new node to add to the wmi inventory tree (based on our xml inventory)
                var node = new SystemInventoryNode
                {
                    Category = updateToAdd.Category.ToString(),
                    Name = updateToAdd.DeviceName
                };


                // Cutting at "&REV" (case-insensitive) lets a device match even when its revision
                // differs. For example, VEN_148C&DEV_7646&SUBSYS_FF921043&REV_00 becomes
                // VEN_148C&DEV_7646&SUBSYS_FF921043, which is then found by containment in each
                // WMI DeviceID.
                string deviceHardwareId = updateToAdd.DeviceHardwareId;
                var indexOf = updateToAdd.DeviceHardwareId.IndexOf("&REV", StringComparison.InvariantCultureIgnoreCase);
                if (indexOf != -1)
                {
                    deviceHardwareId = updateToAdd.DeviceHardwareId.Substring(0, indexOf);
                }

                var sameClassGuidEntities =
                wmiInstances.Where(x => x.Name.Equals(updateToAdd.MatchedDevice.ClassGuid, StringComparison.InvariantCultureIgnoreCase));

                WmiInstance matchingEntity = null;
                // The loop does not stop at a hit, so when several entities of the same class
                // contain the ID, the last one wins.
                foreach (var entityInstance in sameClassGuidEntities)
                {
                    var deviceId = (string)entityInstance.Properties["DeviceID"].Value;
                    if (deviceId != null && deviceId.IndexOf(deviceHardwareId, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        DsaUtility.Logging.TraceInformation($"Found matchingEntity {entityInstance} with DeviceID {deviceId} to {deviceHardwareId}", GetType());
                        matchingEntity = entityInstance;
                    }
                }

                if (matchingEntity != null)
                {
                    // Each property becomes a child only when it is present and formats to a
                    // non-blank string. Availability goes through the gather controller's own
                    // availability formatter instead of the generic WMI formatter.
                    if (matchingEntity.Properties.ContainsKey("Manufacturer"))
                    {
                        var manufacturer = DsaApp.WmiSearch.FormatWmiPropertyValue(matchingEntity.Properties["Manufacturer"], null);
                        if (!string.IsNullOrWhiteSpace(manufacturer))
                        {
                            node.Children.Add(new SystemInventoryNode
                            {
                                Category = updateToAdd.Category.ToString(),
                                Name = manufacturerName,
                                NameOnly = false,
                                Value = manufacturer
                            });
                        }
                    }

                    if (matchingEntity.Properties.ContainsKey("Availability"))
                    {
                        if (!string.IsNullOrWhiteSpace(matchingEntity.Properties["Availability"].Value?.ToString()))
                        {
                            node.Children.Add(new SystemInventoryNode
                            {
                                Category = updateToAdd.Category.ToString(),
                                Name = availabilityName,
                                NameOnly = false,
                                Value = SystemGatherController.FormatWmiDeviceAvailabilityPropertyValue(matchingEntity.Properties["Availability"].Value.ToString())
                            });
                        }
                    }

                    if (matchingEntity.Properties.ContainsKey("Status"))
                    {
                        var status = DsaApp.WmiSearch.FormatWmiPropertyValue(matchingEntity.Properties["Status"], null);
                        if (!string.IsNullOrWhiteSpace(status))
                        {
                            node.Children.Add(new SystemInventoryNode
                            {
                                Category = updateToAdd.Category.ToString(),
                                Name = statusName,
                                NameOnly = false,
                                Value = status
                            });
                        }
                    }
                }
                else
                {
                    DsaUtility.Logging.TraceInformation($"Did not find an entityInstance that matched hardware id {deviceHardwareId}", GetType());
                }

                var sameClassGuidSignedDrivers =
                wmiSignedDriverInstances.Where(x => x.Name.Equals(updateToAdd.MatchedDevice.ClassGuid, StringComparison.InvariantCultureIgnoreCase));

                WmiInstance matchingSignedDriverInstance = null;
                // The signed-driver match follows the same last-hit-wins rule as the entity match
                // above.
                foreach (var signedDriverInstance in sameClassGuidSignedDrivers)
                {
                    var deviceId = (string)signedDriverInstance.Properties["DeviceID"].Value;
                    if (deviceId != null && deviceId.IndexOf(deviceHardwareId, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        DsaUtility.Logging.TraceInformation($"Found matchingSignedDriver {signedDriverInstance} with DeviceID {deviceId} to {deviceHardwareId}", GetType());
                        matchingSignedDriverInstance = signedDriverInstance;
                    }
                }

                if (matchingSignedDriverInstance != null)
                {
                    if (matchingSignedDriverInstance.Properties.ContainsKey("DriverProviderName"))
                    {
                        var driverProvider = DsaApp.WmiSearch.FormatWmiPropertyValue(matchingSignedDriverInstance.Properties["DriverProviderName"], null);
                        if (!string.IsNullOrWhiteSpace(driverProvider))
                        {
                            node.Children.Add(new SystemInventoryNode
                            {
                                Category = updateToAdd.Category.ToString(),
                                Name = driverProviderName,
                                NameOnly = false,
                                Value = driverProvider
                            });
                        }
                    }

                    if (matchingSignedDriverInstance.Properties.ContainsKey("DriverVersion"))
                    {
                        var driverVersion = DsaApp.WmiSearch.FormatWmiPropertyValue(matchingSignedDriverInstance.Properties["DriverVersion"], null);
                        if (!string.IsNullOrWhiteSpace(driverVersion))
                        {
                            node.Children.Add(new SystemInventoryNode
                            {
                                Category = updateToAdd.Category.ToString(),
                                Name = driverVersionName,
                                NameOnly = false,
                                Value = driverVersion
                            });
                        }
                    }

                    if (matchingSignedDriverInstance.Properties.ContainsKey("DriverDate"))
                    {
                        // The raw DriverDate string is converted by the gather controller's date
                        // formatter; blank or missing values add no node.
                        if (!string.IsNullOrWhiteSpace(matchingSignedDriverInstance.Properties["DriverDate"].Value?.ToString()))
                        {
                            node.Children.Add(new SystemInventoryNode
                            {
                                Category = updateToAdd.Category.ToString(),
                                Name = driverDateName,
                                NameOnly = false,
                                Value = SystemGatherController.FormatWmiDatePropertyValue(matchingSignedDriverInstance.Properties["DriverDate"].Value.ToString())
                            });
                        }
                    }
                }
                else
                {
                    DsaUtility.Logging.TraceInformation($"Did not find a signedDriverInstance that matched signature {deviceHardwareId}", GetType());
                }

                // The PNPDeviceID child is always added, even when neither WMI match was found,
                // and it holds the full hardware ID including any REV part.
                node.Children.Add(new SystemInventoryNode
                {
                    Category = updateToAdd.Category.ToString(),
                    Name = pnpDeviceIdName,
                    NameOnly = false,
                    Value = updateToAdd.DeviceHardwareId,
                });

                // The top-level category is located by its category string. If none exists, a
                // NameOnly header is created with this node as its only child, named through a
                // Resources lookup keyed by the category.
                var requiredCategoryNodeIndex = SystemInventory.RootNode.Children.FindIndex(x => x.Category == node.Category);

                // if the WMI inventory doesn't yet contain the category, add it
                if (requiredCategoryNodeIndex == -1)
                {
                    SystemInventory.RootNode.Children.Add(new SystemInventoryNode
                    {
                        Name = SystemGatherController.ExecuteQuery(null, new SystemGatherQuery { Type = SystemGatherQueryType.Resources, ResourceKey = updateToAdd.Category.ToString() }),
                        Category = updateToAdd.Category.ToString(),
                        Value = null,
                        NameOnly = true,
                        Children = { node }
                    });

                    DsaUtility.Logging.TraceInformation($"Added new SystemInventory Category: {node.Category}", GetType());
                }

                // else just add the node to the appropriate category
                else
                {
                    // Only the first existing node in the category with the same device name is
                    // replaced by the new node.
                    var remove = SystemInventory.RootNode.Children[requiredCategoryNodeIndex].Children.FindIndex(x => x.Name == updateToAdd.DeviceName);
                    if (remove != -1)
                    {
                        SystemInventory.RootNode.Children[requiredCategoryNodeIndex].Children.RemoveAt(remove);
                        DsaUtility.Logging.TraceInformation($"Removed existing node with Name {updateToAdd.DeviceName}", GetType());
                    }

                    SystemInventory.RootNode.Children[requiredCategoryNodeIndex].Children.Add(node);
                }

                DsaUtility.Logging.TraceInformation($"Added the DeviceName {node.Name} to {node.Category}", GetType());
            }

            TraceMethodEnd($"Added {availableSoftwaresAdded.Count} devices to system inventory");
        }

        private bool FindAvailableSoftwareInInventory(SystemInventoryNode node, AvailableSoftware software)
        {
            // A node matches when its category equals the software's category and its name equals
            // either Name or DeviceName. Nodes with a null category or name are not compared, but
            // their children are still searched depth-first.
            if (node.Category != null && node.Name != null)
            {
                if (node.Category == software.Category.ToString())
                {
                    if (node.Name == software.Name || node.Name == software.DeviceName)
                    {
                        DsaUtility.Logging.TraceInformation($"Found {software} ({software.Name}/{software.DeviceName}) in {node.Category}/{node.Name}", GetType());
                        return true;
                    }
                }
            }

            if (node.Children.Count > 0)
            {
                foreach (var child in node.Children)
                {
                    if (FindAvailableSoftwareInInventory(child, software))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// check for and remove any node that doesn't have children
        /// </summary>
        private void Normalize()
        {
            // Only top-level categories are examined. After each removal the method restarts from
            // the beginning and then returns, so it never continues enumerating a list it has just
            // changed; N empty categories cause N nested calls.
            foreach (var category in SystemInventory.RootNode.Children)
            {
                if (category.Children.Count == 0)
                {
                    SystemInventory.RootNode.Children.Remove(category);
                    Normalize();
                    return;
                }
            }
        }

        /// <summary>
        /// remove node that we determined aren't relevant for the purpose of system inventory
        /// </summary>
        private bool RemoveInventoryExceptions(SystemInventoryNode node)
        {
            // The loop runs over a ToList copy, so removing from node.Children does not disturb
            // it. The result asks the caller to remove this node; the top-level call's result is
            // ignored by PopulateInventory.
            bool RemoveParent = false;

            foreach (var child in node.Children.ToList())
            {
                foreach (var systemInventoryException in SystemInventoryExceptions)
                {
                    if (child.Name == systemInventoryException.Name &&
                        child.Value == systemInventoryException.Value)
                    {
                        // we have a match, remove it
                        node.Children.Remove(child);
                        RemoveParent = RemoveParent || systemInventoryException.RemoveParent;
                    }
                    else
                    {
                        // A child that matches no exception is searched recursively once per
                        // exception entry. For example, a service group holding a "Service
                        // Name"/"BthPan" child loses that child, returns true, and is then removed
                        // by its own parent.
                        if (RemoveInventoryExceptions(child))
                        {
                            node.Children.Remove(child);
                        }
                    }
                }
            }
            return RemoveParent;
        }
    }
}
