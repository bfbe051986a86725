/*
 * Exercises ServiceStatisticScheduleMgr against the database that DbTest provides. The tests cover
 * how a schedule row's NextTime is computed, which rows count as due, how rows that have been
 * running too long are ended, and how report configurations turn into schedule rows. One test also
 * starts the statistics service process end to end. Each test seeds rows through Session or the
 * manager, acts, then reads the results back with All<T>.
 */
using System;
using System.Linq;
using WELSANEX.BL.Mgr;
using WELSANEX.DAL.Extensions;
using WELSANEX.DAL.WELSANEX;
using Xunit;
using ProcesEn = WELSANEX.BL.Mgr.ServiceStatisticScheduleMgr.ProcesEn;

namespace WELSANEX.Tests
{
    public class StatisticsScheduleTests : DbTest
    {
        private readonly ServiceStatisticScheduleMgr scheduleMgr = new ServiceStatisticScheduleMgr();

        /// <summary>
        /// The manager reads the clock on its own, so expected times built from the test's
        /// DateTime.Now may differ slightly. A five second window either side absorbs that gap.
        /// </summary>
        private static void AssertNear(DateTime expected, DateTime actual)
        {
            Assert.InRange(actual, expected.AddSeconds(-5), expected.AddSeconds(5));
        }

        [Fact]
        public void ServiceStart_RunsDueScheduleRow_AndSetsItsNextTime()
        {
            AddDevice("router");
            // A NextTime one minute in the past makes this row due as soon as the service checks.
            var schedule = new ServiceStatisticSchedule { Process = (int)ProcesEn.SnapshotStatisticsCreate, IntervalStartInMinute = 60, NextTime = DateTime.Now.AddMinutes(-1) };
            Session.Save(schedule);
            // A one second check interval lets the wait below finish quickly.
            Session.Update<ConfigParameter>(() => new ConfigParameter { ServiceStatistics_TimeSleepChcekProcessInSeconds = 1 }, null);

            var service = StartService("002_WELSANEXSTATISTICSMERGESVC/src/WELSANEX.STATISTICS.MERGE.SVC", "WELSANEX.STATISTICS.MERGE.SVC.exe");
            bool stopped;
            try
            {
                // A row counts as run once its NextTime has moved into the future and IsProcessing
                // is cleared again.
                WaitUntil(() => All<ServiceStatisticSchedule>().Any(s => s.Id == schedule.Id && s.NextTime > DateTime.Now && !s.IsProcessing));
            }
            finally
            {
                Terminate(service);
                stopped = service.WaitForExit(10000);
                if (!stopped)
                    service.Kill();
            }
            Assert.True(stopped);
            Assert.Equal(1, Assert.Single(All<StatisticSnapshot>()).DeviceCount);
            // The new time is the old NextTime plus the 60 minute interval: from now−1 that gives
            // about now+59.
            AssertNear(schedule.NextTime.AddMinutes(60), All<ServiceStatisticSchedule>().Single(s => s.Id == schedule.Id).NextTime);
            Assert.Contains(All<ServiceStatisticSchedule>(), s => s.Process == (int)ProcesEn.DeleteExpiredDeviceEvents);
            MonitoringHeartbeat heartbeat = All<MonitoringHeartbeat>().Single(h => h.ComponentCode == "SVC.STATISTICS_" + (int)ProcesEn.SnapshotStatisticsCreate);
            Assert.Equal(60, (heartbeat.NextTickTime - heartbeat.LastTickTime).TotalMinutes, 0);
        }

        [Fact]
        public void NextTime_IsFirstSlotFromStartAtOrAfterNow_ThenFirstSlotAfterNow()
        {
            DateTime now = DateTime.Now;
            // Slots run from the start every 60 minutes: −90, −30, +30. The first at or after now
            // is +30.
            scheduleMgr.AddProcess(ProcesEn.Rating, now.AddMinutes(-90), 60, 0, false);
            ServiceStatisticSchedule schedule = Assert.Single(All<ServiceStatisticSchedule>());
            AssertNear(now.AddMinutes(30), schedule.NextTime);

            // With false as the last argument the existing row is left alone, so the interval
            // stays 60. Passing true on the next call replaces it, and a future start becomes
            // NextTime directly.
            scheduleMgr.AddProcess(ProcesEn.Rating, now.AddMinutes(-90), 20, 0, false);
            Assert.Equal(60, Assert.Single(All<ServiceStatisticSchedule>()).IntervalStartInMinute);
            scheduleMgr.AddProcess(ProcesEn.Rating, now.AddMinutes(10), 20, 0, true);
            schedule = Assert.Single(All<ServiceStatisticSchedule>());
            AssertNear(now.AddMinutes(10), schedule.NextTime);

            // Stepping by 20 from −50 gives −30, −10, +10, so the first slot after now is +10.
            // From −40 the steps are −20, 0, +20, and the 0 slot is already past at the call, so
            // the result is +20.
            schedule.NextTime = now.AddMinutes(-50);
            AssertNear(now.AddMinutes(10), scheduleMgr.CalculateNextTime(schedule));
            schedule.NextTime = now.AddMinutes(-40);
            AssertNear(now.AddMinutes(20), scheduleMgr.CalculateNextTime(schedule));

            scheduleMgr.AddProcess(ProcesEn.Rating, now.AddDays(3), 1440, 0, true);
            AssertNear(now.AddDays(3), Assert.Single(All<ServiceStatisticSchedule>()).NextTime);
        }

        [Fact]
        public void ProcessRunningTooLong_IsEnded_AndOnlyDueIdleRowsAreExecuted()
        {
            DateTime now = DateTime.Now;
            // tooLong started 121 minutes ago, past the 120 minute limit. running started only 10
            // minutes ago, and notDue is still ahead.
            var tooLong = new ServiceStatisticSchedule { Process = 1, IntervalStartInMinute = 60, NextTime = now.AddMinutes(-130), StartedTime = now.AddMinutes(-121), IsProcessing = true };
            var running = new ServiceStatisticSchedule { Process = 2, IntervalStartInMinute = 60, NextTime = now.AddMinutes(-10), StartedTime = now.AddMinutes(-10), IsProcessing = true };
            var notDue = new ServiceStatisticSchedule { Process = 3, IntervalStartInMinute = 60, NextTime = now.AddMinutes(5) };
            foreach (var schedule in new[] { tooLong, running, notDue })
                Session.Save(schedule);

            Assert.Equal(tooLong.Id, Assert.Single(scheduleMgr.SetEndForProcessExecutedTooLong(120)).Id);
            ServiceStatisticSchedule ended = All<ServiceStatisticSchedule>().Single(s => s.Id == tooLong.Id);
            Assert.False(ended.IsProcessing);
            // The ended row is rescheduled from −130 in 60 minute steps: −70, −10, +50.
            AssertNear(now.AddMinutes(50), ended.NextTime);
            // Nothing is due here: tooLong waits until +50, running still has IsProcessing set,
            // and notDue is in the future.
            Assert.Empty(scheduleMgr.GetToExecute(new SessionWelsanex()));

            // Clearing the flags makes running, due since −10, the only executable row.
            scheduleMgr.ClearIsProcessing();
            Assert.Equal(running.Id, Assert.Single(scheduleMgr.GetToExecute(new SessionWelsanex())).Id);
        }

        [Fact]
        public void RefreshRaportSnapshot_SchedulesEachReportConfiguration_AndDropsDeletedOnes()
        {
            var daily = new StatisticsRaportSnapshotCfg { Name = "Daily", StartTime = DateTime.Now.AddMinutes(-30), IntervalInMinutes = 1440 };
            var weekly = new StatisticsRaportSnapshotCfg { Name = "Weekly", StartTime = DateTime.Now.AddMinutes(30), IntervalInMinutes = 10080 };
            Session.Save(daily);
            Session.Save(weekly);
            // ProcessPrameter holds a configuration id. This row points past weekly's id, so the
            // refresh should remove it.
            Session.Save(new ServiceStatisticSchedule { Process = (int)ProcesEn.StatisticReportGenerator, ProcessPrameter = weekly.Id + 1, IntervalStartInMinute = 60, NextTime = DateTime.Now });

            scheduleMgr.RefreshRaportSnapshot();

            ServiceStatisticSchedule[] reports = All<ServiceStatisticSchedule>().OrderBy(s => s.ProcessPrameter).ToArray();
            Assert.Equal(new[] { daily.Id, weekly.Id }, reports.Select(s => s.ProcessPrameter));
            Assert.All(reports, s => Assert.Equal((int)ProcesEn.StatisticReportGenerator, s.Process));
            // A past start of −30 plus 1440 gives the first daily slot after now, about now+1410.
            AssertNear(daily.StartTime.AddMinutes(1440), reports[0].NextTime);
            // The interval is copied from the configuration rather than kept from an existing row.
            Assert.Equal(10080, reports[1].IntervalStartInMinute);
        }
    }
}
