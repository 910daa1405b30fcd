using System.Collections.Generic;

namespace DSACore.Models
{
    /// <summary>
    /// One node of SystemGather.xml. A WMI node stands for a class (WmiClassCollapse: its first
    /// instance; WmiClassInstances: a placeholder copied once per instance). The string and bool
    /// fields are read from the XML attributes of the same name (passed as out arguments).
    /// </summary>
    public class SystemGatherNode
    {
        public SystemReportCategory Category { get; set; }
        public SystemGatherNodeType Type { get; set; }
        public string WmiNamespace;
        public string WmiClass;
        public string WmiInstance;
        public bool Virtual;
        public bool Placeholder;
        public bool NameOnly;
        public SystemGatherNodeWmiFilterType WmiFilterType { get; set; }
        public string FilterProperty;
        public string FilterValue;
        public SystemGatherNodeFilterMatch FilterMatch { get; set; }
        public bool VariableValue;
        /// <summary>
        /// Set once a placeholder has been copied for its instances.
        /// </summary>
        public bool Expanded { get; set; }
        public SystemGatherQuery NameQuery { get; private set; } = new SystemGatherQuery();
        public SystemGatherQuery ValueQuery { get; private set; } = new SystemGatherQuery();
        public List<SystemGatherNode> Children { get; private set; } = new List<SystemGatherNode>();

        public SystemGatherNode AddNewChildNode()
        {
            var child = new SystemGatherNode();
            Children.Add(child);
            return child;
        }

        /// <summary>
        /// A copy of the node, its queries and its whole subtree.
        /// </summary>
        public SystemGatherNode DeepCopy()
        {
            var copy = (SystemGatherNode)MemberwiseClone();
            copy.NameQuery = NameQuery.DeepCopy();
            copy.ValueQuery = ValueQuery.DeepCopy();
            copy.Children = Children.ConvertAll(child => child.DeepCopy());
            return copy;
        }
    }
}
