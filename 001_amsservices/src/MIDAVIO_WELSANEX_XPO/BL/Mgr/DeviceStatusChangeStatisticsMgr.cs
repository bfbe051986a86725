/*
 * Counts status changes per device and day incrementally. Each run reads events with an Id above
 * the highest LastEventId stored and compares each with the device's previous event. The changes
 * are added to DeviceStatusChangeStatistic rows keyed by device and date. The out parameter
 * reports the highest event Id considered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class DeviceStatusChangeStatisticsMgr
    {
        /// <summary>
        /// Counts, per device and day, the events after the last counted one whose status differs from the device's previous event
        /// </summary>
        public void CreateStatisticChangeStatusOut(out long maxEventId)
        {
            using (var session = new SessionWelsanex())
            {
                // 0 when no statistic exists yet, so the first run reads every event.
                maxEventId = Convert.ToInt64(session.ExecuteScalar("SELECT COALESCE(MAX(LastEventId), 0) FROM DeviceStatusChangeStatistic"));
                List<DeviceEvent> events = new XPCollection<DeviceEvent>(session, CriteriaOperator.Parse("[Id] > ?", maxEventId)).OrderBy(e => e.Id).ToList();
                // With no new events, maxEventId keeps the stored value.
                if (events.Count == 0)
                    return;
                maxEventId = events.Last().Id;
                var previousStatus = new Dictionary<Device, object>();
                var changes = new List<DeviceEvent>();
                foreach (DeviceEvent deviceEvent in events)
                {
                    object status;
                    // A device's first event in the batch is compared with its latest older event
                    // in the database; later ones use the previous event in this batch. A status
                    // of null means the device had no earlier event, so nothing is counted.
                    if (!previousStatus.TryGetValue(deviceEvent.Device, out status))
                        status = session.ExecuteScalar("SELECT Status FROM DeviceEvent WHERE Device = @device AND Id < @id ORDER BY Id DESC LIMIT 1",
                            new[] { "device", "id" }, new object[] { deviceEvent.Device.Id, deviceEvent.Id });
                    if (status != null && Convert.ToInt32(status) != deviceEvent.Status)
                        changes.Add(deviceEvent);
                    previousStatus[deviceEvent.Device] = deviceEvent.Status;
                }
                foreach (var day in changes.GroupBy(e => new { e.Device, e.EventTime.Date }))
                {
                    DeviceStatusChangeStatistic statistic = new XPCollection<DeviceStatusChangeStatistic>(session, CriteriaOperator.Parse(
                        "[Device] == ? And [StatisticDate] == ?", day.Key.Device, day.Key.Date)).FirstOrDefault()
                        ?? new DeviceStatusChangeStatistic { Device = day.Key.Device, StatisticDate = day.Key.Date };
                    // Adds to the count already stored for that day, so a day split over runs
                    // accumulates.
                    statistic.ChangeCount += day.Count();
                    // Every row touched gets the batch maximum, which the next run's MAX reads.
                    statistic.LastEventId = (int)maxEventId;
                    session.Save(statistic);
                }
            }
        }
    }
}
