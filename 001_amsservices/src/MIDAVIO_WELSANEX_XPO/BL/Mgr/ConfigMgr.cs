using System.Configuration;

namespace WELSANEX.BL.Mgr
{
    public class ConfigMgr
    {
        /// <summary>
        /// Connection string "Main" z App.config
        /// </summary>
        public static string ConnectionStringMain
        {
            get { return ConfigurationManager.ConnectionStrings["Main"].ConnectionString; }
        }
    }
}
