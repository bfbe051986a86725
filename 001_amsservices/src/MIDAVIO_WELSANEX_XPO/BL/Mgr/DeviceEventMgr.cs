using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class DeviceEventMgr
    {
        /// <summary>
        /// Deletes at most maxNumberOfItems events older than the storage time of their type
        /// </summary>
        public int DeleteDeviceEventExpiredStorageTime(int maxNumberOfItems, bool useStoredProcedure)
        {
            using (var session = new SessionWelsanex())
            {
                if (useStoredProcedure)
                    return Convert.ToInt32(session.ExecuteScalar("SELECT DeleteExpiredDeviceEvents(@max)", new[] { "max" }, new object[] { maxNumberOfItems }));
                int deleted = 0;
                // One limit covers all types: each type takes only what is left. Once deleted
                // reaches the limit, Take gets zero and nothing more goes.
                foreach (DeviceEventType eventType in new XPCollection<DeviceEventType>(session, null).ToList())
                    foreach (DeviceEvent deviceEvent in new XPCollection<DeviceEvent>(session, CriteriaOperator.Parse("[EventType] == ? And [EventTime] < ?",
                        eventType, DateTime.Now.AddDays(-eventType.StorageTimeInDays))).OrderBy(e => e.Id).Take(maxNumberOfItems - deleted).ToList())
                    {
                        session.Delete(deviceEvent);
                        deleted++;
                    }
                return deleted;
            }
        }

        /// <summary>
        /// Status of the device at the time: that of its latest event at or before it; unavailable (0) before its first event
        /// </summary>
        public static int GetStatusAt(Session session, Device device, DateTime time)
        {
            // At equal times the highest Id wins, the same order the hourly statistic uses.
            object status = session.ExecuteScalar("SELECT Status FROM DeviceEvent WHERE Device = @device AND EventTime <= @time ORDER BY EventTime DESC, Id DESC LIMIT 1",
                new[] { "device", "time" }, new object[] { device.Id, time });
            // With no event at or before the time, ExecuteScalar gives null, read as 0.
            return status == null ? 0 : Convert.ToInt32(status);
        }
    }
}
