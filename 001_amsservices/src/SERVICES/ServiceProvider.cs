using System;
using System.Threading;
using WELSANEX.BL.Common;
using WELSANEX.SERVICES.BL;
using WELSANEX.SERVICES;

namespace WELSANEX.SERVICES
{
    /// <summary>
    /// Provider usługi zapewnia wykonywanie 
    /// danej usługi w osobnym wątku
    /// </summary>
    class ServiceProvider
    {
        /// <summary>
        /// Rozwiązanie usługowe, które działa
        /// w kontekście danego wątku w ramach tej usługi. 
        /// </summary>
        public ProviderInterface Provider;

        /// <summary>
        /// Konfiguracja usługi
        /// </summary>
        public DispatcherCfg Configuration { set; get; }

        /// <summary>
        /// Uniwersalny logger
        /// </summary>
        protected LoggerInterface Logger;

        /// <summary>
        /// Czy usługa jest dostępna ?
        /// </summary>
        public bool Available { set; get; }

        /// <summary>
        /// W ramach jakiego wątku działa usługa
        /// </summary>
        private Thread ProcessThread;

        /// <summary>
        /// Od kiedy usługa działa
        /// </summary>
        public DateTime Started { set; get; }

        /// <summary>
        /// Pobiera informacje o działaniu wątku
        /// </summary>
        /// <returns></returns>
        public string GetThreadInfo()
        {
            // Call only after Start, since ProcessThread is assigned there.
            return String.Format("Wątek Wystartowany {0}, ThreadState={1} IsAlive={2} DebugInfo={3}", 
                Started, ProcessThread.ThreadState.ToString(), ProcessThread.IsAlive.ToString(),
                Provider.ThreadDebugInfo); 
                
        }

        /// <summary>
        /// Weryfikuje czy czas pesymistyczny - wyliczony function(priorytet, cykl życia) nie został przekroczony
        /// </summary>
        /// <returns></returns>
        public bool IsThreadExecutionTimeExceeded()
        {
            // A thread that was never started or has already finished never counts as overdue,
            // whatever the provider's expected finish time.
            if (ProcessThread == null || !ProcessThread.IsAlive)
                return false;
            else if (Provider.GetExpectedFinishDateTime() < DateTime.Now)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Initializuje providera usługi
        /// Nadaje podstawową konfigurację
        /// </summary>
        /// <param name="ServiceLogger"></param>
        /// <param name="Configuration"></param>
        /// <param name="Provider"></param>
        public void Init(
            LoggerInterface ServiceLogger, 
            DispatcherCfg Configuration,
            ProviderInterface Provider
            ) 
        {
            try
            {
                this.Logger = ServiceLogger;
                this.Configuration = Configuration;
                this.Provider = Provider;
                // The provider becomes available only after the logger, configuration and provider
                // are all stored.
                Available = true;
                Logger.LogInfo(this, "Inicjalizacaja providera usługi");
            }
            catch (Exception e)
            {
                Logger.LogError(this, "Init", e);
                throw;
            }
        }

        /// <summary>
        /// Odpala algorytm - przetwarzanie w ramach wątku
        /// </summary>
        public void Process()
        {
            try
            {
                // Available stays false while Provider.Process runs. It is reset on both normal
                // completion and exception, so the provider can be dispatched again and exceptions
                // never leave the worker thread.
                DateTime startTime = DateTime.Now;
                //
                // Blokuj odpalanie procesu, zwolnij po wykonaniu 
                //
                Available = false;

                //
                // Czas rozpoczęcia usługi - status wątku
                //
                Started = startTime;

                Logger.LogTrace(this, "Process.Started");
                Provider.Process();
                // Elapsed milliseconds are appended, for example "Process.Completed.1520".
                Logger.LogTrace(this, "Process.Completed."+ServiceMgr.GetIntervalInMilisecondsBetweenGivenTimeAndNow(startTime));

                //
                // Po zakończeniu robót procesowa usługa zwalnia swóją blokadę
                //
                Available = true;
            }
            catch (Exception e)
            {
                Logger.LogError(this, "Process.Exception", e);

                //
                // W przypadku wystąpienia wyjątku trzeba jednak zwolnić blokadę
                //
                Available = true;
            }
        }


        /// <summary>
        /// Startuje wątek roboczy usługi
        /// </summary>
        public void Start()
        {
            this.ProcessThread = new Thread(this.Process);
            // The worker is named after the creating thread plus the provider identity. Every log
            // line from the worker carries this name in brackets.
            this.ProcessThread.Name = Thread.CurrentThread.Name + Provider.GetIdentityData();
            this.ProcessThread.Start();
            //
            // Wskaż możliwość wykorzystania pozostałego czasu procesora
            //
            System.Threading.Thread.Sleep(1);
        }

        /// <summary>
        /// Zabija wątek obslugujący provider'a
        /// </summary>
        public void Stop()
        {
            //
            // Implementacja bezpiecznego wyjścia z procesowania danych
            //
            Provider.Stop();
            //
            // Zabijanie wątku - twarde wyjście bez sygnalizacji
            //
            Logger.LogWarn(this, String.Format(
                "Zabijam wątek providera {0}", GetThreadInfo()));
            // Provider.Stop is called first so the provider can end its work cleanly before the
            // abort. Abort raises ThreadAbortException in the worker, where Process's catch logs
            // it and sets Available. Thread.Abort is supported only on .NET Framework; later
            // runtimes throw PlatformNotSupportedException.
            this.ProcessThread.Abort();
            // Abort does not wait for the thread to end, so IsAlive may still be true here. In
            // that case Available stays false and an error is logged.
            Logger.LogTrace(this, String.Format(
                "Status po zabiciu {0}", GetThreadInfo()));

            //
            // Wyjście z błędami 
            //
            if (this.ProcessThread==null || this.ProcessThread.IsAlive==false)
                Available = true;
            else
                Logger.LogError(this, String.Format(
                    "Nieudane zabicie wątku providera {0}", GetThreadInfo()));

        }

    }
}
