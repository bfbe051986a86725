// Stand-in for DevExpress XPO (not served by the package registry): only the part of its API that
// WELSANEX calls. Persistent classes map to PostgreSQL tables of the same name (columns carry the
// property names, unquoted, so PostgreSQL folds them); every statement goes through Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public static class XpoDefault
    {
        public static ThreadSafeDataLayer DataLayer { get; set; }
        public static Session Session { get; set; }

        /// <summary>Parses "XpoProvider=Postgres;Server=...;User ID=...;Password=...;Database=...".</summary>
        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object provider;
            builder.TryGetValue("XpoProvider", out provider);
            // Only XpoProvider=Postgres is accepted here, and any other value throws
            // NotSupportedException, while XPO itself chooses among many database providers by
            // this key. autoCreateOption is ignored in this stub, while XPO uses it to decide
            // whether tables may be created.
            if (!"Postgres".Equals(provider as string, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("XpoProvider=" + provider);
            builder.Remove("XpoProvider");
            return new PostgreSqlConnectionProvider(builder.ConnectionString);
        }
    }

    /// <summary>Base of the persistent classes.</summary>
    public abstract class XPLiteObject
    {
    }

    /// <summary>Present for the schema calls only: this stand-in stores no type table.</summary>
    public class XPObjectType
    {
    }

    /// <summary>Marks the key property; the database generates its value (serial column).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    /// <summary>Opens a pooled connection per statement, so sessions on many threads may share it.</summary>
    public class ThreadSafeDataLayer
    {
        private static readonly TraceSwitch xpoSwitch = new TraceSwitch("XPO", "SQL statements sent to the database");

        public ThreadSafeDataLayer(XPDictionary dictionary, IDataStore provider)
        {
            Dictionary = dictionary;
            ConnectionProvider = provider;
        }

        public XPDictionary Dictionary { get; private set; }
        public IDataStore ConnectionProvider { get; private set; }

        internal T Execute<T>(string sql, string[] parameterNames, object[] parameterValues, Func<DbCommand, T> run)
        {
            Trace.WriteLineIf(xpoSwitch.TraceInfo, string.Format("{0} ({1})", sql, string.Join(", ", parameterValues)));
            using (DbConnection connection = ConnectionProvider.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < parameterNames.Length; i++)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = parameterNames[i];
                    parameter.Value = parameterValues[i] ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                return run(command);
            }
        }
    }

    /// <summary>Loads and saves persistent objects; keeps one instance per loaded row.</summary>
    public class Session : IDisposable
    {
        private readonly ThreadSafeDataLayer dataLayer = XpoDefault.DataLayer;
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public T GetObjectByKey<T>(object key)
        {
            return (T)GetObjectByKey(typeof(T), key);
        }

        public object GetObjectByKey(Type classType, object key)
        {
            object theObject;
            if (objects.TryGetValue(ObjectId(classType, key), out theObject))
                return theObject;
            XPClassInfo info = dataLayer.Dictionary.GetClassInfo(classType);
            return Load(classType, CriteriaOperator.Parse("[" + info.KeyProperty.Name + "] == ?", key)).FirstOrDefault();
        }

        public void Save(object theObject)
        {
            XPClassInfo info = dataLayer.Dictionary.GetClassInfo(theObject.GetType());
            List<object> values = info.Members.Select(m => m.GetValue(theObject)).ToList();
            object key = info.KeyProperty.GetValue(theObject);
            if (Convert.ToInt64(key) != 0)
            {
                values.Add(key);
                Execute(string.Format("UPDATE {0} SET {1} WHERE {2} = @p{3}", info.TableName,
                    string.Join(", ", info.Members.Select((m, i) => m.Name + " = @p" + i)), info.KeyProperty.Name, values.Count - 1),
                    values, command => command.ExecuteNonQuery());
                return;
            }
            key = Execute(string.Format("INSERT INTO {0} ({1}) VALUES ({2}) RETURNING {3}", info.TableName,
                string.Join(", ", info.Members.Select(m => m.Name)), string.Join(", ", info.Members.Select((m, i) => "@p" + i)), info.KeyProperty.Name),
                values, command => command.ExecuteScalar());
            info.KeyProperty.SetValue(theObject, FromDb(info.KeyProperty.PropertyType, key));
            objects[ObjectId(theObject.GetType(), key)] = theObject;
        }

        public void Delete(object theObject)
        {
            XPClassInfo info = dataLayer.Dictionary.GetClassInfo(theObject.GetType());
            object key = info.KeyProperty.GetValue(theObject);
            Execute(string.Format("DELETE FROM {0} WHERE {1} = @p0", info.TableName, info.KeyProperty.Name),
                new List<object> { key }, command => command.ExecuteNonQuery());
            objects.Remove(ObjectId(theObject.GetType(), key));
        }

        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, new string[0], new object[0]);
        }

        public object ExecuteScalar(string sql, string[] parameterNames, object[] parameterValues)
        {
            return dataLayer.Execute(sql, parameterNames, parameterValues, command => command.ExecuteScalar());
        }

        public void Dispose()
        {
            objects.Clear();
        }

        internal List<object> Load(Type classType, CriteriaOperator criteria)
        {
            XPClassInfo info = dataLayer.Dictionary.GetClassInfo(classType);
            var values = new List<object>();
            string sql = "SELECT * FROM " + info.TableName;
            if (criteria != null)
                sql += " WHERE " + CriteriaToSql.Translate(criteria, values);
            List<Dictionary<string, object>> rows = Execute(sql, values, command =>
            {
                var result = new List<Dictionary<string, object>>();
                using (DbDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.GetValue(i);
                        result.Add(row);
                    }
                return result;
            });
            var loaded = new List<object>();
            foreach (Dictionary<string, object> row in rows)
            {
                object key = row[info.KeyProperty.Name];
                string id = ObjectId(classType, key);
                object theObject;
                if (!objects.TryGetValue(id, out theObject))
                    objects[id] = theObject = Activator.CreateInstance(classType);
                info.KeyProperty.SetValue(theObject, FromDb(info.KeyProperty.PropertyType, key));
                foreach (PropertyInfo member in info.Members)
                    member.SetValue(theObject, FromDb(member.PropertyType, row[XPClassInfo.ColumnName(member)]));
                loaded.Add(theObject);
            }
            return loaded;
        }

        private T Execute<T>(string sql, List<object> values, Func<DbCommand, T> run)
        {
            return dataLayer.Execute(sql, values.Select((v, i) => "p" + i).ToArray(), values.Select(ToDb).ToArray(), run);
        }

        private object ToDb(object value)
        {
            return value is XPLiteObject ? dataLayer.Dictionary.GetClassInfo(value.GetType()).KeyProperty.GetValue(value) : value;
        }

        private object FromDb(Type type, object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (typeof(XPLiteObject).IsAssignableFrom(type))
                return GetObjectByKey(type, value);
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        private static string ObjectId(Type classType, object key)
        {
            return classType.FullName + ":" + Convert.ToString(key, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The objects of T that match the criteria (all of them when it is null), loaded on first use.</summary>
    public class XPCollection<T> : IEnumerable<T>
    {
        private readonly Session session;
        private readonly CriteriaOperator criteria;
        private List<T> objects;

        public XPCollection(Session session, CriteriaOperator criteria)
        {
            this.session = session;
            this.criteria = criteria;
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (objects == null)
                objects = session.Load(typeof(T), criteria).Cast<T>().ToList();
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
