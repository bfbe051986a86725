/*
 * Dispatcher settings: an enabled flag, service name and identifier, assembly and type names, the
 * provider pool size and four wait times.
 */
namespace WELSANEX.SERVICES.BL
{
    /// <summary>
    /// Konfiguracja dispatchera (ServiceConfiguration.xml), czasy w ms
    /// </summary>
    public class DispatcherCfg
    {
        public bool Enabled;
        public string ServiceName;
        public string ServiceIdentifier;
        public string AssemblyName;
        public string TypeName;
        public int PoolSize;
        public int DispatchWaitTime;
        public int StartTrueWaitTime;
        public int StartFalseWaitTime;
        public int StartErrorWaitTime;
    }
}
