/*
 * Base class for tests that run against one shared PostgreSQL database. The constructor connects
 * through ServiceJobMgr, opens a Session and empties the listed tables, so each test starts from
 * the same rows with serial ids counting from 1. Parallel test runs are turned off for the whole
 * assembly because every test uses that one database. The helpers write rows through the test's
 * Session, read them back through a new Session, and run a service executable as a separate
 * mono-service process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.Xpo;
using WELSANEX.BL.Mgr;
using WELSANEX.DAL.WELSANEX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELSANEX.Tests
{
    /// <summary>Each test starts on an empty database (the one .ci/run creates), but for the ConfigParameter row.</summary>
    public abstract class DbTest
    {
        protected readonly Session Session;

        protected DbTest()
        {
            ServiceJobMgr.Connect(ConfigMgr.ConnectionStringMain);
            Session = new Session();
            // RESTART IDENTITY makes the first Device saved in a test get Id 1, which tests that
            // order by Id rely on. CASCADE also empties tables whose foreign keys point at these
            // ones. ConfigParameter is not listed, so its row survives.
            Session.ExecuteScalar("TRUNCATE Device, DeviceEventType, Driver, SystemEvent, MonitoringHeartbeat, ServiceStatisticSchedule, " +
                "StatisticsRaportSnapshotCfg, StatisticSnapshot, CustomStatistic RESTART IDENTITY CASCADE");
        }

        protected Device AddDevice(string name)
        {
            var device = new Device { Name = name };
            Session.Save(device);
            return device;
        }

        protected void AddEvent(Device device, DateTime time, int status, DeviceEventType eventType = null)
        {
            Session.Save(new DeviceEvent { Device = device, EventTime = time, Status = status, EventType = eventType });
        }

        protected static T[] All<T>()
        {
            // A new Session starts with an empty object cache, so this reads the rows as they are
            // now in the database, including rows written by raw SQL or by another process.
            return new XPCollection<T>(new Session(), null).ToArray();
        }

        /// <summary>Starts the service exe from its own build folder under mono-service.</summary>
        protected static Process StartService(string project, string exe)
        {
            // Swaps the tests/WELSANEX.Tests path segment for the project's path, so for example
            // .../tests/WELSANEX.Tests/bin/Debug/ becomes .../<project>/bin/Debug/.
            string folder = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "WELSANEX.Tests"), project);
            return Process.Start(new ProcessStartInfo("mono-service", string.Format("--no-daemon -l:{0}.lock {1}", Path.Combine(Path.GetTempPath(), exe), exe))
            {
                WorkingDirectory = folder,
                UseShellExecute = false
            });
        }

        /// <summary>SIGTERM once mono-service handles it: it does from when OnStart has returned.</summary>
        protected static void Terminate(Process service)
        {
            // SigCgt is a hex mask of the signals the process catches, where bit n-1 stands for
            // signal n. Bit 14 is therefore SIGTERM (15). Sending the signal before a handler is
            // installed would kill the process instead of stopping it.
            WaitUntil(() => (Convert.ToUInt64(File.ReadAllLines("/proc/" + service.Id + "/status").Single(l => l.StartsWith("SigCgt:")).Substring(7).Trim(), 16) & (1UL << 14)) != 0);
            Process.Start("kill", "-TERM " + service.Id).WaitForExit();
        }

        protected static void WaitUntil(Func<bool> condition)
        {
            // Polls up to 300 times, 100 ms apart, which is about 30 s. The final Assert checks
            // the condition again, so a timeout fails the test.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }
    }
}
