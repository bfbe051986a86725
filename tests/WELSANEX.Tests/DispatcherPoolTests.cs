/*
 * Tests ServiceDispatcher with the TEMPLATE dispatcher: a provider-creation failure in Init
 * reaches the caller, a running pool keeps providers busy round after round and writes a
 * MonitoringHeartbeat row, and Dispatch recovers a provider whose thread is overdue. The last test
 * checks FirmwareMgr's version criteria against a saved Driver row. The tests replace providers or
 * dispatchers with small test classes so that each failure case happens on demand.
 */
using System;
using System.Linq;
using System.Threading;
using WELSANEX.DAL.WELSANEX;
using WELSANEX.SERVICES;
using WELSANEX.SERVICES.BL;
using WELSANEX.SERVICES.Mgr;
using WELSANEX.SERVICES.TEMPLATE;
using Xunit;

namespace WELSANEX.Tests
{
    public class DispatcherPoolTests : DbTest
    {
        private static ServiceDispatcher CreateDispatcher(int poolSize)
        {
            // The short wait times keep each round quick, so the 1.5 s run in the pool test covers
            // several rounds.
            var configuration = new DispatcherCfg
            {
                Enabled = true, ServiceName = "TEMPLATE", ServiceIdentifier = "7", AssemblyName = "WELSANEX.SERVICES.TEMPLATE",
                TypeName = "WELSANEX.SERVICES.TEMPLATE.TemplateDispatcher", PoolSize = poolSize,
                DispatchWaitTime = 10, StartTrueWaitTime = 100, StartFalseWaitTime = 100, StartErrorWaitTime = 100
            };
            var dispatcher = new ServiceDispatcher();
            dispatcher.Init(new ServiceLogger(), configuration, new TemplateDispatcher());
            return dispatcher;
        }

        /// <summary>
        /// The expected finish is one second in the past, so the provider counts as overdue at
        /// once. Process never returns.
        /// </summary>
        private class HangingProvider : ProviderInterface
        {
            public string ThreadDebugInfo { get { return "hanging"; } }
            public DateTime GetExpectedFinishDateTime() { return DateTime.Now.AddSeconds(-1); }
            public void Process() { Thread.Sleep(Timeout.Infinite); }
            public string GetIdentityData() { return ".H"; }
            /// <summary>
            /// Stop does nothing here, so the test shows that Dispatch ends the hung thread without
            /// the provider's help.
            /// </summary>
            public void Stop() { }
        }

        /// <summary>
        /// Listing DispatcherInterface again lets this explicit CreateProvider replace
        /// TemplateDispatcher's for calls made through the interface. Everything else is inherited
        /// unchanged.
        /// </summary>
        private class FailingDispatcher : TemplateDispatcher, DispatcherInterface
        {
            ProviderInterface DispatcherInterface.CreateProvider(string identity) { throw new InvalidOperationException("no device list"); }
        }

        [Fact]
        public void Init_ThatFailsToCreateProviders_FailsForTheController()
        {
            // With PoolSize 2, Init has to create providers, and the test requires the
            // InvalidOperationException to reach the caller instead of being swallowed.
            var configuration = new DispatcherCfg { ServiceName = "FAILING", PoolSize = 2 };
            Assert.Throws<InvalidOperationException>(() => new ServiceDispatcher().Init(new ServiceLogger(), configuration, new FailingDispatcher()));
        }

        [Fact]
        public void Pool_RunsTemplateProvidersRoundAfterRound_AndTicksHeartbeat()
        {
            DateTime begin = DateTime.Now;
            ServiceDispatcher dispatcher = CreateDispatcher(3);
            Assert.Equal(3, dispatcher.Providers.Length);

            var thread = new Thread(dispatcher.Start);
            thread.Start();
            Thread.Sleep(1500);
            dispatcher.Stop();
            // Fails the test if the dispatch loop does not end within 5 s of Stop.
            Assert.True(thread.Join(5000));

            // Item above 2 shows that one provider ran more than two rounds after the test began.
            Assert.Contains(dispatcher.Providers, p => p.Started > begin && ((TemplateProvider)p.Provider).Item > 2);
            MonitoringHeartbeat heartbeat = Assert.Single(All<MonitoringHeartbeat>());
            Assert.Equal("TEMPLATE_7", heartbeat.ComponentCode);
            // The precision 0 compares the tick interval rounded to whole milliseconds.
            Assert.Equal(100, (heartbeat.NextTickTime - heartbeat.LastTickTime).TotalMilliseconds, 0);
            Assert.True(heartbeat.LastTickTime > begin);
        }

        [Fact]
        public void Dispatch_StopsProviderPastItsExpectedFinish_AndHandsItOutAgain()
        {
            ServiceDispatcher dispatcher = CreateDispatcher(1);
            ServiceProvider provider = dispatcher.Providers[0];
            provider.Provider = new HangingProvider();
            provider.Start();
            // Waits until the hanging provider's thread has taken the provider, so Dispatch sees
            // it busy and overdue.
            WaitUntil(() => !provider.Available);

            int selected = -1;
            // Runs Dispatch on its own thread, so a Dispatch that blocks fails through the 10 s
            // Join instead of hanging the test run.
            var dispatch = new Thread(() => selected = dispatcher.Dispatch());
            dispatch.Start();
            Assert.True(dispatch.Join(10000));
            Assert.Equal(0, selected);
            Assert.True(provider.Available);
            Assert.Contains("IsAlive=False", provider.GetThreadInfo());
        }

        [Fact]
        public void FirmwareLookup_ReadsDriverRow_AndGivesItsControllersMajorVersionCriteria()
        {
            var driver = new Driver { Name = "Switch driver", IdentityCode = "SWITCH" };
            Session.Save(driver);

            // A new Session makes FirmwareMgr read the driver from the database. The version
            // "3.12.4" gives the major-version pattern "3.%".
            Assert.Equal("[Version] LIKE '3.%'", FirmwareMgr.GetFwHwCompatibleVersionLike(new DevExpress.Xpo.Session(), driver.Id, "3.12.4"));
        }
    }
}
