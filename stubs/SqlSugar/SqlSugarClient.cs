// Stand-in for the SqlSugar ORM, which the package registry here does not serve: only the members
// FtData calls, over Microsoft.Data.Sqlite. Conditions and orderings are evaluated on the rows read.
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    public enum DbType
    {
        Sqlite
    }

    public enum InitKeyType
    {
        Attribute
    }

    public enum OrderByType
    {
        Asc,
        Desc
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNullable { get; set; }
        public bool IsIgnore { get; set; }
        public string ColumnDataType { get; set; }
        public string ColumnDescription { get; set; }
        public int Length { get; set; }
    }

    /// <summary>
    /// A mapped class: its table and the properties that are columns.
    /// </summary>
    internal class EntityInfo
    {
        public string Table;
        public List<PropertyInfo> Columns = new List<PropertyInfo>();
        public PropertyInfo Key;

        public static EntityInfo Of(Type type)
        {
            var info = new EntityInfo();
            var table = type.GetCustomAttribute<SugarTable>();
            info.Table = table != null ? table.TableName : type.Name;
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var col = Column(p);
                if (col != null && col.IsIgnore)
                {
                    continue;
                }
                info.Columns.Add(p);
                if (col != null && col.IsPrimaryKey)
                {
                    info.Key = p;
                }
            }
            return info;
        }

        public static SugarColumn Column(PropertyInfo p)
        {
            return p.GetCustomAttribute<SugarColumn>();
        }

        public static bool IsIdentity(PropertyInfo p)
        {
            var col = Column(p);
            return col != null && col.IsIdentity;
        }

        public static string SqlType(PropertyInfo p)
        {
            var col = Column(p);
            if (col != null && !string.IsNullOrEmpty(col.ColumnDataType))
            {
                return col.ColumnDataType;
            }
            var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(bool))
            {
                return "INTEGER";
            }
            if (t == typeof(double) || t == typeof(float) || t == typeof(decimal))
            {
                return "REAL";
            }
            if (t == typeof(DateTime))
            {
                return "DATETIME";
            }
            return col != null && col.Length > 0 ? "VARCHAR(" + col.Length + ")" : "TEXT";
        }
    }

    public class SqlSugarClient
    {
        private readonly string mConnectionString;

        /// <summary>
        /// Only the Data Source key of the connection string is kept, and every other key is
        /// dropped. SqlSugar hands the whole string to the provider.
        /// </summary>
        public SqlSugarClient(ConnectionConfig config)
        {
            var builder = new SqliteConnectionStringBuilder();
            foreach (var part in config.ConnectionString.Split(';'))
            {
                int i = part.IndexOf('=');
                if (i > 0 && part.Substring(0, i).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    builder.DataSource = part.Substring(i + 1).Trim();
                }
            }
            mConnectionString = builder.ToString();
            CodeFirst = new SugarCodeFirst(this);
            Ado = new SugarAdo(this);
        }

        public SugarCodeFirst CodeFirst { get; }

        public SugarAdo Ado { get; }

        /// <summary>
        /// A new connection is opened for each call whatever IsAutoCloseConnection says, so no call
        /// shares a connection or a transaction with another.
        /// </summary>
        internal SqliteConnection Open()
        {
            var conn = new SqliteConnection(mConnectionString);
            conn.Open();
            return conn;
        }

        internal int Execute(string sql, IList<object> values)
        {
            using (var conn = Open())
            {
                return Command(conn, sql, values).ExecuteNonQuery();
            }
        }

        internal static SqliteCommand Command(SqliteConnection conn, string sql, IList<object> values)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; values != null && i < values.Count; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        internal List<T> ReadAll<T>() where T : new()
        {
            var info = EntityInfo.Of(typeof(T));
            var list = new List<T>();
            using (var conn = Open())
            using (var reader = Command(conn, "SELECT * FROM \"" + info.Table + "\"", null).ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var p = info.Columns.FirstOrDefault(c => c.Name.Equals(reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                        if (p == null || reader.IsDBNull(i))
                        {
                            continue;
                        }
                        var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                        p.SetValue(row, t == typeof(DateTime)
                            ? reader.GetDateTime(i)
                            : Convert.ChangeType(reader.GetValue(i), t, CultureInfo.InvariantCulture));
                    }
                    list.Add(row);
                }
            }
            return list;
        }

        internal int DeleteByKey(EntityInfo info, IEnumerable<object> rows)
        {
            int count = 0;
            foreach (var row in rows)
            {
                count += Execute("DELETE FROM \"" + info.Table + "\" WHERE \"" + info.Key.Name + "\" = @p0",
                    new object[] { info.Key.GetValue(row) });
            }
            return count;
        }

        public SugarQueryable<T> Queryable<T>() where T : new()
        {
            return new SugarQueryable<T>(this);
        }

        public SugarInsertable<T> Insertable<T>(T row)
        {
            return new SugarInsertable<T>(this, new List<T> { row });
        }

        public SugarInsertable<T> Insertable<T>(List<T> rows)
        {
            return new SugarInsertable<T>(this, rows);
        }

        public SugarUpdateable<T> Updateable<T>(T row)
        {
            return new SugarUpdateable<T>(this, row);
        }

        public SugarDeleteable<T> Deleteable<T>() where T : new()
        {
            return new SugarDeleteable<T>(this);
        }
    }

    public class SugarCodeFirst
    {
        private readonly SqlSugarClient mDb;

        internal SugarCodeFirst(SqlSugarClient db)
        {
            mDb = db;
        }

        /// <summary>
        /// Creates each missing table and adds the columns an existing table lacks.
        /// </summary>
        public void InitTables(Type[] types)
        {
            using (var conn = mDb.Open())
            {
                foreach (var type in types)
                {
                    var info = EntityInfo.Of(type);
                    var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var reader = SqlSugarClient.Command(conn, "PRAGMA table_info(\"" + info.Table + "\")", null).ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            existing.Add(reader.GetString(1));
                        }
                    }
                    if (existing.Count == 0)
                    {
                        var cols = info.Columns.Select(p =>
                        {
                            var col = EntityInfo.Column(p);
                            string def = "\"" + p.Name + "\" " + EntityInfo.SqlType(p);
                            if (col != null && col.IsPrimaryKey)
                            {
                                def += col.IsIdentity ? " PRIMARY KEY AUTOINCREMENT" : " PRIMARY KEY";
                            }
                            else if (col != null && !col.IsNullable)
                            {
                                def += " NOT NULL";
                            }
                            return def;
                        });
                        SqlSugarClient.Command(conn, "CREATE TABLE \"" + info.Table + "\" (" + string.Join(", ", cols) + ")", null).ExecuteNonQuery();
                        continue;
                    }
                    foreach (var p in info.Columns.Where(c => !existing.Contains(c.Name)))
                    {
                        SqlSugarClient.Command(conn, "ALTER TABLE \"" + info.Table + "\" ADD COLUMN \"" + p.Name + "\" " + EntityInfo.SqlType(p), null).ExecuteNonQuery();
                    }
                }
            }
        }
    }

    public class SugarAdo
    {
        private readonly SqlSugarClient mDb;

        internal SugarAdo(SqlSugarClient db)
        {
            mDb = db;
        }

        public int ExecuteCommand(string sql)
        {
            return mDb.Execute(sql, null);
        }
    }

    public class SugarQueryable<T> where T : new()
    {
        private readonly SqlSugarClient mDb;
        private readonly List<Func<T, bool>> mWhere = new List<Func<T, bool>>();
        private readonly List<Tuple<Func<T, object>, bool>> mOrder = new List<Tuple<Func<T, object>, bool>>();

        internal SugarQueryable(SqlSugarClient db)
        {
            mDb = db;
        }

        public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            mWhere.Add(expression.Compile());
            return this;
        }

        /// <summary>
        /// The string must be exactly one property name. SqlSugar takes it as SQL ORDER BY text, so
        /// a value such as "Id desc" works there. Here the same value finds no property, and the
        /// sort then fails with a NullReferenceException when ToList runs.
        /// </summary>
        public SugarQueryable<T> OrderBy(string column)
        {
            var p = typeof(T).GetProperty(column, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            mOrder.Add(Tuple.Create<Func<T, object>, bool>(row => p.GetValue(row), false));
            return this;
        }

        public SugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            mOrder.Add(Tuple.Create(expression.Compile(), type == OrderByType.Desc));
            return this;
        }

        /// <summary>
        /// Every query reads the whole table through ReadAll before filtering. Count, First and
        /// ToPageList therefore each cost a full table read, where SqlSugar puts the condition,
        /// COUNT and paging into the SQL.
        /// </summary>
        public List<T> ToList()
        {
            IEnumerable<T> rows = mDb.ReadAll<T>().Where(row => mWhere.All(w => w(row)));
            IOrderedEnumerable<T> sorted = null;
            foreach (var order in mOrder)
            {
                if (sorted == null)
                {
                    sorted = order.Item2 ? rows.OrderByDescending(order.Item1) : rows.OrderBy(order.Item1);
                }
                else
                {
                    sorted = order.Item2 ? sorted.ThenByDescending(order.Item1) : sorted.ThenBy(order.Item1);
                }
            }
            return (sorted ?? rows).ToList();
        }

        public int Count()
        {
            return ToList().Count;
        }

        public T First()
        {
            return ToList().FirstOrDefault();
        }

        public List<T> ToPageList(int page, int size, ref int total)
        {
            var all = ToList();
            total = all.Count;
            return all.Skip((page - 1) * size).Take(size).ToList();
        }
    }

    public class SugarInsertable<T>
    {
        private readonly SqlSugarClient mDb;
        private readonly List<T> mRows;

        internal SugarInsertable(SqlSugarClient db, List<T> rows)
        {
            mDb = db;
            mRows = rows;
        }

        public int ExecuteCommand()
        {
            int count = 0;
            using (var conn = mDb.Open())
            {
                foreach (var row in mRows)
                {
                    count += Insert(conn, row);
                }
            }
            return count;
        }

        public int ExecuteReturnIdentity()
        {
            using (var conn = mDb.Open())
            {
                foreach (var row in mRows)
                {
                    Insert(conn, row);
                }
                return Convert.ToInt32(SqlSugarClient.Command(conn, "SELECT last_insert_rowid()", null).ExecuteScalar());
            }
        }

        private static int Insert(SqliteConnection conn, T row)
        {
            var info = EntityInfo.Of(typeof(T));
            var cols = info.Columns.Where(p => !EntityInfo.IsIdentity(p)).ToList();
            string sql = "INSERT INTO \"" + info.Table + "\" (" + string.Join(", ", cols.Select(p => "\"" + p.Name + "\""))
                + ") VALUES (" + string.Join(", ", cols.Select((p, i) => "@p" + i)) + ")";
            return SqlSugarClient.Command(conn, sql, cols.Select(p => p.GetValue(row)).ToList()).ExecuteNonQuery();
        }
    }

    public class SugarUpdateable<T>
    {
        private readonly SqlSugarClient mDb;
        private readonly T mRow;

        internal SugarUpdateable(SqlSugarClient db, T row)
        {
            mDb = db;
            mRow = row;
        }

        /// <summary>
        /// Updates every column of the row whose primary key matches.
        /// </summary>
        public int ExecuteCommand()
        {
            var info = EntityInfo.Of(typeof(T));
            var cols = info.Columns.Where(p => p != info.Key && !EntityInfo.IsIdentity(p)).ToList();
            var values = cols.Select(p => p.GetValue(mRow)).ToList();
            values.Add(info.Key.GetValue(mRow));
            string sql = "UPDATE \"" + info.Table + "\" SET " + string.Join(", ", cols.Select((p, i) => "\"" + p.Name + "\" = @p" + i))
                + " WHERE \"" + info.Key.Name + "\" = @p" + cols.Count;
            return mDb.Execute(sql, values);
        }
    }

    public class SugarDeleteable<T> where T : new()
    {
        private readonly SugarQueryable<T> mQuery;
        private readonly SqlSugarClient mDb;

        internal SugarDeleteable(SqlSugarClient db)
        {
            mDb = db;
            mQuery = db.Queryable<T>();
        }

        public SugarDeleteable<T> Where(Expression<Func<T, bool>> expression)
        {
            mQuery.Where(expression);
            return this;
        }

        /// <summary>
        /// Deletion first reads the matching rows, then sends one DELETE per row by its primary
        /// key. A class with no SugarColumn marked IsPrimaryKey therefore fails here once any row
        /// matches. SqlSugar sends a single DELETE with the condition in its WHERE clause.
        /// </summary>
        public int ExecuteCommand()
        {
            return mDb.DeleteByKey(EntityInfo.Of(typeof(T)), mQuery.ToList().Cast<object>());
        }
    }
}
