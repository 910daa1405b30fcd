// Stand-in for WMI (Windows Management Instrumentation), a service of the Windows host, as the assembly
// System.Management gives it; Mono's own copy throws NotImplementedException. It holds only the members that the
// project's code calls, with the signatures of the reference assembly that the code is compiled against.
// It does the work of a WMI query over the instances of this machine, which it reads at each query from the XML
// file that the environment variable WMI_INSTANCES names (stubs/WMI/Instances.xml is an example):
//   <Instances><Instance Class="Win32_BIOS" Key="SoftwareElementID,..."><Manufacturer>...</Manufacturer>
//     <SMBIOSMajorVersion Type="UInt16">3</SMBIOSMajorVersion>...</Instance>...</Instances>
// A property is an element (its Type a System type, String if none; an array type, e.g. String[], holds Item
// elements; a property without an element is null). An
// instance's path is Class.Key="value",... of its Key properties. An association is an instance whose properties hold
// the paths of the instances it joins. The WQL it evaluates: SELECT ... FROM <class> [WHERE <property> = <value>]
// (the value quoted with ' or ", or a number; compared as text, any case; every property is returned), and
// ASSOCIATORS OF {<path>} WHERE AssocClass = <class> (the instances that the association instances of that class,
// holding the path, join to it). The namespace is not looked at: every instance is one of root\CIMV2.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ObjectGetOptions
    {
    }

    public abstract class ManagementQuery
    {
        public virtual string QueryString { get; set; }
    }

    public class ObjectQuery : ManagementQuery
    {
        public ObjectQuery()
        {
        }

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string className) : base("SELECT * FROM " + className)
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher() : this(new ObjectQuery())
        {
        }

        public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(string scope, string queryString) : this(new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ObjectQuery query)
        {
            Query = query;
        }

        public ObjectQuery Query { get; }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Repository.Query(Query.QueryString));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string className;

        public ManagementClass(string scope, string path, ObjectGetOptions options)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Repository.Query("SELECT * FROM " + className));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects.GetEnumerator());
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private List<ManagementObject>.Enumerator enumerator;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator enumerator)
            {
                this.enumerator = enumerator;
            }

            public ManagementBaseObject Current => enumerator.Current;

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            public void Dispose()
            {
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class PropertyDataCollection
    {
        private readonly List<PropertyData> properties;

        internal PropertyDataCollection(List<PropertyData> properties)
        {
            this.properties = properties;
        }

        public PropertyDataEnumerator GetEnumerator()
        {
            return new PropertyDataEnumerator(properties.GetEnumerator());
        }

        public class PropertyDataEnumerator : IEnumerator
        {
            private List<PropertyData>.Enumerator enumerator;

            internal PropertyDataEnumerator(List<PropertyData>.Enumerator enumerator)
            {
                this.enumerator = enumerator;
            }

            public PropertyData Current => enumerator.Current;

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }
        }
    }

    public class ManagementPath
    {
        internal ManagementPath(string relativePath)
        {
            RelativePath = relativePath;
        }

        public string RelativePath { get; }
    }

    public class ManagementBaseObject
    {
        internal readonly string ClassName;
        internal readonly List<PropertyData> PropertyList;

        internal ManagementBaseObject(string className, List<PropertyData> properties)
        {
            ClassName = className;
            PropertyList = properties;
        }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        public PropertyDataCollection Properties => new PropertyDataCollection(PropertyList);

        public object GetPropertyValue(string propertyName)
        {
            return PropertyList.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        /// <summary>The value as WQL compares it: text in the invariant culture.</summary>
        internal string Text(string propertyName)
        {
            return Convert.ToString(GetPropertyValue(propertyName), CultureInfo.InvariantCulture);
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, List<PropertyData> properties, string[] keys)
            : base(className, properties)
        {
            Path = new ManagementPath(keys.Length == 0
                ? className + "=@"
                : className + "." + string.Join(",", keys.Select(key => key + "=\"" + Text(key).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")));
        }

        public ManagementPath Path { get; }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>
        /// A DMTF date and time, yyyyMMddHHmmss.ffffff and the offset from UTC in minutes (e.g.
        /// 20240307140509.000000+060), as local time.
        /// </summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            var time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            var offset = int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(time.AddMinutes(-offset), DateTimeKind.Utc).ToLocalTime();
        }
    }

    /// <summary>The instances of the file that WMI_INSTANCES names, and the WQL evaluated over them.</summary>
    internal static class Repository
    {
        private const string Value = @"'(?<value>(?:[^'\\]|\\.)*)'|""(?<value>(?:[^""\\]|\\.)*)""|(?<value>[^\s'""]+)";

        private static readonly Regex Select = new Regex(
            @"^\s*SELECT\s+.+?\s+FROM\s+(?<class>\w+)(?:\s+WHERE\s+(?<property>\w+)\s*=\s*(?:" + Value + @"))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex Associators = new Regex(
            @"^\s*ASSOCIATORS\s+OF\s+\{(?<path>.+)\}\s+WHERE\s+AssocClass\s*=\s*(?<class>\w+)\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        internal static List<ManagementObject> Query(string wql)
        {
            var instances = Load();
            var select = Select.Match(wql ?? string.Empty);
            if (select.Success)
            {
                var value = Regex.Replace(select.Groups["value"].Value, @"\\(.)", "$1");
                return instances.Where(instance => IsClass(instance, select.Groups["class"].Value)
                    && (!select.Groups["property"].Success || string.Equals(instance.Text(select.Groups["property"].Value), value, StringComparison.OrdinalIgnoreCase))).ToList();
            }

            var associators = Associators.Match(wql ?? string.Empty);
            if (associators.Success)
            {
                var path = associators.Groups["path"].Value;
                var joined = instances.Where(instance => IsClass(instance, associators.Groups["class"].Value))
                    .Select(association => association.PropertyList.Select(p => Convert.ToString(p.Value, CultureInfo.InvariantCulture)).ToList())
                    .Where(paths => paths.Contains(path, StringComparer.OrdinalIgnoreCase))
                    .SelectMany(paths => paths.Where(other => !string.Equals(other, path, StringComparison.OrdinalIgnoreCase)))
                    .ToList();
                return instances.Where(instance => joined.Contains(instance.Path.RelativePath, StringComparer.OrdinalIgnoreCase)).ToList();
            }

            throw new ArgumentException("Invalid query: " + wql);
        }

        private static bool IsClass(ManagementBaseObject instance, string className)
        {
            return string.Equals(instance.ClassName, className, StringComparison.OrdinalIgnoreCase);
        }

        private static List<ManagementObject> Load()
        {
            var file = Environment.GetEnvironmentVariable("WMI_INSTANCES");
            if (string.IsNullOrEmpty(file))
            {
                throw new InvalidOperationException("WMI stand-in: the environment variable WMI_INSTANCES names no instances file");
            }

            return XDocument.Load(file).Root.Elements("Instance").Select(instance => new ManagementObject(
                (string)instance.Attribute("Class"),
                instance.Elements().Select(property => new PropertyData(property.Name.LocalName, Parse(property))).ToList(),
                ((string)instance.Attribute("Key") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))).ToList();
        }

        /// <summary>A property's value of its Type; an array (Type ending in []) of its Item elements.</summary>
        private static object Parse(XElement property)
        {
            var type = Type.GetType("System." + ((string)property.Attribute("Type") ?? "String"));
            if (!type.IsArray)
            {
                return Convert.ChangeType(property.Value, type, CultureInfo.InvariantCulture);
            }

            var items = property.Elements("Item").Select(item => Convert.ChangeType(item.Value, type.GetElementType(), CultureInfo.InvariantCulture)).ToArray();
            var array = Array.CreateInstance(type.GetElementType(), items.Length);
            Array.Copy(items, array, items.Length);
            return array;
        }
    }
}
