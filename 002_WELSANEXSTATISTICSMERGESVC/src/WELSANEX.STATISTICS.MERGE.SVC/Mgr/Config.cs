/*
 * Exposes the base configuration manager in this service's namespace, adding nothing.
 */
namespace WELSANEX.SVC.STATISTICS.Mgr
{
    public class ConfigMgr : BL.Mgr.ConfigMgr
    {
        public ConfigMgr()
        {
        }
    }
}
