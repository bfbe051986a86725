// Part of the DevExpress XPO stand-in (see Xpo.cs): how persistent classes map to tables.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace DevExpress.Xpo.Metadata
{
    public abstract class XPDictionary
    {
        private readonly ConcurrentDictionary<Type, XPClassInfo> classes = new ConcurrentDictionary<Type, XPClassInfo>();

        public XPClassInfo[] GetDataStoreSchema(params Assembly[] assemblies)
        {
            return assemblies.SelectMany(a => a.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(XPLiteObject)) && !t.IsAbstract)
                .Select(GetClassInfo).ToArray();
        }

        public XPClassInfo GetClassInfo(Type classType)
        {
            return classes.GetOrAdd(classType, t => new XPClassInfo(t));
        }
    }

    public class ReflectionDictionary : XPDictionary
    {
    }

    /// <summary>Table = class name, key = the [Key] property, columns = the other public read/write properties.</summary>
    public class XPClassInfo
    {
        public XPClassInfo(Type classType)
        {
            TableName = classType.Name;
            PropertyInfo[] properties = classType.GetProperties().Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null).ToArray();
            KeyProperty = properties.Single(p => p.IsDefined(typeof(KeyAttribute), true));
            Members = properties.Where(p => p != KeyProperty).ToArray();
        }

        public string TableName { get; private set; }
        public PropertyInfo KeyProperty { get; private set; }
        public PropertyInfo[] Members { get; private set; }

        /// <summary>The column as PostgreSQL reports it: names longer than 63 characters are cut there.</summary>
        public static string ColumnName(PropertyInfo member)
        {
            return member.Name.Length > 63 ? member.Name.Substring(0, 63) : member.Name;
        }
    }
}
