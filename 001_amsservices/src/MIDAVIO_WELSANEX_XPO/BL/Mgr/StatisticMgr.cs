/*
 * Computes three kinds of statistic. A snapshot records how many devices are available now. Daily
 * "D" availability rows are built from hourly "H" rows. CustomStatistic definitions get counts
 * stored as CustomStatisticValue rows. The three custom counts share SaveValue, which runs a COUNT
 * query with the definition's event type and an optional device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class StatisticMgr
    {
        /// <summary>
        /// Number of devices and of those available now
        /// </summary>
        public void CreateStatisticSnapshot()
        {
            using (var session = new SessionWelsanex())
            {
                // One instant for the row and for every device's status lookup.
                DateTime now = DateTime.Now;
                List<Device> devices = new XPCollection<Device>(session, null).ToList();
                session.Save(new StatisticSnapshot
                {
                    SnapshotTime = now,
                    DeviceCount = devices.Count,
                    AvailableCount = devices.Count(d => DeviceEventMgr.GetStatusAt(session, d, now) == 1)
                });
            }
        }

        /// <summary>
        /// "D" = average of the "H" rows of each past day that has no "D" row yet
        /// </summary>
        public void CalculateDeviceAvailabilityDailyStatistics()
        {
            using (var session = new SessionWelsanex())
            {
                // Both types are read at once, so the existence check below runs in memory.
                List<DeviceAvailabilityStatistic> statistics = new XPCollection<DeviceAvailabilityStatistic>(session, CriteriaOperator.Parse("[PeriodType] In ('H', 'D')")).ToList();
                // Only days before today are averaged. A day gets its "D" row once and is not
                // recalculated if more "H" rows arrive later.
                foreach (var day in statistics.Where(s => s.PeriodType == "H" && s.PeriodStart < DateTime.Today).GroupBy(s => new { s.Device, s.PeriodStart.Date }).ToList())
                    if (!statistics.Any(s => s.PeriodType == "D" && s.Device == day.Key.Device && s.PeriodStart == day.Key.Date))
                        session.Save(new DeviceAvailabilityStatistic { Device = day.Key.Device, PeriodType = "D", PeriodStart = day.Key.Date, Availability = day.Average(s => s.Availability) });
            }
        }

        /// <summary>
        /// Per definition: the number of events of its type
        /// </summary>
        public void CalculateCustomStatistics()
        {
            using (var session = new SessionWelsanex())
                foreach (CustomStatistic statistic in new XPCollection<CustomStatistic>(session, null).ToList())
                    SaveValue(session, statistic, null, "SELECT COUNT(*) FROM DeviceEvent WHERE EventType = @eventType");
        }

        /// <summary>
        /// Per device: the number of its events of the definition's type
        /// </summary>
        public void CalculateCustomAnaliticalStatistics(int customStatisticId)
        {
            using (var session = new SessionWelsanex())
            {
                // The definition is loaded by key; its event type feeds every device's count.
                CustomStatistic statistic = session.GetObjectByKey<CustomStatistic>(customStatisticId);
                foreach (Device device in new XPCollection<Device>(session, null).ToList())
                    SaveValue(session, statistic, device, "SELECT COUNT(*) FROM DeviceEvent WHERE EventType = @eventType AND Device = @device");
            }
        }

        /// <summary>
        /// The number of devices having events of the definition's type
        /// </summary>
        public void CalculateCustomDeviceCounterStatistics(int customStatisticId)
        {
            using (var session = new SessionWelsanex())
                SaveValue(session, session.GetObjectByKey<CustomStatistic>(customStatisticId), null, "SELECT COUNT(DISTINCT Device) FROM DeviceEvent WHERE EventType = @eventType");
        }

        private static void SaveValue(Session session, CustomStatistic statistic, Device device, string countSql)
        {
            object count = session.ExecuteScalar(countSql, new[] { "eventType", "device" }, new object[] { statistic.EventType.Id, device?.Id });
            session.Save(new CustomStatisticValue { CustomStatistic = statistic, Device = device, CalculatedTime = DateTime.Now, Value = Convert.ToInt32(count) });
        }
    }
}
