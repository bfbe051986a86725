/*
 * Builds device availability statistics as DeviceAvailabilityStatistic rows. Hourly "H" rows come
 * from each device's status events, and "M" rows average the last seven days of "D" rows, which
 * StatisticMgr derives from the "H" rows. The hourly pass resumes per device one hour after its
 * newest "H" row, so repeated runs add only hours completed since. GetLatestMovingStatistics reads
 * the newest "M" row per device. It uses the caller's session, while the two create methods open
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class DeviceAvailabilityStatisticMgr
    {
        /// <summary>
        /// "H" rows: for each whole hour after the device's last one (from its first event's hour), up to the current hour,
        /// the percent of the hour the device was available. Returns the number of rows made.
        /// </summary>
        public int CreateAvailabilityHourlyStatistic()
        {
            int created = 0;
            DateTime now = DateTime.Now;
            // Start of the current hour; only hours ending by then are written, so the hour in
            // progress is skipped. At 14:37, for example, the last row made starts at 13:00.
            DateTime currentHour = now.Date.AddHours(now.Hour);
            using (var session = new SessionWelsanex())
                foreach (Device device in new XPCollection<Device>(session, null).ToList())
                {
                    // MAX over no rows yields DBNull, so a device without "H" rows falls back to
                    // the hour holding its first event.
                    object start = session.ExecuteScalar("SELECT MAX(PeriodStart) + INTERVAL '1 hour' FROM DeviceAvailabilityStatistic WHERE Device = @device AND PeriodType = 'H'",
                        new[] { "device" }, new object[] { device.Id });
                    if (start is DBNull)
                        start = session.ExecuteScalar("SELECT date_trunc('hour', MIN(EventTime)) FROM DeviceEvent WHERE Device = @device", new[] { "device" }, new object[] { device.Id });
                    // A device with no events at all gets no rows.
                    if (start is DBNull)
                        continue;
                    DateTime hour = (DateTime)start;
                    // Status in force when the first hour opens; it is 0 when no event precedes
                    // it.
                    int status = DeviceEventMgr.GetStatusAt(session, device, hour);
                    // Events exactly at hour are already in status, so the range is open. Ties in
                    // EventTime go by Id, as in GetStatusAt.
                    List<DeviceEvent> events = new XPCollection<DeviceEvent>(session, CriteriaOperator.Parse("[Device] == ? And [EventTime] > ? And [EventTime] < ?", device, hour, currentHour))
                        .OrderBy(e => e.EventTime).ThenBy(e => e.Id).ToList();
                    // Shared across all hours, so each event is consumed once and status carries
                    // into the next hour.
                    int next = 0;
                    for (; hour < currentHour; hour = hour.AddHours(1), created++)
                    {
                        DateTime time = hour;
                        double availableSeconds = 0;
                        // Splits the hour at each event and counts the time before it only under
                        // status 1. With status 1 at 10:00, a change to 0 at 10:15 and back to 1
                        // at 10:45, this gives 900 s, and the tail below adds 900 s: 1800 s, 50%.
                        for (; next < events.Count && events[next].EventTime < hour.AddHours(1); next++)
                        {
                            if (status == 1)
                                availableSeconds += (events[next].EventTime - time).TotalSeconds;
                            time = events[next].EventTime;
                            status = events[next].Status;
                        }
                        if (status == 1)
                            availableSeconds += (hour.AddHours(1) - time).TotalSeconds;
                        session.Save(new DeviceAvailabilityStatistic { Device = device, PeriodType = "H", PeriodStart = hour, Availability = 100 * availableSeconds / 3600 });
                    }
                }
            return created;
        }

        /// <summary>
        /// "M" row of each device at the last "D" date: the average of its "D" rows over the 7 days ending there
        /// </summary>
        public void CreateAvailabilityMovingStatistic(out DateTime lastStatisticDate)
        {
            using (var session = new SessionWelsanex())
            {
                List<DeviceAvailabilityStatistic> daily = new XPCollection<DeviceAvailabilityStatistic>(session, CriteriaOperator.Parse("[PeriodType] == 'D'")).ToList();
                // MinValue when there are no "D" rows; the filter lambda then never runs.
                DateTime last = lastStatisticDate = daily.Count == 0 ? DateTime.MinValue : daily.Max(s => s.PeriodStart);
                // The window is the seven dates from last minus six days to last. A device whose
                // "D" rows all fall earlier gets no "M" row for this date.
                foreach (var device in daily.Where(s => s.PeriodStart > last.AddDays(-7)).GroupBy(s => s.Device))
                {
                    // An existing "M" row for this device and date is overwritten rather than
                    // duplicated when rerun.
                    DeviceAvailabilityStatistic moving = new XPCollection<DeviceAvailabilityStatistic>(session, CriteriaOperator.Parse(
                        "[Device] == ? And [PeriodType] == 'M' And [PeriodStart] == ?", device.Key, last)).FirstOrDefault()
                        ?? new DeviceAvailabilityStatistic { Device = device.Key, PeriodType = "M", PeriodStart = last };
                    // Averages only the days present; three days in the window average those
                    // three.
                    moving.Availability = device.Average(s => s.Availability);
                    session.Save(moving);
                }
            }
        }

        /// <summary>
        /// The latest "M" row of each device
        /// </summary>
        public static IEnumerable<DeviceAvailabilityStatistic> GetLatestMovingStatistics(Session session)
        {
            // Devices without any "M" row are absent from the result.
            return new XPCollection<DeviceAvailabilityStatistic>(session, CriteriaOperator.Parse("[PeriodType] == 'M'"))
                .GroupBy(s => s.Device).Select(g => g.OrderBy(s => s.PeriodStart).Last()).ToList();
        }
    }
}
