// Stand-in for Devart LinqConnect's mapping types (Devart.Data.Linq.Mapping) and its SQLite provider type
// (Devart.Data.SQLite.Linq.Provider): the attributes that 002's entities carry. DataContext reads
// TableAttribute.Name and ColumnAttribute.Name/Storage; the other values only describe the mapping.
using System;

namespace Devart.Data.Linq.Mapping
{
    public enum UpdateCheck
    {
        Always,
        Never,
        WhenChanged
    }

    public abstract class MappingSource
    {
    }

    /// <summary>
    /// The mapping given by the attributes of the entity classes.
    /// </summary>
    public sealed class AttributeMappingSource : MappingSource
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProviderAttribute : Attribute
    {
        public ProviderAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DatabaseAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public string Name { get; set; }
        public string Storage { get; set; }
        public string DbType { get; set; }
        public bool CanBeNull { get; set; }
        public bool IsPrimaryKey { get; set; }
        public UpdateCheck UpdateCheck { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssociationAttribute : Attribute
    {
        public string Name { get; set; }
        public string Storage { get; set; }
        public string ThisKey { get; set; }
        public string OtherKey { get; set; }
        public string DeleteRule { get; set; }
        public bool IsForeignKey { get; set; }
    }
}

namespace Devart.Data.SQLite.Linq.Provider
{
    /// <summary>
    /// Names the SQLite provider in [Provider]; DataContext always reads SQLite.
    /// </summary>
    public sealed class SQLiteDataProvider
    {
    }
}
