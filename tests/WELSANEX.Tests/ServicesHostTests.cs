/*
 * Runs the ams-services host as a real mono-service process against the test database, then checks
 * the SystemEvent rows it writes, the heartbeat table and the lines it appends to its log file.
 * Each test notes the log length before the start and reads only what was appended after that, so
 * lines from earlier runs are not counted. The test database holds no valid licence key, so the
 * service start is refused. In the Mini test, Init fails earlier because there are too many
 * devices.
 */
using System;
using System.IO;
using System.Linq;
using WELSANEX.BL;
using WELSANEX.BL.Mgr;
using WELSANEX.DAL.WELSANEX;
using Xunit;

namespace WELSANEX.Tests
{
    public class ServicesHostTests : DbTest
    {
        private const string Host = "001_amsservices/src/ams-services";

        /// <summary>
        /// Built like the folder in StartService, so this points at the host's logs/welsanex.log
        /// next to its own build output.
        /// </summary>
        private static readonly string LogFile = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "WELSANEX.Tests"), Host), "logs", "welsanex.log");

        private static long LogLength()
        {
            // A missing file counts as length 0, so a log created during the test is read from its
            // start.
            return File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
        }

        private static string ReadLogFrom(long offset)
        {
            if (!File.Exists(LogFile))
                return "";
            // FileShare.ReadWrite allows reading while the service still holds the log open for
            // writing.
            using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(offset, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        [Fact]
        public void Start_MeetsRefusingLicence_AndStopWritesStoppedEvent()
        {
            long logStart = LogLength();
            var host = StartService(Host, "ams-services.exe");
            // Waits for the licence refusal event before sending SIGTERM, so the stop event will
            // be the second row.
            WaitUntil(() => All<SystemEvent>().Length == 1);
            Terminate(host);
            Assert.True(host.WaitForExit(30000));

            // The identity restart in DbTest makes Id follow insertion order, so index 0 is the
            // first event written.
            SystemEvent[] events = All<SystemEvent>().OrderBy(e => e.Id).ToArray();
            Assert.Equal(2, events.Length);
            Assert.Equal((int)SystemEventTypeEn.ErrorServiceMessages, events[0].EventType);
            Assert.Equal(string.Format("Service T0.TEMPLATE on {0} was not started: no valid licence key.", Environment.MachineName), events[0].Message);
            Assert.Equal((int)SystemEventTypeEn.ServiceMessages, events[1].EventType);
            Assert.Equal(string.Format("Service T0.TEMPLATE on {0} stopped.", Environment.MachineName), events[1].Message);
            // No heartbeat is expected because no dispatcher started.
            Assert.Empty(All<MonitoringHeartbeat>());
            string log = ReadLogFrom(logStart);
            Assert.Contains("ServiceController.StartDispatcher.T0.TEMPLATE:No valid licence key.", log);
            // Shows that XPO's SQL trace is routed into the service log.
            Assert.Contains("XPOTraceListener INSERT INTO SystemEvent", log);
        }

        [Fact]
        public void WelsanexMini_AllowsFiftyDevices_AndInitStopsTheStartAboveThem()
        {
            // Exactly the limit passes the check, and the one extra device added next makes it
            // fail.
            for (int i = 0; i < LicenseMgr.WelsanexMiniDeviceLimit; i++)
                AddDevice("device" + i);
            Assert.True(LicenseMgr.CheckWelsanexMiniLimits(Session));
            AddDevice("device50");
            Assert.False(LicenseMgr.CheckWelsanexMiniLimits(Session));

            long logStart = LogLength();
            var host = StartService(Host, "ams-services.exe");
            WaitUntil(() => ReadLogFrom(logStart).Contains("StartAllServices.InitFailure"));
            Terminate(host);
            Assert.True(host.WaitForExit(30000));

            Assert.Contains("WELSANEX Mini licence detected and database records limit exceeded. Exiting.", ReadLogFrom(logStart));
            // Init stops the start before any SystemEvent row is written.
            Assert.Empty(All<SystemEvent>());
        }
    }
}
