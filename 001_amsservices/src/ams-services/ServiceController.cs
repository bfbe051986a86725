/*
 * Loads the XML configuration, sets up the XPO data layer, checks licensing, loads the listed
 * assemblies and builds one ServiceDispatcher per enabled configured dispatcher. Start then runs
 * each licensed dispatcher on its own thread, and Stop halts them. Init must run before Start or
 * Stop, because both walk the Dispatchers list it fills and use the configuration it loads. Each
 * ServiceDispatcher owns a fixed pool of ServiceProvider slots. On its own thread it loops: it
 * asks the plug-in whether there is work, picks a free slot with Dispatch, has the plug-in prepare
 * it, starts it, records a heartbeat and sleeps for a configured time that depends on the outcome.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using System.Runtime.Remoting;
using System.Reflection;
using WELSANEX.SERVICES.BL;
using WELSANEX.SERVICES.BL.Mgr;
using DevExpress.Xpo.DB;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using WELSANEX.DAL.WELSANEX;
using WELSANEX.BL;
using WELSANEX.BL.Common;
using DevExpress.Data.Filtering;
using WELSANEX.BL.Mgr;
using System.Linq.Expressions;
using DevExpress.Xpo.Helpers;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection.Emit;
using WELSANEX.RESOURCES;

namespace WELSANEX.SERVICES
{
    class ServiceController
    {
        /// <summary>
        /// Filled by Init with enabled entries only, in configuration order; Start and Stop number
        /// threads by walking this list.
        /// </summary>
        public List<ServiceDispatcher> Dispatchers;
        private ServiceConfiguration serviceConfiguration;
        ResourceMgr resources = new ResourceMgr(typeof(WelsanexServicesRes));

        /// <summary>
        /// Resolves files from the executable's folder rather than the working directory, so paths
        /// resolve the same way under the SCM and in a console.
        /// </summary>
        public static string GetEntryPath()
        {
            return Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName;
        }

        /// <summary>
        /// Returns -1 on a fatal failure (configuration unreadable, data layer setup throws,
        /// reduced-license record limit exceeded). Otherwise it returns the number of enabled
        /// dispatchers whose creation or Init threw. For example, three enabled entries with one
        /// failing returns 1 and leaves two in Dispatchers.
        /// </summary>
        public int Init()
        {
            ServiceMgr.LogTrace(this,"ServiceController.Init");
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ServiceConfiguration));
                // FileMode.Open throws if the file is absent; that exception reaches the outer
                // catch and Init returns -1.
                FileStream stream = new FileStream(Path.Combine(GetEntryPath(), "ServiceConfiguration.xml"), FileMode.Open);
                serviceConfiguration = (ServiceConfiguration)serializer.Deserialize(stream);
                // Applies the loaded configuration's culture settings to this thread before any
                // resource strings are used.
                CultureMgr.UpdateCultures(Thread.CurrentThread, serviceConfiguration);
               
                // SchemaAlreadyExists tells XPO not to create the schema, so the database must
                // already hold it.
                IDataStore dataStore = XpoDefault.GetConnectionProvider(serviceConfiguration.ConnectionString, AutoCreateOption.SchemaAlreadyExists);
                // The regex replaces everything after any "d=" up to the next semicolon;
                // "Password=abc;" is logged as "Password=**********;".
                ServiceMgr.LogInfo(string.Format("Starting WelsanexServices: Connection: {0}", Regex.Replace(serviceConfiguration.ConnectionString, "d=[^;]*", "d=**********")));

                // Each typeof only locates an assembly whose persistent classes are added to the
                // dictionary used by the data layer below.
                XPDictionary dict = new ReflectionDictionary();
                dict.GetDataStoreSchema(typeof(XPObjectType).Assembly);
                dict.GetDataStoreSchema(typeof(XPLiteObject).Assembly);
                dict.GetDataStoreSchema(typeof(Device).Assembly);
                dict.GetDataStoreSchema(typeof(DeviceEvent).Assembly);
                dict.GetDataStoreSchema(typeof(ServiceLockDevice).Assembly);
                dict.GetDataStoreSchema(typeof(DeviceSchedule).Assembly);
                dict.GetDataStoreSchema(typeof(DeviceEventType).Assembly);
                dict.GetDataStoreSchema(typeof(DeviceEventTypeSource).Assembly);
                dict.GetDataStoreSchema(typeof(WELSANEX.SERVICES.Service).Assembly);
                
                dict.GetDataStoreSchema(typeof(Driver).Assembly);
                dict.GetDataStoreSchema(typeof(DriverOperation).Assembly);
                dict.GetDataStoreSchema(typeof(DeviceType).Assembly);
                dict.GetDataStoreSchema(typeof(DeviceModel).Assembly);
                dict.GetDataStoreSchema(typeof(MonitoringLevel).Assembly);
                dict.GetDataStoreSchema(typeof(DeviceType).Assembly);

                // Registered globally so criteria built later anywhere in the process can call
                // this function.
                CriteriaOperator.RegisterCustomFunction(new ByteSubstringFunction());

                // One thread-safe data layer is shared by all dispatcher threads. With the default
                // Session cleared, the code opens its own sessions through
                // DeviceServiceMgr.CreateNewSession.
                XpoDefault.DataLayer = new ThreadSafeDataLayer(dict, dataStore);
                XpoDefault.Session = null;

                LicenseMgr lm = new LicenseMgr();
                string[] modules = lm.LicensedModules(DeviceServiceMgr.CreateNewSession());
                // When the licensed modules lack this name, reduced-license rules apply: Init
                // aborts here if record limits are exceeded, and ServiceDispatcher.Init later caps
                // pool sizes.
                if (!modules.Contains("WELSANEX"))
                {
                    if (!LicenseMgr.CheckWelsanexMiniLimits(DeviceServiceMgr.CreateNewSession()))
                    {
                        ServiceMgr.LogError(this, "WELSANEX Mini licence detected and database records limit exceeded. Exiting.");
                        return -1;
                    }
                }

                int r;
      
                if (serviceConfiguration.Assemblies != null)
                {
                    // A failed load is logged with the path and skipped; it does not change the
                    // return value.
                    foreach (AssemblyCfg item in serviceConfiguration.Assemblies)
                    {
                        try
                        {
                            if (item != null)
                            {

                                Assembly.LoadFile(Path.Combine(GetEntryPath(), item.Path));
                            }
                        }
                        catch (Exception e)
                        {
                            ServiceMgr.LogError(this, "ServiceController.InitAssemblies." + item.Path, e);
                        }
                    }
                }
                r = 0;
                Dispatchers = new List<ServiceDispatcher>();
                foreach (DispatcherCfg item in serviceConfiguration.Dispatchers)
                {
                    try
                    {
                        if (item.Enabled)
                        {

                            ServiceDispatcher serviceDispatcher = new ServiceDispatcher();
                            // Creates the plug-in from the entry's assembly and type names, then
                            // casts it to DispatcherInterface. Any exception here, including a
                            // failed cast, is counted as one failure. Disabled entries are skipped
                            // without counting.
                            serviceDispatcher.Init(new ServiceLogger(), item, (DispatcherInterface)Activator.CreateInstance(item.AssemblyName, item.TypeName).Unwrap());
                            Dispatchers.Add(serviceDispatcher);
                        }
                    }
                    catch (Exception e)
                    {
                        ServiceMgr.LogError(this, "ServiceController.InitDispatchers." + item.ServiceName, e);
                        r = r + 1;
                    }
                }
                return r;
            }
            catch (Exception e)
            {
                ServiceMgr.LogError(this, "ServiceController.Init", e);
                return -1;
            }
        }

        /// <summary>
        /// Runs Dispatcher.Start, which loops until stopped, on a thread named like "T0.Ping" so
        /// logs show which dispatcher wrote them. The thread's cultures are copied from the caller
        /// and then updated from the configuration.
        /// </summary>
        public static void CreateNewThread(ServiceDispatcher Dispatcher, string ThreadName, ServiceConfiguration serviceConf)
        {
            Thread th = new Thread(Dispatcher.Start);
            th.Name = ThreadName;
            th.Start();
            th.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            th.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            WELSANEX.SERVICES.BL.Mgr.CultureMgr.UpdateCultures(th, serviceConf);
            System.Threading.Thread.Sleep(5);
        }

        /// <summary>
        /// Allows a dispatcher when its module token is licensed or is "TEMPLATE" or "BL". The
        /// token is whatever follows "WELSANEX.SERVICES." in the assembly name, so
        /// "WELSANEX.SERVICES.ACTION" gives "ACTION". An assembly name without that prefix is
        /// compared whole, because Regex.Replace returns the input unchanged when nothing matches.
        /// </summary>
        private static bool IsModuleLicensed(ServiceDispatcher Dispatcher,  LicenseMgr lm)
        {
            string[] defaultLicensedMod = { "TEMPLATE", "BL" }; /* zawsze wystartujemy dispatcher z wzorca */
            string[] modules = lm.LicensedModules(DeviceServiceMgr.CreateNewSession());
            modules = modules.Union(defaultLicensedMod).ToArray();
            string module = Regex.Replace(Dispatcher.Configuration.AssemblyName, @"^WELSANEX\.SERVICES\.(.*).*", "$1"); //WELSANEX.SERVICES.ACTION -> ACTION

            return modules.Contains(module);
        }

        /// <summary>
        /// For each dispatcher it checks, in order, a valid license key, a licensed module and the
        /// device limit. Only when all three pass does it start a thread and record a system event.
        /// Each failure logs an error and records an error event, and the loop continues with the
        /// next dispatcher.
        /// </summary>
        public void Start()
        {
            ServiceMgr.LogTrace("ServiceController.Start");
            int r = 0;
            foreach (ServiceDispatcher Dispatcher in Dispatchers)
            {
                if (Dispatcher.Configuration.Enabled)
                {
                    // r advances only when a thread is started, so a skipped dispatcher lends its
                    // number to the next one; if the first is rejected, the second becomes T0.
                    string th = string.Format("T{0}.{1}", r, Dispatcher.Configuration.ServiceName);
                    LicenseMgr lm = new LicenseMgr();
                    if (lm.IsValid(DeviceServiceMgr.CreateNewSession()))
                    {
                        if (IsModuleLicensed(Dispatcher, lm))
                        {
                            if (!lm.IsDevlimitReached(DeviceServiceMgr.CreateNewSession()))
                            {

                                CreateNewThread(Dispatcher, th, serviceConfiguration);
                                ServiceMgr.LogTrace(this, "ServiceController.StartDispatcher." + th);
                                SystemEventMgr.AddSystemMessage(DeviceServiceMgr.CreateNewSession(), string.Format(resources.GetString("ServiceStaredMsg"), th, Environment.MachineName), SystemEventTypeEn.ServiceMessages, null); 
                                
                                r++;
                            }
                            else
                            {
                                ServiceMgr.LogError(this, string.Format("ServiceController.StartDispatcher.{0}:{1}", th, resources.GetString("LicenseDevLimMsg")));
                                SystemEventMgr.AddSystemMessage(DeviceServiceMgr.CreateNewSession(), string.Format(resources.GetString("ServiceNotStartedMsg"), th, Environment.MachineName), SystemEventTypeEn.ErrorServiceMessages,null);
 
                            }
                        }
                        else
                        {
                            ServiceMgr.LogError(this, string.Format("ServiceController.StartDispatcher.{0}:{1}", th, resources.GetString("NoValidLicenseMsg")));
                            SystemEventMgr.AddSystemMessage(DeviceServiceMgr.CreateNewSession(), string.Format(resources.GetString("NoModuleLicenseMsg"), th, Environment.MachineName), SystemEventTypeEn.ErrorServiceMessages, null); 
                        }
                    }
                    else
                    {
                        ServiceMgr.LogError(this, string.Format("ServiceController.StartDispatcher.{0}:{1}", th, resources.GetString("NoValidLicenseKeyMsg")));
                        SystemEventMgr.AddSystemMessage(DeviceServiceMgr.CreateNewSession(), string.Format(resources.GetString("NoValidLicenseKey"), th, Environment.MachineName), SystemEventTypeEn.ErrorServiceMessages, null); 
                    }
                }
            }
            ServiceMgr.LogTrace("ServiceController.StartCompleted");
        }

        /// <summary>
        /// Stops every enabled dispatcher in list order, including any that Start rejected for
        /// licensing, and records a stop event for each.
        /// </summary>
        public void Stop()
        {
            // Stop can run on another thread than Init (the SCM's stop call or the Ctrl+C
            // handler), so cultures are applied again before resource strings are formatted.
            CultureMgr.UpdateCultures(Thread.CurrentThread, serviceConfiguration);
            ServiceMgr.LogTrace(this, "ServiceController.Stop");
            int r = 0;
            foreach (ServiceDispatcher Dispatcher in Dispatchers)
            {
                if (Dispatcher.Configuration.Enabled)
                {
                    Dispatchers[r].Stop();
                    // Here r counts every enabled dispatcher, so these T-numbers can differ from
                    // the thread names Start used when some dispatchers were rejected.
                    string th = string.Format("T{0}.{1}", r, Dispatcher.Configuration.ServiceName);
                    ServiceMgr.LogTrace(this, "ServiceController.StopDispatcher." + th);
                    SystemEventMgr.AddSystemMessage(DeviceServiceMgr.CreateNewSession(), string.Format(resources.GetString("ServiceStoppedMsg"), th, Environment.MachineName), SystemEventTypeEn.ServiceMessages, null); 
                    r++;
                }
            }
            ServiceMgr.LogTrace(this, "ServiceController.StopCompleted");
        }
    }

    /// <summary>
    /// Wraps one plug-in dispatcher and its pool of ServiceProvider workers. The plug-in decides
    /// when there is work and prepares a provider, while this class chooses which pooled provider
    /// runs it and paces the loop with the configured wait times.
    /// </summary>
    class ServiceDispatcher
    {

        public DispatcherCfg Configuration { get; set; }
        public DispatcherInterface Dispatcher;
        public ServiceProvider[] Providers;
        protected LoggerInterface Logger;
        /// <summary>
        /// Cleared by Stop and checked only at the top of each Start turn, so a turn already in
        /// progress, including its sleep, completes first.
        /// </summary>
        protected bool CanProcess = true;

        /// <summary>
        /// Stores the references, may cap the pool size, and only then lets the plug-in initialise
        /// with the final configuration. It then creates one provider per slot with ids "0", "1"
        /// and so on. Any exception is logged and rethrown so ServiceController counts the failure.
        /// </summary>
        public void Init(LoggerInterface ServiceLogger, DispatcherCfg Configuration, DispatcherInterface Dispatcher)
        {
            try
            {
                Logger = ServiceLogger;
                this.Configuration = Configuration;
                this.Dispatcher = Dispatcher;
                LicenseMgr lm = new LicenseMgr();
                string[] modules = lm.LicensedModules(DeviceServiceMgr.CreateNewSession());
                if (!modules.Contains("WELSANEX"))
                    SetMaxAllowedPoolSize();
                this.Dispatcher.Init(ServiceLogger, Configuration);
                Providers = new ServiceProvider[Configuration.PoolSize];
                Logger.LogTrace(this, "PoolSize=" + Configuration.PoolSize.ToString());
                for (int i = 0; i < Providers.Length; i++)
                {
                    Providers[i] = new ServiceProvider();
                    Providers[i].Init(Logger, Configuration, Dispatcher.CreateProvider(i.ToString()));
                }
                Logger.LogInfo(this, "Inicjalizacja providerów zakończona");
            }
            catch (Exception e)
            {
                Logger.LogError(this, "Init", e);
                throw;
            }
        }

        /// <summary>
        /// Counts providers whose Available flag is set.
        /// </summary>
        public int CountAvailableProviders()
        {
            int n = 0;
            for (int i = 0; i < Providers.Length; i++)
            {
                if (Providers[i].Available) n++;
            }
            return n;
        }

        /// <summary>
        /// Blocks until a provider is free and returns its index, always within the array. Each
        /// pass first stops busy providers that exceeded their execution time, then returns the
        /// lowest-index available one. If none is free, it sleeps DispatchWaitTime ms and tries
        /// again. When DispatchWaitTime is zero or less, it retries without sleeping or counting.
        /// </summary>
        public int Dispatch() // Return: Selected Provider Index
        {
            int c = 0;
            Logger.LogTrace(this, string.Format("Dispatch (available providers={0})", CountAvailableProviders()));
            while (true)
            {
                for (int i = 0; i < Providers.Length; i++) //eliminacja zajętych długo
                {
                    // Only busy providers are checked for timeout; each one stopped is logged with
                    // its thread info.
                    if (!Providers[i].Available && Providers[i].IsThreadExecutionTimeExceeded())
                    {
                        Providers[i].Stop();
                        Logger.LogWarn(this, string.Format("Provider {0}  przekroczył czas wykonania i będzie zabity",
                           Providers[i].GetThreadInfo()));
                    }
                }

                for (int i = 0; i < Providers.Length; i++)
                    if (Providers[i].Available)
                    {
                        c = 0;
                        Logger.LogTrace(this, "Dispatch.AvailableProvider." + i);
                        return i;
                    }

                if (Configuration.DispatchWaitTime > 0)
                {
                    c++;
                    System.Threading.Thread.Sleep(Configuration.DispatchWaitTime);
                    Logger.LogTrace(this, string.Format("Dispatch.WaitTime ({0} ms WaitLoopCounter={1})", Configuration.DispatchWaitTime, c));
                    // After more than 1000 waits (1001 waits of 100 ms is about 100 s), it logs an
                    // error and dumps every provider's state. It then resets the counter and keeps
                    // waiting rather than giving up.
                    if (c > 1000)
                    {
                        Logger.LogError(this, "Przekroczony licznik oczekiwań na zwolnienie providera - usługa się zapchała??");
                        c = 0;
                        foreach (ServiceProvider ap in Providers)
                            Logger.LogTrace(this,string.Format("Provider wystartowany {0} Dostępny={1} ThreadInfo={2} Exceeded={3}",
                                ap.Started, ap.Available, ap.GetThreadInfo(), ap.IsThreadExecutionTimeExceeded()));                        
                    }
                }
            }
        }

        /// <summary>
        /// Sets the loop flag and stops the plug-in; it does not wait for the loop thread to
        /// finish.
        /// </summary>
        public void Stop()
        {
            CanProcess = false;
            Dispatcher.Stop();
        }

        /// <summary>
        /// Builds the component code from ServiceName and ServiceIdentifier; it is the key under
        /// which heartbeats are recorded.
        /// </summary>
        private string GetServiceNameStringId()
        {
            return FM<MonitoringMonitorMgr>.Get.BuildComponentCode(Configuration.ServiceName, Configuration.ServiceIdentifier);
        }

        /// <summary>
        /// Thread body for one dispatcher. When the plug-in reports work, a turn records a
        /// heartbeat, picks a provider (possibly blocking in Dispatch), has the plug-in prepare it,
        /// starts it and then sleeps StartTrueWaitTime. Otherwise the turn records a heartbeat and
        /// sleeps StartFalseWaitTime. Exceptions are logged and followed by StartErrorWaitTime, so
        /// a repeating error does not spin the loop.
        /// </summary>
        public void Start()
        {
            while (CanProcess)
            {
                try
                {
                    DateTime dStartTotal = DateTime.Now;
                    DateTime dDispatch = DateTime.Now;
                    DateTime dPrepare = DateTime.Now;
                    DateTime dStart = DateTime.Now;                    

                    if (Dispatcher.Start())
                    {
                        // Each heartbeat passes the wait of its branch as its interval and opens a
                        // new SessionNoLock.
                        FM<MonitoringHeartbeatMgr>.Get.HeartbeatTick(new SessionNoLock(), GetServiceNameStringId(), TimeSpan.FromMilliseconds(Configuration.StartTrueWaitTime));
                        Logger.LogTrace(this, string.Format("Start.Dispatcher.Start.Completed.{0}", ServiceMgr.GetIntervalInMilisecondsBetweenGivenTimeAndNow(dStartTotal)));                        
                        // The reset makes the "Total" below start after Dispatcher.Start returned,
                        // so the plug-in's own check is not included in it.
                        dStartTotal = DateTime.Now;

                        int selectedProviderIndex = Dispatch();

                        dDispatch = DateTime.Now;
                        Logger.LogTrace(this, "Start.Dispatch.Completed");
                        Dispatcher.PrepareProvider(Providers[selectedProviderIndex].Provider);
                        dPrepare = DateTime.Now;
                        Logger.LogTrace(this, "Start.Provider.Prepared");
                        Providers[selectedProviderIndex].Start();
                        dStart = DateTime.Now;
                        // Each figure is a difference between timestamps. For example, dispatched
                        // at +40 ms, prepared at +45 and started at +60 logs Total 60, Dispatch
                        // 40, Prepare 5 and Start 15.
                        Logger.LogTrace(this, string.Format("Start.Provider.Started (ProviderIndex={0}"
                            +"|Total time={1} ms |Dispatch {2} ms |Prepare {3} ms | Start {4} ms) ", 
                            selectedProviderIndex,
                            ServiceMgr.MilisecondsBetween(dStart, dStartTotal),
                             ServiceMgr.MilisecondsBetween(dDispatch, dStartTotal),
                              ServiceMgr.MilisecondsBetween(dPrepare, dDispatch),
                              ServiceMgr.MilisecondsBetween(dStart, dPrepare)));

                        // A value of zero or less skips the pause, so the next turn asks the
                        // plug-in for work immediately.
                        if (Configuration.StartTrueWaitTime > 0)
                        {
                            System.Threading.Thread.Sleep(Configuration.StartTrueWaitTime);
                            Logger.LogTrace(this, string.Format("Dispatcher.Wait.StartTrue {0} ms", Configuration.StartTrueWaitTime));
                        }
                    }
                    else
                    {


                        FM<MonitoringHeartbeatMgr>.Get.HeartbeatTick(new SessionNoLock(), GetServiceNameStringId(), TimeSpan.FromMilliseconds(Configuration.StartFalseWaitTime));

                        System.Threading.Thread.Sleep(Configuration.StartFalseWaitTime);
                        Logger.LogTrace(this, string.Format("Dispatcher.Wait.StartFalse {0} ms", Configuration.StartFalseWaitTime));
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(this, "Start", e);
                    System.Threading.Thread.Sleep(Configuration.StartErrorWaitTime);
                    Logger.LogError(this, string.Format("Dispatcher.Wait.StartError {0} ms", Configuration.StartErrorWaitTime));
                }
            }
        }

        /// <summary>
        /// Caps PoolSize under a reduced license for three known dispatcher types (16, 8 and 4);
        /// other types keep their configured size. The cap only ever lowers the size: a ping
        /// dispatcher configured with 32 becomes 16, while one configured with 10 stays at 10. The
        /// new value is written back into the DispatcherCfg object itself.
        /// </summary>
        private void SetMaxAllowedPoolSize()
        {
            int overridenPoolSize;
            switch (Dispatcher.GetType().FullName)
            {
                case "WELSANEX.SERVICES.PING.PingDispatcher":
                    overridenPoolSize = 16;
                    break;
                case "WELSANEX.SERVICES.TELNET.TelnetDispatcher":
                    overridenPoolSize = 8;
                    break;
                case "WELSANEX.SERVICES.UPDATE.DeviceUpdateDispatcher":
                    overridenPoolSize = 4;
                    break;
                default:
                    overridenPoolSize = Configuration.PoolSize;
                    break;
            }
            if (overridenPoolSize < Configuration.PoolSize)
            {
                Logger.LogInfo(this, string.Format("WELSANEX mini licence detected: limiting PoolSize from {0} to {1}", Configuration.PoolSize, overridenPoolSize));
                Configuration.PoolSize = overridenPoolSize;
            }
        }
    }

}
