// Stand-in for Devart LinqConnect's Devart.Data.Linq.DataContext, Table<TEntity> and CompiledQueryCache
// (a commercial library that no package feed here serves): a context over one SQLite file. A table is
// read whole through Mono.Data.Sqlite the first time it is enumerated, by the mapping attributes of its
// entity class ([Table(Name)], [Column(Name, Storage)]); LINQ queries over it run as LINQ to objects
// over the rows read. Nothing is written back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Devart.Data.Linq.Mapping;
using Mono.Data.Sqlite;

namespace Devart.Data.Linq
{
    public class DataContext : IDisposable
    {
        private readonly IDbConnection connection;

        private readonly bool ownsConnection;

        private readonly Dictionary<Type, object> tables = new Dictionary<Type, object>();

        /// <summary>
        /// connection is an SQLite connection string, e.g. "Data Source=idc.sqlite".
        /// </summary>
        public DataContext(string connection, MappingSource mappingSource)
            : this(new SqliteConnection(connection), mappingSource)
        {
            ownsConnection = true;
        }

        /// <summary>
        /// Reads through the given connection, which stays the caller's.
        /// </summary>
        public DataContext(IDbConnection connection, MappingSource mappingSource)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The table of TEntity; one instance per context, read on its first enumeration.
        /// </summary>
        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            object table;
            if (!tables.TryGetValue(typeof(TEntity), out table))
            {
                table = new Table<TEntity>(ReadRows<TEntity>);
                tables.Add(typeof(TEntity), table);
            }
            return (Table<TEntity>)table;
        }

        /// <summary>
        /// SELECT of the mapped columns (Name, else the property's name) from the mapped table (Name, else
        /// the class name); each value goes into the Storage field, else into the property.
        /// </summary>
        private List<TEntity> ReadRows<TEntity>() where TEntity : class
        {
            Type type = typeof(TEntity);
            TableAttribute table = type.GetCustomAttribute<TableAttribute>();
            var columns = (from p in type.GetProperties()
                           let column = p.GetCustomAttribute<ColumnAttribute>()
                           where column != null
                           select new
                           {
                               Name = column.Name ?? p.Name,
                               Member = (column.Storage == null) ? (MemberInfo)p :
                                        type.GetField(column.Storage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                           }).ToList();

            List<TEntity> rows = new List<TEntity>();
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT " + string.Join(", ", columns.Select(c => c.Name)) +
                                      " FROM " + ((table == null || table.Name == null) ? type.Name : table.Name);
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        TEntity row = Activator.CreateInstance<TEntity>();
                        for (int i = 0; i < columns.Count; i++)
                        {
                            FieldInfo field = columns[i].Member as FieldInfo;
                            PropertyInfo property = columns[i].Member as PropertyInfo;
                            Type memberType = (field != null) ? field.FieldType : property.PropertyType;
                            object value = ToMemberType(reader.GetValue(i), memberType);
                            if (field != null)
                            {
                                field.SetValue(row, value);
                            }
                            else
                            {
                                property.SetValue(row, value);
                            }
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        private static object ToMemberType(object value, Type memberType)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(memberType) ?? memberType, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            if (ownsConnection)
            {
                connection.Dispose();
            }
        }
    }

    public sealed class Table<TEntity> : IQueryable<TEntity> where TEntity : class
    {
        private readonly Lazy<List<TEntity>> rows;

        private readonly IQueryable<TEntity> query;

        internal Table(Func<List<TEntity>> read)
        {
            rows = new Lazy<List<TEntity>>(read);
            query = Rows().AsQueryable();
        }

        private IEnumerable<TEntity> Rows()
        {
            foreach (TEntity row in rows.Value)
            {
                yield return row;
            }
        }

        public Type ElementType
        {
            get { return query.ElementType; }
        }

        public Expression Expression
        {
            get { return query.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return query.Provider; }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return query.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Queries are not compiled to SQL here, so there is nothing to cache.
    /// </summary>
    public sealed class CompiledQueryCache
    {
        public static CompiledQueryCache RegisterDataContext(Type dataContextType)
        {
            return new CompiledQueryCache();
        }
    }
}
