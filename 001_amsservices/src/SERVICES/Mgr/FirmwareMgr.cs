/*
 * Builds a firmware-compatibility criteria string for a given version. It loads the Driver by key
 * from the XPO session, resolves that driver's controller by its identity code, and returns the
 * criteria text that controller produces for the version.
 */
using DevExpress.Xpo;
using WELSANEX.BL.Common;
using WELSANEX.SERVICES.BL;
using WELSANEX.SERVICES.DRIVER;
using WELSANEX.DAL.WELSANEX;


namespace WELSANEX.SERVICES.Mgr
{
    public class FirmwareMgr
    {
        public static string GetFwHwCompatibleVersionLike(
            Session session,
            int driverId, string version)
        {
            Driver driver = session.GetObjectByKey<Driver>(driverId);
            
            var driverController = DriverController.GetDriver(driver.IdentityCode);

            string criteria = driverController.GetCompatibleFirmwareLikeCriteriaString(version);

            return criteria;
        }

    }
}
