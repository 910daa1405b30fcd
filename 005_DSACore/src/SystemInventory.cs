/*
 * Models a tree of inventory entries. A SystemInventory owns one empty root node, and the tree
 * grows through AddNewChildNode, which creates each child, attaches it to its parent and returns
 * it for filling in.
 */
using System;
using System.Collections.Generic;

namespace DSACore
{
    #region SystemInventoryNode
    /// <summary>
    /// Represents a node in the system inventory, which can contain multiple 
    /// values/categories and child nodes.
    /// </summary>
    public class SystemInventoryNode : IEquatable<SystemInventoryNode>
    {
        #region Public Properties
        public String Name { get; set; }
        public String Category { get; set; }
        public String Value { get; set; }
        public Boolean NameOnly { get; set; }
        public Boolean IsValueVariable { get; set; }
        public List<SystemInventoryNode> Children { get; }
        #endregion

        /// <summary>
        /// Children is get-only and set only here, so it is never null and cannot be replaced.
        /// </summary>
        public SystemInventoryNode() => Children = new List<SystemInventoryNode>();

        public SystemInventoryNode AddNewChildNode()
        {
            var child = new SystemInventoryNode();
            Children.Add(child);
            return child;
        }

        /// <summary>
        /// Compares this node's own fields and its child count, not the children themselves. When
        /// both nodes have IsValueVariable set, Value is skipped, so values "a" and "b" still
        /// match.
        /// </summary>
        public Boolean Equals(SystemInventoryNode node)
        {
            if (node == null)
                return false;
            return (node.Category == Category && node.NameOnly == NameOnly && node.Name == Name
                && node.IsValueVariable == IsValueVariable &&
                (( ! node.IsValueVariable && node.Value == Value) ||
                (node.IsValueVariable)) &&
                node.Children.Count == Children.Count);
        }
    }
    #endregion

    public class SystemInventory
    {
        public SystemInventoryNode RootNode { get; }
        
        public SystemInventory() => RootNode = new SystemInventoryNode();

    }

}
