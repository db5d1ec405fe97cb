// Replacement of the SQLite4Unity3d plugin (stand-in, see README.md): the members SpriteLoader and
// SpriteData use, handing on to Microsoft.Data.Sqlite. A class is a table of its name, with a column
// for each public property not marked Ignore; values go in as parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1,
        ReadWrite = 2,
        Create = 4
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {
    }

    public class SQLiteConnection
    {
        private readonly SqliteConnection connection;

        /// <summary>
        /// storeDateTimeAsTicks is ignored here; sqlite-net uses it to store DateTime values as
        /// ticks or as text.
        /// </summary>
        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks)
        {
            var mode = openFlags.HasFlag(SQLiteOpenFlags.Create) ? SqliteOpenMode.ReadWriteCreate
                : openFlags.HasFlag(SQLiteOpenFlags.ReadWrite) ? SqliteOpenMode.ReadWrite : SqliteOpenMode.ReadOnly;
            connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = databasePath,
                Mode = mode,
                Pooling = false
            }.ToString());
            connection.Open();
        }

        /// <summary>
        /// Reads all rows into a list at once; sqlite-net's Table&lt;T&gt; returns a query that
        /// runs only when enumerated.
        /// </summary>
        public IEnumerable<T> Table<T>() where T : new()
        {
            PropertyInfo[] columns = columns_of(typeof(T));
            var rows = new List<T>();
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT " + string.Join(", ", columns.Select(c => quote(c.Name))) + " FROM " + quote(typeof(T).Name);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T row = new T();
                        for (int i = 0; i < columns.Length; i++)
                            if (!reader.IsDBNull(i))
                                columns[i].SetValue(row, Convert.ChangeType(reader.GetValue(i), columns[i].PropertyType));
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        public int Insert(object obj)
        {
            PropertyInfo[] columns = columns_of(obj.GetType());
            return execute("INSERT INTO " + quote(obj.GetType().Name) + " (" + string.Join(", ", columns.Select(c => quote(c.Name)))
                + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", obj, columns);
        }

        public int Update(object obj)
        {
            PropertyInfo[] columns = columns_of(obj.GetType());
            // Without a PrimaryKey property, key is -1 and columns[key] throws
            // IndexOutOfRangeException, where sqlite-net throws NotSupportedException; unlike
            // sqlite-net, SET here also lists the key column.
            int key = Array.FindIndex(columns, c => c.GetCustomAttribute<PrimaryKeyAttribute>() != null);
            return execute("UPDATE " + quote(obj.GetType().Name) + " SET " + string.Join(", ", columns.Select((c, i) => quote(c.Name) + " = @p" + i))
                + " WHERE " + quote(columns[key].Name) + " = @p" + key, obj, columns);
        }

        private int execute(string sql, object obj, PropertyInfo[] columns)
        {
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < columns.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, columns[i].GetValue(obj) ?? DBNull.Value);
                return cmd.ExecuteNonQuery();
            }
        }

        private static PropertyInfo[] columns_of(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetCustomAttribute<IgnoreAttribute>() == null).ToArray();
        }

        private static string quote(string name)
        {
            return "\"" + name + "\"";
        }
    }
}
