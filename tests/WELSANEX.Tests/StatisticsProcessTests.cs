/*
 * Tests the processes of the statistics service one at a time. Each test seeds devices, events or
 * statistic rows through the shared Session and runs a single ProcesEn through Run. Run stores one
 * ServiceStatisticSchedule row and calls the service's non-public ExecuteProcess by reflection, as
 * the service's loop does. Each test then reads the result tables through new sessions and expects
 * no ServiceError events, except the last test, which expects exactly one. Several processes run
 * twice to show that a second run adds no duplicate rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using WELSANEX.BL;
using WELSANEX.BL.Mgr;
using WELSANEX.DAL.Extensions;
using WELSANEX.DAL.WELSANEX;
using WELSANEX.SVC.STATISTICS;
using Xunit;
using ProcesEn = WELSANEX.BL.Mgr.ServiceStatisticScheduleMgr.ProcesEn;

namespace WELSANEX.Tests
{
    public class StatisticsProcessTests : DbTest
    {
        /// <summary>Runs the process as the service's loop does; returns the ServiceError events it wrote.</summary>
        private SystemEvent[] Run(ProcesEn process, int parameter = 0)
        {
            // Keeps exactly one schedule row, which the last test relies on when it checks
            // NextTime.
            Session.ExecuteScalar("DELETE FROM ServiceStatisticSchedule");
            var schedule = new ServiceStatisticSchedule { Process = (int)process, ProcessPrameter = parameter, IntervalStartInMinute = 60, NextTime = DateTime.Now };
            Session.Save(schedule);
            // ExecuteProcess is a non-public instance method, so it can only be reached through
            // reflection.
            typeof(Service).GetMethod("ExecuteProcess", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Service(), new object[] { schedule });
            // Only ServiceError events are returned, so Assert.Empty on the result means that the
            // process ran without error.
            return All<SystemEvent>().Where(e => e.EventType == (int)SystemEventTypeEn.ServiceError).ToArray();
        }

        private DeviceAvailabilityStatistic AddStatistic(Device device, string periodType, DateTime periodStart, double availability)
        {
            var statistic = new DeviceAvailabilityStatistic { Device = device, PeriodType = periodType, PeriodStart = periodStart, Availability = availability };
            Session.Save(statistic);
            return statistic;
        }

        private static double[] Statistics(string periodType, Func<DeviceAvailabilityStatistic, bool> where = null)
        {
            // Orders by device and then by period, and rounds to two decimals so that
            // floating-point averages compare exactly.
            return All<DeviceAvailabilityStatistic>().Where(s => s.PeriodType == periodType && (where == null || where(s)))
                .OrderBy(s => s.Device.Id).ThenBy(s => s.PeriodStart).Select(s => Math.Round(s.Availability, 2)).ToArray();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteExpiredDeviceEvents_DeletesAtMostTheLimit_OfEventsPastTheirStorageTime(bool useStoredProcedure)
        {
            // Limits deletion to two events per run, and runs once with the stored-procedure path
            // and once without it.
            Session.Update<ConfigParameter>(() => new ConfigParameter
            {
                ServiceStatistics_DeleteDeviceEventExpired_MaxNumberOfItemDeleteOneTime = 2,
                ServiceStatistics_UseStoredProcedureForDeleteEvents = useStoredProcedure
            }, null);
            var eventType = new DeviceEventType { Name = "ping", StorageTimeInDays = 10 };
            Session.Save(eventType);
            Device device = AddDevice("router");
            // With a storage time of 10 days, the events aged 20, 15 and 11 days are expired. The
            // first run deletes only two of them, 20 and 15, leaving 11 and 9. The second run
            // deletes 11, leaving 9.
            foreach (int days in new[] { 20, 15, 11, 9 })
                AddEvent(device, DateTime.Now.AddDays(-days), 1, eventType);

            Assert.Empty(Run(ProcesEn.DeleteExpiredDeviceEvents));
            Assert.Equal(new[] { 11, 9 }, All<DeviceEvent>().OrderBy(e => e.Id).Select(e => (int)Math.Round((DateTime.Now - e.EventTime).TotalDays)));
            Assert.Empty(Run(ProcesEn.DeleteExpiredDeviceEvents));
            Assert.Equal(9, (int)Math.Round((DateTime.Now - Assert.Single(All<DeviceEvent>()).EventTime).TotalDays));
        }

        [Fact]
        public void ChangeStatusStatistic_CountsChangesPerDeviceAndDay_OnlyForNewEvents()
        {
            Device device = AddDevice("router");
            Device other = AddDevice("switch");
            DateTime day = new DateTime(2026, 3, 2);
            // Statuses 1,0,0,1 give two changes on that day (1→0 and 0→1). The other device's
            // single event counts as no change, so that device gets no row.
            int[] statuses = { 1, 0, 0, 1 };
            for (int i = 0; i < statuses.Length; i++)
                AddEvent(device, day.AddHours(8 + i), statuses[i]);
            AddEvent(other, day.AddHours(10), 0);
            // The next day's midnight event (0 after the last 1) is one change there. The event
            // added after the first run (0→1) must bring that day to 2, which shows that the
            // second run counts only events newer than LastEventId.
            AddEvent(device, day.AddDays(1), 0);

            Assert.Empty(Run(ProcesEn.ChangeStatusStatisticCreate));
            AddEvent(device, day.AddDays(1).AddHours(1), 1);
            Assert.Empty(Run(ProcesEn.ChangeStatusStatisticCreate));

            DeviceStatusChangeStatistic[] statistics = All<DeviceStatusChangeStatistic>().OrderBy(s => s.StatisticDate).ToArray();
            Assert.All(statistics, s => Assert.Equal(device.Id, s.Device.Id));
            Assert.Equal(new[] { day, day.AddDays(1) }, statistics.Select(s => s.StatisticDate));
            Assert.Equal(new[] { 2, 2 }, statistics.Select(s => s.ChangeCount));
            Assert.Equal(All<DeviceEvent>().Max(e => e.Id), statistics[1].LastEventId);
        }

        [Fact]
        public void SnapshotStatistic_CountsDevicesAndThoseAvailableNow_AndWritesPerformanceLine()
        {
            string performanceFile = Path.Combine(Path.GetTempPath(), "StatisticSvcTests.csv");
            File.Delete(performanceFile);
            WelsanexPerformanceStatisticMgr.RegisterComponent("StatisticSvc", performanceFile);
            Device up = AddDevice("up");
            Device down = AddDevice("down");
            AddDevice("silent");
            // "up" is available through its 1 h-old status 1. "down" has status 0 from 1 h ago,
            // because its status 1 lies in the future. "silent" has no events. This gives 3
            // devices with 1 of them available.
            AddEvent(up, DateTime.Now.AddHours(-1), 1);
            AddEvent(down, DateTime.Now.AddHours(-2), 1);
            AddEvent(down, DateTime.Now.AddHours(-1), 0);
            AddEvent(down, DateTime.Now.AddHours(1), 1);

            Assert.Empty(Run(ProcesEn.SnapshotStatisticsCreate));

            StatisticSnapshot snapshot = Assert.Single(All<StatisticSnapshot>());
            Assert.Equal(3, snapshot.DeviceCount);
            Assert.Equal(1, snapshot.AvailableCount);
            // The performance line has the form "<date> <time>;SnapshotStatistic;<number>".
            Assert.Matches(@"^\S+ \S+;SnapshotStatistic;\d+$", File.ReadAllLines(performanceFile).Single());
        }

        [Fact]
        public void HourlyAvailability_TakesStatusAtHourStartFromEventBefore_UpToCurrentHour()
        {
            // The device is up from half past the hour three hours ago and down from a quarter
            // past the previous hour. That gives 50% for the first hour (30 of 60 minutes), 100%
            // for the second and 25% for the third (15 of 60 minutes).
            DateTime currentHour = DateTime.Today.AddHours(DateTime.Now.Hour);
            Device device = AddDevice("router");
            AddEvent(device, currentHour.AddHours(-3).AddMinutes(30), 1);
            AddEvent(device, currentHour.AddHours(-1).AddMinutes(15), 0);

            Assert.Empty(Run(ProcesEn.AvaliabilityHourlyStatistic));
            Assert.Empty(Run(ProcesEn.AvaliabilityHourlyStatistic));

            // Rows for the current hour are left out because that hour is still running. The
            // earliest row is the hour of the first event, and no earlier hours get rows.
            Assert.Equal(new[] { 50.0, 100.0, 25.0 }, Statistics("H", s => s.PeriodStart < currentHour));
            Assert.Equal(currentHour.AddHours(-3), All<DeviceAvailabilityStatistic>().Min(s => s.PeriodStart));
        }

        [Fact]
        public void DailyAvailability_AveragesHoursOfPastDaysWithoutDailyRow()
        {
            Device device = AddDevice("router");
            DateTime yesterday = DateTime.Today.AddDays(-1);
            // Yesterday's hours average to (100 + 50) / 2 = 75. Today's row is left out because
            // today is not yet a past day. The second run must not add another daily row.
            AddStatistic(device, "H", yesterday.AddHours(1), 100);
            AddStatistic(device, "H", yesterday.AddHours(2), 50);
            AddStatistic(device, "H", DateTime.Today, 10);

            Assert.Empty(Run(ProcesEn.AvaliabilityDailyStatistic));
            Assert.Empty(Run(ProcesEn.AvaliabilityDailyStatistic));

            Assert.Equal(new[] { 75.0 }, Statistics("D"));
            Assert.Equal(yesterday, All<DeviceAvailabilityStatistic>().Single(s => s.PeriodType == "D").PeriodStart);
        }

        [Fact]
        public void MovingAvailability_AveragesDailyRowsOfSevenDaysEndingAtLastOne()
        {
            Device device = AddDevice("router");
            Device old = AddDevice("retired");
            DateTime last = new DateTime(2026, 3, 10);
            // Seven days ending on 10 March are 4 to 10 March. This averages 90 and 70 to 80 and
            // leaves out the 0 from 3 March. The retired device's only row lies 8 days before the
            // last date and gets no moving row.
            AddStatistic(device, "D", last, 90);
            AddStatistic(device, "D", last.AddDays(-6), 70);
            AddStatistic(device, "D", last.AddDays(-7), 0);
            AddStatistic(old, "D", last.AddDays(-8), 100);

            Assert.Empty(Run(ProcesEn.AvaliabilityMovingStatistic));

            DeviceAvailabilityStatistic moving = All<DeviceAvailabilityStatistic>().Single(s => s.PeriodType == "M");
            Assert.Equal(device.Id, moving.Device.Id);
            Assert.Equal(last, moving.PeriodStart);
            Assert.Equal(80, moving.Availability, 2);
        }

        [Fact]
        public void Rating_FollowsThresholdsOfLatestMovingAvailability()
        {
            // Each device's older moving row holds 100 minus the value, which would give a
            // different rating, so only the latest row may count. The thresholds are at least 99
            // for 5, at least 95 for 4, at least 90 for 3, at least 75 for 2, and below that 1.
            double[] availabilities = { 99, 98.99, 95, 90, 89.99, 75, 74.99 };
            foreach (double availability in availabilities)
            {
                Device device = AddDevice("device" + availability);
                AddStatistic(device, "M", new DateTime(2026, 3, 1), 100 - availability);
                AddStatistic(device, "M", new DateTime(2026, 3, 2), availability);
            }

            Assert.Empty(Run(ProcesEn.Rating));

            Assert.Equal(new[] { 5, 4, 4, 3, 2, 2, 1 }, All<DeviceRating>().OrderBy(r => r.Device.Id).Select(r => r.Rating));
        }

        [Fact]
        public void CustomStatistics_CountEventsOfTheirType_InTotal_PerDevice_AndDevicesHavingThem()
        {
            var alarm = new DeviceEventType { Name = "alarm", StorageTimeInDays = 30 };
            var ping = new DeviceEventType { Name = "ping", StorageTimeInDays = 30 };
            Session.Save(alarm);
            Session.Save(ping);
            var statistic = new CustomStatistic { Name = "Alarms", EventType = alarm };
            Session.Save(statistic);
            Device first = AddDevice("first");
            Device second = AddDevice("second");
            Device third = AddDevice("third");
            // There are three alarm events: two on the first device and one on the second. The
            // third device has only a ping event. This gives a total of 3, per-device values of 2,
            // 1 and 0, and 2 devices that have alarms.
            AddEvent(first, DateTime.Now, 1, alarm);
            AddEvent(first, DateTime.Now, 0, alarm);
            AddEvent(second, DateTime.Now, 1, alarm);
            AddEvent(third, DateTime.Now, 1, ping);

            Assert.Empty(Run(ProcesEn.CustomStatistic));
            Assert.Equal(3, Assert.Single(All<CustomStatisticValue>()).Value);
            // Clears the values between runs so that each assertion sees only the rows of the
            // process just run.
            Session.ExecuteScalar("DELETE FROM CustomStatisticValue");

            Assert.Empty(Run(ProcesEn.AnaliticalStatistics, statistic.Id));
            Assert.Equal(new[] { 2, 1, 0 }, All<CustomStatisticValue>().OrderBy(v => v.Device.Id).Select(v => v.Value));
            Session.ExecuteScalar("DELETE FROM CustomStatisticValue");

            Assert.Empty(Run(ProcesEn.CustomStatisticDeviceCounter, statistic.Id));
            CustomStatisticValue counter = Assert.Single(All<CustomStatisticValue>());
            Assert.Null(counter.Device);
            Assert.Equal(2, counter.Value);
        }

        [Fact]
        public void StatisticReport_WritesCsvOfLatestMovingAvailability_AndMailsItToRecipients()
        {
            // The mail assertions read message files from this folder, so it is created first.
            Directory.CreateDirectory("/tmp/welsanex-mail");
            // One second earlier, so that files written within the same second as the test start
            // still pass the LastWriteTime filter.
            DateTime begin = DateTime.Now.AddSeconds(-1);
            Device device = AddDevice("router-1");
            AddStatistic(device, "M", new DateTime(2026, 3, 1), 10);
            AddStatistic(device, "M", new DateTime(2026, 3, 2), 87.5);
            // Only the latest moving value, 87.5, is expected in the CSV, written as "87.50". Both
            // recipients of the semicolon-separated list must appear in the mail.
            var cfg = new StatisticsRaportSnapshotCfg { Name = "Weekly", StartTime = DateTime.Now, IntervalInMinutes = 60, SendToRecipients = "ops@example.com; boss@example.com" };
            Session.Save(cfg);

            Assert.Empty(Run(ProcesEn.StatisticReportGenerator, cfg.Id));

            string report = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports")).GetFiles("Weekly_*.csv")
                .Where(f => f.LastWriteTime >= begin).Select(f => f.FullName).Single();
            Assert.Equal(new[] { "Device;Availability", "router-1;87.50" }, File.ReadAllLines(report));
            string mail = File.ReadAllText(new DirectoryInfo("/tmp/welsanex-mail").GetFiles().Where(f => f.LastWriteTime >= begin).Single().FullName);
            Assert.Contains("ops@example.com", mail);
            Assert.Contains("boss@example.com", mail);
            Assert.Contains(Path.GetFileName(report), mail);
        }

        [Fact]
        public void ProcessThatFails_WritesServiceErrorEvent_AndStillSetsNextTime()
        {
            AddDevice("router");

            // After the truncate, no CustomStatistic has Id 12345, so the analytical process fails
            // and writes exactly one ServiceError event.
            SystemEvent error = Assert.Single(Run(ProcesEn.AnaliticalStatistics, 12345));

            Assert.Equal(SystemEventMgr.SystemLogComponentEn.Other.ToString(), error.Component);
            // NextTime must move past now even though the process failed.
            Assert.True(Assert.Single(All<ServiceStatisticSchedule>()).NextTime > DateTime.Now);
        }
    }
}
