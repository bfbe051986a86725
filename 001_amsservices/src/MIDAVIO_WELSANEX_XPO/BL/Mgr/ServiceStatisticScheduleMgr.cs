/*
 * Maintains ServiceStatisticSchedule rows that drive the statistic processes, one per process and
 * parameter. Each row holds an interval in minutes, a next due time and an IsProcessing flag.
 * AddProcess and RefreshRaportSnapshot add or re-time rows, and GetToExecute returns due rows that
 * are not running. SetEndForProcessExecutedTooLong and ClearIsProcessing reset the flag. Times are
 * compared with the database server clock from UtilDAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using WELSANEX.DAL;
using WELSANEX.DAL.Extensions;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    /// <summary>
    /// Harmonogram procesów statystyk: jeden wiersz na (proces, parametr)
    /// </summary>
    public class ServiceStatisticScheduleMgr
    {
        /// <summary>
        /// Stored as ints in Process, numbered from 1 in declaration order; reordering would remap
        /// existing rows.
        /// </summary>
        public enum ProcesEn
        {
            DeleteExpiredDeviceEvents = 1,
            ChangeStatusStatisticCreate,
            SnapshotStatisticsCreate,
            AvaliabilityHourlyStatistic,
            AvaliabilityDailyStatistic,
            AvaliabilityMovingStatistic,
            CustomStatistic,
            AnaliticalStatistics,
            CustomStatisticDeviceCounter,
            Rating,
            StatisticReportGenerator
        }

        /// <summary>
        /// Next time: the first start + k * interval (k >= 0) at or after now
        /// </summary>
        public void AddProcess(ProcesEn process, DateTime start, int intervalInMinutes, int parameter, bool update)
        {
            using (var session = new SessionWelsanex())
            {
                ServiceStatisticSchedule schedule = new XPCollection<ServiceStatisticSchedule>(session,
                    CriteriaOperator.Parse("[Process] == ? And [ProcessPrameter] == ?", (int)process, parameter)).FirstOrDefault();
                // An existing row is left untouched unless update is set.
                if (schedule != null && !update)
                    return;
                schedule = schedule ?? new ServiceStatisticSchedule { Process = (int)process, ProcessPrameter = parameter };
                schedule.IntervalStartInMinute = intervalInMinutes;
                // Rounds the minutes since start up to whole intervals, never below zero. With
                // start 08:00, interval 60 and server time 10:20: 140/60 = 2.33, ceiling 3, next
                // 11:00. A future start is kept as is.
                schedule.NextTime = start.AddMinutes(intervalInMinutes * Math.Max(0, Math.Ceiling((UtilDAL.GetServerTime() - start).TotalMinutes / intervalInMinutes)));
                session.Save(schedule);
            }
        }

        /// <summary>
        /// Resets every running flag at once, so no row stays excluded from GetToExecute.
        /// </summary>
        public void ClearIsProcessing()
        {
            using (var session = new SessionWelsanex())
                session.Update<ServiceStatisticSchedule>(() => new ServiceStatisticSchedule { IsProcessing = false }, CriteriaOperator.Parse("[IsProcessing] == ?", true));
        }

        /// <summary>
        /// A report schedule per StatisticsRaportSnapshotCfg; schedules of deleted configurations removed
        /// </summary>
        public void RefreshRaportSnapshot()
        {
            using (var session = new SessionWelsanex())
            {
                List<StatisticsRaportSnapshotCfg> configurations = new XPCollection<StatisticsRaportSnapshotCfg>(session, null).ToList();
                foreach (StatisticsRaportSnapshotCfg cfg in configurations)
                    AddProcess(ProcesEn.StatisticReportGenerator, cfg.StartTime, cfg.IntervalInMinutes, cfg.Id, true);
                // Report schedules whose parameter matches no configuration Id are deleted.
                foreach (ServiceStatisticSchedule schedule in new XPCollection<ServiceStatisticSchedule>(session,
                    CriteriaOperator.Parse("[Process] == ?", (int)ProcesEn.StatisticReportGenerator)).ToList())
                    if (!configurations.Any(c => c.Id == schedule.ProcessPrameter))
                        session.Delete(schedule);
            }
        }

        /// <summary>
        /// Ends the processes running longer than maxExecutionTimeInMinutes and returns them
        /// </summary>
        public List<ServiceStatisticSchedule> SetEndForProcessExecutedTooLong(int maxExecutionTimeInMinutes)
        {
            using (var session = new SessionWelsanex())
            {
                // With a 30-minute limit at 12:00, this catches rows started before 11:30.
                List<ServiceStatisticSchedule> schedules = new XPCollection<ServiceStatisticSchedule>(session, CriteriaOperator.Parse(
                    "[IsProcessing] == ? And [StartedTime] < ?", true, UtilDAL.GetServerTime().AddMinutes(-maxExecutionTimeInMinutes))).ToList();
                foreach (ServiceStatisticSchedule schedule in schedules)
                {
                    schedule.IsProcessing = false;
                    // Moves NextTime past now so the process is not due again at once.
                    schedule.NextTime = CalculateNextTime(schedule);
                    session.Save(schedule);
                }
                return schedules;
            }
        }

        public XPCollection<ServiceStatisticSchedule> GetToExecute(Session session)
        {
            // A row is due when it is not running and NextTime is at or before the server time.
            return new XPCollection<ServiceStatisticSchedule>(session, CriteriaOperator.Parse("[IsProcessing] == ? And [NextTime] <= ?", false, UtilDAL.GetServerTime()));
        }

        /// <summary>
        /// The first NextTime + k * interval after now
        /// </summary>
        public DateTime CalculateNextTime(ServiceStatisticSchedule schedule)
        {
            int interval = schedule.IntervalStartInMinute;
            // The floor of the elapsed intervals plus one always lands after now. NextTime 09:00,
            // interval 15, now 09:40 gives floor(2.67) + 1 = 3, so 09:45. With now at 08:50,
            // floor(-0.67) + 1 = 0, so it stays 09:00.
            return schedule.NextTime.AddMinutes(interval * (Math.Floor((UtilDAL.GetServerTime() - schedule.NextTime).TotalMinutes / interval) + 1));
        }
    }
}
