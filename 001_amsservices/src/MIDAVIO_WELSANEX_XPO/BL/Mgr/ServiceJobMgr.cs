/*
 * Sets up the process-wide XPO data layer for a connection string.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class ServiceJobMgr
    {
        /// <summary>
        /// Połączenie z bazą (XpoDefault.DataLayer)
        /// </summary>
        public static void Connect(string connectionString)
        {
            // SchemaAlreadyExists: the database must already hold the tables, because none are
            // created.
            IDataStore dataStore = XpoDefault.GetConnectionProvider(connectionString, AutoCreateOption.SchemaAlreadyExists);
            XPDictionary dict = new ReflectionDictionary();
            dict.GetDataStoreSchema(typeof(XPObjectType).Assembly, typeof(Device).Assembly);
            // The ByteSubstring function is registered globally here, so criteria that use it can
            // be evaluated on the new layer.
            CriteriaOperator.RegisterCustomFunction(new ByteSubstringFunction());
            XpoDefault.DataLayer = new ThreadSafeDataLayer(dict, dataStore);
            XpoDefault.Session = null;
        }
    }
}
