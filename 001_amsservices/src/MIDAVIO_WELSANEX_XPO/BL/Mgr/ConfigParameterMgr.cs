/*
 * Reads the first ConfigParameter row through the caller's session; First throws when the table is
 * empty.
 */
using System.Linq;
using DevExpress.Xpo;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class ConfigParameterMgr
    {
        public static ConfigParameter GetDB(Session session)
        {
            return new XPCollection<ConfigParameter>(session, null).First();
        }
    }
}
