using System.Collections.Concurrent;

namespace WELSANEX.SERVICES.DRIVER
{
    /// <summary>
    /// Kontroler sterownika urządzeń, jeden na kod identyfikacyjny sterownika
    /// </summary>
    public class DriverController
    {
        private static readonly ConcurrentDictionary<string, DriverController> drivers = new ConcurrentDictionary<string, DriverController>();

        public static DriverController GetDriver(string identityCode)
        {
            return drivers.GetOrAdd(identityCode ?? "", code => new DriverController());
        }

        /// <summary>
        /// Compatible firmware shares the version's major number: [Version] LIKE 'N.%'
        /// </summary>
        public string GetCompatibleFirmwareLikeCriteriaString(string version)
        {
            return string.Format("[Version] LIKE '{0}.%'", version.Split('.')[0]);
        }
    }
}
