/*
 * Runs a Windows service, or a console host through StartConsole and StopConsole, that repeatedly
 * reads a database schedule of statistics jobs and starts each due job on its own thread. OnStart
 * connects to the database, reads timing values from the ConfigParameter record, adds the
 * DeleteExpiredDeviceEvents process to the schedule, calls ClearIsProcessing and
 * RefreshRaportSnapshot, and then starts DispatcherStatistic on mainThread. On each pass the
 * dispatcher aborts threads for jobs reported as running too long, fetches due jobs, sends
 * heartbeats and passes each job to ExecuteProcessTask. ExecuteProcessTask records the job's
 * thread in threadList, keyed by Process and ProcessPrameter. On that thread, ExecuteProcess marks
 * the schedule row as started, runs one provider chosen by the process enum, and writes the next
 * run time. OnStop aborts the dispatcher and every tracked worker.
 */
using WELSANEX.BL.Common;
using WELSANEX.BL.Mgr;
using DevExpress.Xpo;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using WELSANEX.BL;
using System.Configuration.Install;
using System.Threading;
using WELSANEX.DAL;
using WELSANEX.DAL.WELSANEX;
using System.Text.RegularExpressions;
using System.Globalization;
using WELSANEX.DAL.Extensions;
using DevExpress.Data.Filtering;
using WELSANEX.SERVICES.BL;
using WELSANEX.SERVICES.BL.Mgr;
using WELSANEX.UI.WIN.REPORTS;

namespace WELSANEX.SVC.STATISTICS
{
    public class Service : ServiceBase
    {
        /// <summary>
        /// These defaults are replaced in OnStart from ConfigParameter before mainThread starts, so
        /// the dispatcher always works with the configured values.
        /// </summary>
        private int intervalWhenErrorInMinutes = 10;
        /// <summary>
        /// Seconds between dispatcher passes, used as 1000 * value milliseconds; for example, 60
        /// gives a 60000 ms sleep and the same interval for the service heartbeat.
        /// </summary>
        private int timeSleepChcekProcessInSeconds = 60;
        /// <summary>
        /// The limit in minutes passed to SetEndForProcessExecutedTooLong on every dispatcher pass.
        /// </summary>
        private int maxExecutionTimeProcessInMinute = 60;

        private StatisticsRaportSnapshotCfgMgr statisticsRaportSnapshotCfgMgr = new StatisticsRaportSnapshotCfgMgr();
        private StatisticMgr statisticMgr = new StatisticMgr();
        private ServiceStatisticScheduleMgr serviceStatisticScheduleMgr = new ServiceStatisticScheduleMgr();
        private ConfigParameterMgr configParameterMgr = new ConfigParameterMgr();
        /// <summary>
        /// Holds the latest worker thread per Process and ProcessPrameter pair, because
        /// ExecuteProcessTask removes any entry with the same pair before it adds a new one.
        /// Entries are never removed when a thread ends.
        /// </summary>
        private Dictionary<ServiceStatisticSchedule, Thread> threadList = new Dictionary<ServiceStatisticSchedule, Thread>();
        private Thread mainThread;

        /// <summary>
        /// Worker threads get this culture explicitly in ExecuteProcessTask, and OnStart sets it on
        /// the starting thread, so dates and numbers in log text use pl-PL formatting there.
        /// </summary>
        CultureInfo cultureInfo = new CultureInfo("pl-PL");
        /// <summary>
        /// The component name used both when registering the performance statistics file and for
        /// every WritePerformanceStatistic call.
        /// </summary>
        string performanceStatisticName = "StatisticSvc";

        private System.ComponentModel.IContainer components = null;

        public Service()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the service run outside the service control manager by calling the protected
        /// OnStart directly.
        /// </summary>
        public void StartConsole(string[] args)
        {
            this.OnStart(args);
        }

        public void StopConsole()
        {
            this.OnStop();
        }

        protected override void OnStart(string[] args)
        {
            // Passing -d launches a debugger before any start-up work. args must be non-null,
            // because Contains is called on it.
            if (args.Contains("-d"))
            {
                Debugger.Launch();
            }

            try
            {
                LogMgr.LogInfo(this, "OnStart-----------------------------------------");

                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;

                string connectionString = ConfigMgr.ConnectionStringMain;
                // The lookbehind masks everything after "password=" or "pwd=" up to the next
                // semicolon, case-insensitively. For example, "Server=x;Pwd = abc;" is logged as
                // "Server=x;Pwd = ******;".
                LogMgr.LogInfo(this, string.Format("Connect \"{0}\"", Regex.Replace(connectionString, @"(?<=(password|pwd)\s*=)[^;]*", "******", RegexOptions.IgnoreCase)));
                ServiceJobMgr.Connect(connectionString);

                // Timing values are read only here. A change to them needs a restart, while
                // DeleteExpiredDeviceEvent reads this record again on every run.
                ConfigParameter configParameter = ConfigParameterMgr.GetDB(new SessionWelsanex());

                string performanceStatisticsServiceFileName = configParameter.ServiceStatistics_PerformanceStatistics;
                // The statistics component is registered only when a file name is configured. The
                // providers still call WritePerformanceStatistic either way.
                if (!string.IsNullOrEmpty(performanceStatisticsServiceFileName))
                {
                    WelsanexPerformanceStatisticMgr.RegisterComponent(performanceStatisticName, performanceStatisticsServiceFileName);
                }

                intervalWhenErrorInMinutes = configParameter.ServiceStatistics_IntervalWhenErrorInMinutes;
                timeSleepChcekProcessInSeconds = configParameter.ServiceStatistics_TimeSleepChcekProcessInSeconds;
                maxExecutionTimeProcessInMinute = configParameter.ServiceStatistics_MaxExecutionTimeProcessInMinute;
                
                // The interval is configured in hours and converted to whole minutes. For example,
                // 1.5 becomes 90, and 0.01 becomes 0.6, which the int cast truncates to 0.
                serviceStatisticScheduleMgr.AddProcess(ServiceStatisticScheduleMgr.ProcesEn.DeleteExpiredDeviceEvents, configParameter.ServiceStatistics_DeleteDeviceEventExpired_StartTimeExe,
                (int)(configParameter.ServiceStatistics_DeleteDeviceEventExpired_IntervalExeInHours * 60), 0, true);

                // These calls run before the dispatcher thread exists, so no worker can be setting
                // IsProcessing at the same time.
                serviceStatisticScheduleMgr.ClearIsProcessing();
                
                serviceStatisticScheduleMgr.RefreshRaportSnapshot();

                // The dispatcher loops forever on its own thread so that OnStart can return to the
                // service control manager.
                mainThread = new Thread(() => DispatcherStatistic());
                mainThread.Start();

            }
            catch (Exception e)
            {
                LogMgr.LogError(this, string.Format("OnStart Error."), e);
                // Rethrowing after logging makes the service start fail instead of running without
                // a dispatcher.
                throw;
            }
        }

        void AbortThread(List<ServiceStatisticSchedule> srvStatSchCol)
        {
            // Threads are matched on the Process and ProcessPrameter values, not on the key object
            // reference, so schedule objects returned by the manager still find their stored
            // thread.
            List<KeyValuePair<ServiceStatisticSchedule, Thread>> ThreadCol = threadList.Where(t => srvStatSchCol.Any<ServiceStatisticSchedule>(s => s.Process == t.Key.Process
             && s.ProcessPrameter == t.Key.ProcessPrameter)).Select(t => t).ToList();

            AbortThread(ThreadCol);
        }

        /// <summary>
        /// Abort followed by Join blocks the caller until each thread has ended. The entries stay
        /// in threadList and are replaced the next time the same pair is started.
        /// </summary>
        void AbortThread(List<KeyValuePair<ServiceStatisticSchedule, Thread>> ThreadCol)
        {
            foreach (KeyValuePair<ServiceStatisticSchedule, Thread> kp in ThreadCol)
            {
                LogMgr.LogError(this, string.Format("AbortThread. Kill thread Process:{0} ProcessPrameter:{1}", kp.Key.Process, kp.Key.ProcessPrameter));
                kp.Value.Abort();
                kp.Value.Join();
            }
        }

        //obsługa procesów analitycznych
        void DispatcherStatistic()
        {
            LogMgr.LogInfo(this, string.Format("Parameters read maxExecutionTimeProcessInMinute:{0} [m] timeSleepChcekProcessInSeconds:{1} [s]", maxExecutionTimeProcessInMinute, timeSleepChcekProcessInSeconds));
            while (true)
            {
                try
                {
                    // Overdue jobs are ended and their threads killed before the due list is read,
                    // so a killed job's thread is gone before the same pair can be started again
                    // in this pass.
                    List<ServiceStatisticSchedule> srvStatSchCol = serviceStatisticScheduleMgr.SetEndForProcessExecutedTooLong(maxExecutionTimeProcessInMinute);
                    AbortThread(srvStatSchCol);
                    var serviceStatisticScheduleCol = serviceStatisticScheduleMgr.GetToExecute(new SessionWelsanex());
                    LogMgr.LogInfo(this, string.Format("Check statistic schedule, ProcessToExecuteCount:{0}", serviceStatisticScheduleCol.Count()));

                    // The heartbeat's expected interval equals the sleep between passes; for
                    // example, 60 seconds gives TimeSpan.FromMilliseconds(60000).
                    FM<MonitoringHeartbeatMgr>.Get.HeartbeatTick(new SessionNoLock(), "SVC.STATISTICS", TimeSpan.FromMilliseconds(1000 * timeSleepChcekProcessInSeconds));

                    // ExecuteProcessTask only starts a thread, so the loop does not wait for any
                    // job to finish. The per-job catch keeps one failed launch from skipping the
                    // remaining jobs.
                    foreach (ServiceStatisticSchedule srvStatSchd in serviceStatisticScheduleCol)
                    {
                        try
                        {
                            ExecuteProcessTask(srvStatSchd);

                            // A per-process heartbeat is sent as soon as the thread starts, not
                            // when the job ends, with the schedule's own start interval in minutes
                            // as the expected gap.
                            FM<MonitoringHeartbeatMgr>.Get.HeartbeatTick(new SessionNoLock(), string.Format("SVC.STATISTICS_{0}", srvStatSchd.Process), TimeSpan.FromMinutes(srvStatSchd.IntervalStartInMinute));
                        }
                        catch (Exception e)
                        {
                            string message = string.Format("Process:{0} Error.", Enum.GetName(typeof(ServiceStatisticScheduleMgr.ProcesEn), srvStatSchd.Process));
                            LogMgr.LogError(this, message, e);
                        }
                    }

                    Thread.Sleep(1000 * timeSleepChcekProcessInSeconds);
                }
                catch (Exception e)
                {
                    LogMgr.LogError(this, string.Format("DispatcherStatistic. Error"), e);
                    Thread.Sleep(1000 * timeSleepChcekProcessInSeconds);
                }
            }
        }

        protected override void OnStop()
        {
            LogMgr.LogInfo(this, "OnStop Start------------------------------------------");
            // The dispatcher is aborted first so it cannot start new workers while the tracked
            // ones are being aborted.
            mainThread.Abort();
            AbortThread(threadList.ToList());
            LogMgr.LogInfo(this, "OnStop End------------------------------------------");
        }

        void ExecuteProcessTask(ServiceStatisticSchedule srvStatSchd)
        {
            // Exceptions must not escape the worker thread, since an unhandled exception on a
            // thread ends the process. ExecuteProcess already catches provider errors, so this
            // catch mostly sees failures from SetStartProcess, SetEndProcess or ProcessMsg.
            Action<object> action = obj =>
            {
                try
                {
                    ExecuteProcess((ServiceStatisticSchedule)obj);
                }
                catch (Exception e)
                {
                    string message = string.Format("Process:{0} Error.", Enum.GetName(typeof(ServiceStatisticScheduleMgr.ProcesEn), srvStatSchd.Process));
                    LogMgr.LogError(message, e);
                }
            };

            Thread thread = new Thread(() => action(srvStatSchd));

            thread.CurrentCulture = cultureInfo;
            thread.CurrentUICulture = cultureInfo;

            //usuniecie wpisu dla danego procesu
            var processThread = threadList.Where(t => t.Key.Process == srvStatSchd.Process && t.Key.ProcessPrameter == srvStatSchd.ProcessPrameter).Select(t => t.Key).FirstOrDefault();
            if (processThread != null)
            {
                threadList.Remove(processThread);
            }

            //utworzenie informacji 
            threadList.Add(srvStatSchd, thread);

            // The thread is started only after it is registered, so a later AbortThread or OnStop
            // can always find it.
            thread.Start();
        }

        void ExecuteProcess(ServiceStatisticSchedule srvStatSchd)
        {
            LogMgr.LogInfo(this, string.Format("Executing statistics process {0}", ProcessMsg(srvStatSchd)));

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // The session returned here is passed on to SetEndProcess, so both the start and the
            // end updates go through the same session.
            Session session = SetStartProcess(srvStatSchd);

            try
            {                
                // Provider failures are logged and recorded as a system event but not rethrown, so
                // SetEndProcess still runs and the job is still given its next time.
                ExecuteProcessAction(srvStatSchd);
            }
            catch (Exception e)
            {
                string message = string.Format("{0} Executing Error", ProcessMsg(srvStatSchd));
                LogMgr.LogError(this, message, e);

                // The system message carries the schedule row's Id as the job identifier, with the
                // exception message as its detail.
                SystemEventMgr.AddSystemMessage(new SessionNoLock(), string.Format("Błąd podczas wykonywania zadania statystyki typ zadania={0}", srvStatSchd.Id),
                e.Message, SystemEventTypeEn.ServiceError, SystemEventMgr.SystemLogComponentEn.Other.ToString());
            }

            SetEndProcess(srvStatSchd.Id, session, sw);
        }

        private void ExecuteProcessAction(ServiceStatisticSchedule srvStatSchd)
        {
            // Process is stored as an int. A value that matches no case falls to default and does
            // nothing, yet it is still treated as a finished run with a next time.
            ServiceStatisticScheduleMgr.ProcesEn processWorker = (ServiceStatisticScheduleMgr.ProcesEn)srvStatSchd.Process;
            switch (processWorker)
            {
                case ServiceStatisticScheduleMgr.ProcesEn.StatisticReportGenerator:
                    StatisticReportSnapshotProvider(srvStatSchd);
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.SnapshotStatisticsCreate:
                    SnapshotStatisticsCreateProvider();
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.ChangeStatusStatisticCreate:
                    ChangeStatusStatisticCreateProvider(srvStatSchd);
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.AvaliabilityHourlyStatistic:
                    AvailabilityHourlyStatisticProvider(srvStatSchd);
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.AvaliabilityMovingStatistic:
                    AvailabilityMovingStatisticProvider(srvStatSchd);
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.DeleteExpiredDeviceEvents:
                    DeleteExpiredDeviceEvent(srvStatSchd);
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.CustomStatistic:
                    CustomStatisticsProvider(srvStatSchd);
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.AnaliticalStatistics:
                    AnaliticalStatisticsProvider(srvStatSchd);
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.CustomStatisticDeviceCounter:
                    CustomStatisticsDeviceCounterProvider(srvStatSchd);
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.Rating:
                    RatingProvider(srvStatSchd);
                    break;
                case ServiceStatisticScheduleMgr.ProcesEn.AvaliabilityDailyStatistic:
                    AvailabilityDailyStatisticProvider(srvStatSchd);
                    break;
                default:
                    break;
            }
        }

        private void SetEndProcess(int srvStatSchdId, Session session, Stopwatch stopWatch)
        {
            // The row is reloaded by Id through the session from SetStartProcess, and
            // CalculateNextTime works from this reloaded object.
            ServiceStatisticSchedule srvStatSchd = session.GetObjectByKey<ServiceStatisticSchedule>(srvStatSchdId);
            DateTime nextTime = serviceStatisticScheduleMgr.CalculateNextTime(srvStatSchd);

            // The update matches on Id through the criteria, writing the new NextTime and clearing
            // IsProcessing together.
            session.Update<ServiceStatisticSchedule>(() => new ServiceStatisticSchedule
            {
                NextTime = nextTime,
                IsProcessing = false
            }, CriteriaOperator.Parse("[Id] == ?", srvStatSchd.Id));

            stopWatch.Stop();

            // The duration is logged in minutes with two decimals; for example, 90 seconds appears
            // as 1.50 m.
            LogMgr.LogInfo(this, string.Format("{0} End. set next time:{1} duration:{2:0.00} m", ProcessMsg(srvStatSchd), nextTime, stopWatch.Elapsed.TotalMinutes));
        }

        private static Session SetStartProcess(ServiceStatisticSchedule srvStatSchd)
        {
            // The start time comes from UtilDAL.GetServerTime rather than the local clock.
            DateTime nowTime = UtilDAL.GetServerTime();

            SessionWelsanex session = new SessionWelsanex();

            session.Update<ServiceStatisticSchedule>(() => new ServiceStatisticSchedule
            {
                StartedTime = nowTime,
                IsProcessing = true
            }, CriteriaOperator.Parse("[Id] == ?", srvStatSchd.Id));
            return session;
        }

        string ProcessMsg(ServiceStatisticSchedule srvStatSchd)
        {
            string processPrameterName = "";
            // The configuration name is looked up only for report-generator jobs with a positive
            // parameter. For example, parameter 5 produces a suffix of space, period and the
            // quoted name of configuration 5; every other job gets an empty suffix.
            if (srvStatSchd.ProcessPrameter > 0 && srvStatSchd.Process == (int)ServiceStatisticScheduleMgr.ProcesEn.StatisticReportGenerator)
            {
                var srCfg = statisticsRaportSnapshotCfgMgr.GetById(new Session(), srvStatSchd.ProcessPrameter);
                processPrameterName = string.Format(" .\"{0}\"", srCfg.Name);
            }
            return string.Format("Proces: \"{0}\"{1} ", Enum.GetName(typeof(ServiceStatisticScheduleMgr.ProcesEn), srvStatSchd.Process), processPrameterName);
        }

        #region Process

        /// <summary>
        /// Reading the record on every run lets a change to the batch size or the stored-procedure
        /// flag take effect without a restart.
        /// </summary>
        void DeleteExpiredDeviceEvent(ServiceStatisticSchedule srvStatSchd)
        {
            ConfigParameter configParameter = ConfigParameterMgr.GetDB(new SessionWelsanex());

            Stopwatch performanceSW = Stopwatch.StartNew();
            LogMgr.LogInfo(string.Format("DeleteExpiredEvents start id={0} proces={1} param={2}", srvStatSchd.Id, srvStatSchd.Process, srvStatSchd.ProcessPrameter));

            DeviceEventMgr deviceEventMgr = new DeviceEventMgr();
            deviceEventMgr.DeleteDeviceEventExpiredStorageTime(configParameter.ServiceStatistics_DeleteDeviceEventExpired_MaxNumberOfItemDeleteOneTime, configParameter.ServiceStatistics_UseStoredProcedureForDeleteEvents);
            
            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "DeleteExpiredDeviceEvent", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo("DeleteExpiredDeviceEvent Executed");
        }

        void ChangeStatusStatisticCreateProvider(ServiceStatisticSchedule srvStatSchd)
        {
            Stopwatch performanceSW = Stopwatch.StartNew();

            long maxEventId = 0;
            DeviceStatusChangeStatisticsMgr deviceStatusChangeMgr = new DeviceStatusChangeStatisticsMgr();
            // The returned maxEventId is used only in the log message below.
            deviceStatusChangeMgr.CreateStatisticChangeStatusOut(out maxEventId);

            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "ChangeStatusStatistic", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo(string.Format("{0} set maxEventId:{1}", ProcessMsg(srvStatSchd), maxEventId));
            LogMgr.LogInfo("ChangeStatusStatistic Executed");
        }

        void SnapshotStatisticsCreateProvider()
        {
            Stopwatch performanceSW = Stopwatch.StartNew();
            // This local instance shadows the statisticMgr field, so each run works with a new
            // manager.
            var statisticMgr = new StatisticMgr();
            statisticMgr.CreateStatisticSnapshot();
            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "SnapshotStatistic", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo("SnapshotStatistic Executed");
        }

        void AnaliticalStatisticsProvider(ServiceStatisticSchedule srvStatSchd)
        {
            Stopwatch performanceSW = Stopwatch.StartNew();
            LogMgr.LogInfo(string.Format("AnaliticalStatistic start id={0} proces={1} param={2}", srvStatSchd.Id, srvStatSchd.Process, srvStatSchd.ProcessPrameter));

            var sm = new StatisticMgr();
            // The schedule's ProcessPrameter is passed through unchanged to select what is
            // calculated.
            sm.CalculateCustomAnaliticalStatistics(srvStatSchd.ProcessPrameter);

            performanceSW.Stop();
            // Timings are written under the label "CustomStatistic", the same label
            // CustomStatisticsProvider uses, so the two jobs share one performance entry.
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "CustomStatistic", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo("AnaliticalStatistic Executed");
        }

        void CustomStatisticsProvider(ServiceStatisticSchedule srvStatSchd)
        {
            Stopwatch performanceSW = Stopwatch.StartNew();
            LogMgr.LogInfo(string.Format("CustomStatistic start id={0} proces={1} param={2}", srvStatSchd.Id, srvStatSchd.Process, srvStatSchd.ProcessPrameter));

            var sm = new StatisticMgr();
            // Unlike the analytical and device-counter variants, this call takes no schedule
            // parameter.
            sm.CalculateCustomStatistics();

            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "CustomStatistic", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo("CustomStatistic Executed");
        }

        void CustomStatisticsDeviceCounterProvider(ServiceStatisticSchedule srvStatSchd)
        {
            Stopwatch performanceSW = Stopwatch.StartNew();
            LogMgr.LogInfo(string.Format("CustomStatisticDeviceCounter start id={0} proces={1} param={2}", srvStatSchd.Id, srvStatSchd.Process, srvStatSchd.ProcessPrameter));

            var sm = new StatisticMgr();
            sm.CalculateCustomDeviceCounterStatistics(srvStatSchd.ProcessPrameter);

            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "CustomStatisticDeviceCounter", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo("CustomStatisticDeviceCounter Executed");
        }
        
        void AvailabilityDailyStatisticProvider(ServiceStatisticSchedule srvStatSchd)
        {
            Stopwatch performanceSW = Stopwatch.StartNew();
            StatisticMgr sm = new StatisticMgr();
            // The schedule's parameter is not used, so every schedule row for this process runs
            // the same calculation.
            sm.CalculateDeviceAvailabilityDailyStatistics();
            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "AvailabilityDailyStatisticProvider", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo("AvaliabilityDailyStatistic Executed");
        }

        void RatingProvider(ServiceStatisticSchedule srvStatSchd)
        {
            Stopwatch performanceSW = Stopwatch.StartNew();
            DeviceRatingMgr drMgr = new DeviceRatingMgr();
            // All rating calculations run in one call, whatever the schedule parameter holds.
            drMgr.PerformAllRatingCalculations();
            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "RatingCalculation", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo("Rating Executed");
        }

        void StatisticReportSnapshotProvider(ServiceStatisticSchedule srvStatSchd)
        {
            ReportMgr statisticsReportGeneratorMgr = new ReportMgr();
            Stopwatch performanceSW = Stopwatch.StartNew();

            // The session is disposed when the report has been written. ProcessPrameter is used as
            // the key of the snapshot configuration, and that configuration's SendToRecipients
            // value is passed to RaportToFile.
            using (var session = new SessionWelsanex())
            {
                StatisticsRaportSnapshotCfg stat = session.GetObjectByKey<StatisticsRaportSnapshotCfg>(srvStatSchd.ProcessPrameter);
                string fileName = statisticsReportGeneratorMgr.RaportToFile(stat, stat.SendToRecipients);
                LogMgr.LogInfo(this, string.Format("{0}. Wygenerowano plik \"{1}\"", ProcessMsg(srvStatSchd), fileName));
            }

            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "StatisticReportSnapshotProvider", performanceSW.ElapsedMilliseconds);
        }

        private void AvailabilityMovingStatisticProvider(ServiceStatisticSchedule srvStatSchd)
        {
            Stopwatch performanceSW = Stopwatch.StartNew();
            DeviceAvailabilityStatisticMgr deviceAvailabilityStatisticMgr = new DeviceAvailabilityStatisticMgr();

            DateTime lastStatisticDate;
            // The last statistics date returned through the out parameter is used only in the log
            // line.
            deviceAvailabilityStatisticMgr.CreateAvailabilityMovingStatistic(out lastStatisticDate);

            LogMgr.LogInfo(this, string.Format("{0} End. last statistics date:{1}", ProcessMsg(srvStatSchd), lastStatisticDate));
            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "AvailabilityMovingStatistic", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo("AvailabilityMovingStatistic Executed");
        }

        void AvailabilityHourlyStatisticProvider(ServiceStatisticSchedule srvStatSchd)
        {
            Stopwatch performanceSW = Stopwatch.StartNew();
            DeviceAvailabilityStatisticMgr deviceAvailabilityStatisticMgr = new DeviceAvailabilityStatisticMgr();
            // The hourly calculation takes no parameter from the schedule row.
            deviceAvailabilityStatisticMgr.CreateAvailabilityHourlyStatistic();

            performanceSW.Stop();
            WelsanexPerformanceStatisticMgr.WritePerformanceStatistic(performanceStatisticName, "AvailabilityHourlyStatistic", performanceSW.ElapsedMilliseconds);
            LogMgr.LogInfo("AvailabilityHourlyStatistic Executed");
        }
        #endregion Process

        #region  ----------------Windows generated code----------------

        /// <summary>
        /// Disposes the designer container when present, then lets ServiceBase release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // Service1
            // 
            this.ServiceName = "Service1";
        }
        #endregion
    }
}
