/*
 * Creates a plain Session on the default XPO data layer that ServiceJobMgr.Connect sets.
 */
using DevExpress.Xpo;

namespace WELSANEX.SERVICES.BL.Mgr
{
    public class DeviceServiceMgr
    {
        public static Session CreateNewSession()
        {
            return new Session();
        }
    }
}
