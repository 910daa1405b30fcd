namespace DSACore.Models
{
    /// <summary>
    /// How a node's name or value is found: a resource text, WMI properties, the registry. The
    /// string fields are read from the XML attributes of the same name (passed as out arguments).
    /// </summary>
    public class SystemGatherQuery
    {
        public SystemGatherQueryType Type { get; set; }
        public string ResourceKey;
        public string WmiProperties;
        public string WmiProperty;
        public WmiDriverProperty WmiDriverProperty { get; set; }
        public string RegistryKey;
        public string RegistryValue;
        public string Format;
        public SystemGatherQueryValueConversionType Conversion { get; set; }
        public string DefaultResourceKey;

        public SystemGatherQuery DeepCopy()
        {
            return (SystemGatherQuery)MemberwiseClone();
        }
    }
}
