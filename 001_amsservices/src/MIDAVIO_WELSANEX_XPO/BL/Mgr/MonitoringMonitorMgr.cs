namespace WELSANEX.BL.Mgr
{
    public class MonitoringMonitorMgr
    {
        /// <summary>
        /// Kod komponentu: name_identifier (name bez identyfikatora)
        /// </summary>
        public string BuildComponentCode(string name, string identifier)
        {
            return string.IsNullOrEmpty(identifier) ? name : name + "_" + identifier;
        }
    }
}
