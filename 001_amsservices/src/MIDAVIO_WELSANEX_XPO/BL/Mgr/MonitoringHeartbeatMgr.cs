/*
 * Records that a component is alive by keeping one MonitoringHeartbeat per component code, stamped
 * with its last tick and its next expected tick.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class MonitoringHeartbeatMgr
    {
        /// <summary>
        /// Komponent żyje: następny sygnał oczekiwany po interval
        /// </summary>
        public void HeartbeatTick(Session session, string componentCode, TimeSpan interval)
        {
            MonitoringHeartbeat heartbeat = new XPCollection<MonitoringHeartbeat>(session, CriteriaOperator.Parse("[ComponentCode] == ?", componentCode)).FirstOrDefault()
                ?? new MonitoringHeartbeat { ComponentCode = componentCode };
            heartbeat.LastTickTime = DateTime.Now;
            // Derived from the stored LastTickTime, so both fields share one clock reading: a tick
            // at 10:00 with a 5-minute interval expects the next at 10:05.
            heartbeat.NextTickTime = heartbeat.LastTickTime + interval;
            session.Save(heartbeat);
        }
    }
}
