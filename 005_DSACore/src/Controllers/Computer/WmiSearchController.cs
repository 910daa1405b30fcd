using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using DSAUtility;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// Reads WMI classes, instances and properties for detection and the system report. Classes are
    /// read once per controller and kept. A query that fails (WMI missing or refusing) is logged:
    /// a class search then gives null, an instance or property search null, a query an empty list.
    /// </summary>
    public class WmiSearchController : LoggingBaseClass
    {
        private readonly Dictionary<string, WmiClass> _classes = new Dictionary<string, WmiClass>(StringComparer.OrdinalIgnoreCase);
        private readonly object _classesLock = new object();

        public WmiClass SearchClass(string wmiNamespace, string wmiClass)
        {
            var key = wmiNamespace + "\\" + wmiClass;
            lock (_classesLock)
            {
                if (!_classes.TryGetValue(key, out var found))
                {
                    try
                    {
                        found = new WmiClass(new WmiNamespace(wmiNamespace), wmiClass);
                    }
                    catch (Exception ex)
                    {
                        DsaUtility.Logging.TraceError($"Failed to read WMI class {key}", ex, GetType());
                    }

                    _classes.Add(key, found);
                }

                return found;
            }
        }

        /// <summary>
        /// The class with only the instances whose filter property equals (Exact, any case) or
        /// contains the filter value; no filter property keeps every instance.
        /// </summary>
        public WmiClass SearchClass(string wmiNamespace, string wmiClass, string filterProperty, string filterValue, SystemGatherNodeFilterMatch filterMatch)
        {
            var found = SearchClass(wmiNamespace, wmiClass);
            if (found == null || string.IsNullOrWhiteSpace(filterProperty))
            {
                return found;
            }

            var filtered = new WmiClass(found.Namespace, found.Name, new Dictionary<string, WmiInstance>());
            foreach (var instance in found.Instances.Values)
            {
                var value = instance.Properties.TryGetValue(filterProperty, out var property) ? FormatWmiPropertyValue(property) : null;
                if (value == null || filterValue == null)
                {
                    continue;
                }

                if (filterMatch == SystemGatherNodeFilterMatch.Contains
                    ? value.IndexOf(filterValue, StringComparison.OrdinalIgnoreCase) >= 0
                    : value.Equals(filterValue, StringComparison.OrdinalIgnoreCase))
                {
                    filtered.Instances.Add(instance.Name, instance);
                }
            }

            return filtered;
        }

        public WmiInstance SearchInstance(string wmiNamespace, string wmiClass, string wmiInstance)
        {
            if (wmiInstance == null)
            {
                return null;
            }

            var found = SearchClass(wmiNamespace, wmiClass);
            return found != null && found.Instances.TryGetValue(wmiInstance, out var instance) ? instance : null;
        }

        public WmiProperty SearchProperty(string wmiNamespace, string wmiClass, string wmiInstance, string wmiProperty)
        {
            var instance = SearchInstance(wmiNamespace, wmiClass, wmiInstance);
            return wmiProperty != null && instance != null && instance.Properties.TryGetValue(wmiProperty, out var property) ? property : null;
        }

        /// <summary>
        /// Runs a WQL query. Each result is named by its keyProperty value, or by its object path
        /// when keyProperty is null (so that it can be used in ASSOCIATORS OF {...}).
        /// </summary>
        public List<WmiInstance> ExecuteWmiQuery(string wmiNamespace, string query, string keyProperty)
        {
            var instances = new List<WmiInstance>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(wmiNamespace, query))
                {
                    foreach (ManagementObject managementObject in searcher.Get())
                    {
                        instances.Add(new WmiInstance(managementObject, keyProperty));
                    }
                }
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError($"WMI query {query} in {wmiNamespace} failed", ex, GetType());
            }

            return instances;
        }

        /// <summary>
        /// The value as text; arrays are joined with ", ". Null for no value.
        /// </summary>
        public string FormatWmiPropertyValue(WmiProperty property)
        {
            switch (property?.Value)
            {
                case null:
                    return null;
                case Array array:
                    return string.Join(", ", array.Cast<object>());
                default:
                    return property.Value.ToString().Trim();
            }
        }

        /// <summary>
        /// Blanks the fill-in texts that boards and systems report instead of a real maker or model.
        /// </summary>
        public string FixComputerSystemValue(string value)
        {
            var placeholders = new[] { "To be filled by O.E.M.", "System manufacturer", "System Product Name", "Default string", "Not Applicable" };
            var trimmed = value?.Trim() ?? string.Empty;
            return placeholders.Any(placeholder => trimmed.Equals(placeholder, StringComparison.OrdinalIgnoreCase)) ? string.Empty : trimmed;
        }

        /// <summary>
        /// A property of the signed driver of the device with this name (Win32_PnPSignedDriver).
        /// </summary>
        public string GetDriverProperty(string deviceName, WmiDriverProperty driverProperty)
        {
            if (string.IsNullOrWhiteSpace(deviceName) || driverProperty == WmiDriverProperty.Unknown)
            {
                return null;
            }

            var propertyName = driverProperty == WmiDriverProperty.DeviceLocation ? "Location" : driverProperty.ToString();
            var drivers = ExecuteWmiQuery(@"root\CIMV2", $"SELECT * FROM Win32_PnPSignedDriver WHERE DeviceName = '{deviceName.Replace("\\", "\\\\").Replace("'", "\\'")}'", null);
            var driver = drivers.FirstOrDefault(instance => instance.Properties.ContainsKey(propertyName));
            return driver == null ? null : FormatWmiPropertyValue(driver.Properties[propertyName]);
        }

        public class WmiNamespace
        {
            public string Name { get; }

            public WmiNamespace(string name)
            {
                Name = name;
            }
        }

        /// <summary>
        /// A WMI class with its instances, keyed by object path; the constructor queries them.
        /// </summary>
        public class WmiClass
        {
            public WmiNamespace Namespace { get; }
            public string Name { get; }
            public Dictionary<string, WmiInstance> Instances { get; }

            public WmiClass(WmiNamespace wmiNamespace, string name)
                : this(wmiNamespace, name, new Dictionary<string, WmiInstance>())
            {
                using (var managementClass = new ManagementClass(wmiNamespace.Name, name, null))
                {
                    foreach (ManagementObject managementObject in managementClass.GetInstances())
                    {
                        var instance = new WmiInstance(managementObject, null);
                        Instances[instance.Name] = instance;
                    }
                }
            }

            internal WmiClass(WmiNamespace wmiNamespace, string name, Dictionary<string, WmiInstance> instances)
            {
                Namespace = wmiNamespace;
                Name = name;
                Instances = instances;
            }
        }

        public class WmiInstance
        {
            public string Name { get; }
            public Dictionary<string, WmiProperty> Properties { get; } = new Dictionary<string, WmiProperty>(StringComparer.OrdinalIgnoreCase);

            internal WmiInstance(ManagementObject managementObject, string keyProperty)
            {
                foreach (var property in managementObject.Properties)
                {
                    Properties[property.Name] = new WmiProperty(property.Value);
                }

                Name = keyProperty == null ? managementObject.Path.RelativePath : managementObject[keyProperty]?.ToString();
            }

            public override string ToString()
            {
                return Name;
            }
        }

        public class WmiProperty
        {
            public object Value { get; }

            public WmiProperty(object value)
            {
                Value = value;
            }
        }
    }
}
