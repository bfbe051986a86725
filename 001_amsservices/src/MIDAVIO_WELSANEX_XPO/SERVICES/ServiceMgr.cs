using System;
using System.Configuration;
using System.Diagnostics;
using WELSANEX.BL.Common;

namespace WELSANEX.SERVICES
{
    /// <summary>
    /// Zarzaądza usługami i ich wspólnymi atrybutami i operacjami
    /// </summary>
    class ServiceMgr
    {
        /// <summary>
        /// Definiuje czy przetwarzanie jest możliwe 
        /// </summary>
        public static bool CanProcessFlag = true;

        /// <summary>
        /// Definiuje czy rejestrowane są transakcje
        /// </summary>
        public static bool LogTransactionsFlag = false;

        /// <summary>
        /// Usługa a konkretnie jej główny wątek
        /// </summary>
        public static WELSANEX.SERVICES.Service MainService;

        /// <summary>
        /// Kontroler usługi 
        /// </summary>
        public static ServiceController MainController;

        /// <summary>
        /// Nazwa usługi systemowej
        /// </summary>
        public static string ServiceName = "WELSANEX.SERVICES";
        public string Version = "0.09.0";

        public ServiceMgr()
		{
		}

        /// <summary>
        /// Czy przetwarzanie jest możliwe
        /// </summary>
        /// <returns></returns>
        public static bool CanProcess()
        {
            return CanProcessFlag;
        }

        /// <summary>
        /// Definiuje przetwarzanie jako możliwe bądź nie
        /// </summary>
        /// <param name="flag"></param>
        public static void Process(bool flag)
        {
            CanProcessFlag = flag;
        }

        /// <summary>
        /// Zwraca obiekt głównego wątku usługi
        /// </summary>
        /// <returns></returns>
        public static Service GetService()
        {
            return MainService;
        }

        /// <summary>
        /// Inicjalizuje wszystkie usługi aplikcjaci
        /// </summary>
        public static int InitAllServices(Service s)
        {
            ServiceMgr.LogTrace("InitAllServices.Start");
            // The service is stored and CanProcessFlag is set back to true before a new controller
            // is built. This lets a start after StopAllServices process again. The controller's
            // Init result is returned; StartAllServices treats only 0 as success.
            ServiceMgr.MainService = s;
            CanProcessFlag = true;
            ServiceMgr.MainController = new ServiceController();
            return MainController.Init();
        }

        /// <summary>
        /// Zwraca liczbę milisekund od podanego czasu do teraz
        /// </summary>
        public static string GetIntervalInMilisecondsBetweenGivenTimeAndNow(DateTime startingTime)
        {
            // The cast drops fractions: 1234.9 ms gives "1234". A startingTime in the future gives
            // a negative value. Spans beyond int range (about 24.8 days) do not convert
            // meaningfully.
            return ((int)(DateTime.Now - startingTime).TotalMilliseconds).ToString();
        }

        public static string MilisecondsBetween(DateTime startTime, DateTime endTime)
        {
            // An endTime earlier than startTime gives a negative count, truncated the same way.
            return ((int)(endTime - startTime).TotalMilliseconds).ToString();
        }

        /// <summary>
        /// Rozpoczyna usługi aplikacji
        /// </summary>
        public static void StartAllServices(Service s)
        {
            ServiceMgr.LogTrace("StartAllServices.Start");
            try
            {
                //
                // Inicjalizacja usług     
                //
                if (ServiceMgr.InitAllServices(s) == 0)
                {
                    // Controller start failures are caught and logged here, apart from init
                    // failures. Nothing escapes StartAllServices.
                    try
                    {
                        //
                        // Kontroler własciwie 
                        //
                        if (MainController != null)
                            MainController.Start();
                        ServiceMgr.LogTrace("StartAllServices.Processed");
                    }
                    catch (Exception et)
                    {
                        ServiceMgr.LogError("StartAllServices.ServiceProcess", et);
                    }
                }
                else
                {
                    // A non-zero init result leaves the controller unstarted and is logged only at
                    // trace level.
                    ServiceMgr.LogTrace("StartAllServices.InitFailure");
                }
            }
            catch (Exception e)
            {
                ServiceMgr.LogError("StartAllServices", e);
            }

        }

        /// <summary>
        /// Finalizuje działanie usług 
        /// </summary>
        public static void StopAllServices()
        {
            ServiceMgr.LogTrace("StopAllServices.Start");
            // Processing is blocked first, so no new work is started while the controller stops
            // what is running.
            try
            {
                //
                // Blokuj tworzenie nowych procesów 
                //
                ServiceMgr.Stop();
                //
                // Zakończ pracę wszystkich aktywnych procesów    
                //
                if (MainController != null)
                    MainController.Stop();
                ServiceMgr.LogTrace("StopAllServices.Processed");
            }
            catch (Exception e)
            {
                ServiceMgr.LogError("StopAllServices", e);
            }
        }

        /// <summary>
        /// Blokada tworzenia nowych procesów roboczych
        /// </summary>
        public static void Stop()
        {
            // This only clears the flag. Work already running continues until the controller stops
            // it.
            ServiceMgr.Process(false);
        }

        /// <summary>
        /// Pobiera wartość z pliku konfiguracyjnego związaną z daną nazwą parametru 
        /// Wraz z parametrem domyślnym
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public static string Conf(string paramName, string defaultValue)
        {
            string result = ServiceMgr.Conf(paramName);
            // Conf(paramName) never returns null. Both a missing key and a key set to "" fall back
            // to defaultValue, with a warning.
            if (result.Equals(""))
            {
                ServiceMgr.LogWarn(paramName + "=" + defaultValue + "(by default)");
                return defaultValue;
            }
            else
                return result;
        }

        /// <summary>
        /// Pobiera wartość z pliku konfiguracyjnego związaną z daną nazwą parametru
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public static string Conf(string paramName)
        {
            // AppSettings returns null for a key absent from the configuration file.
            string result = ConfigurationManager.AppSettings[paramName];
            
            if (result == null)
            {
                ServiceMgr.LogWarn(paramName + "=empty");
                // Null is turned into "" so callers can compare without a null check. A key that
                // exists but is empty also comes back as "", logged at trace.
                result = "";
            }
            else
                ServiceMgr.LogTrace(paramName + "=" + result);

            return result;
        }

        public static void LogInfo(string logMessage)
        {
            // ServiceLogger holds no fields, so a fresh instance per call carries no state between
            // calls. Sender-less wrappers log under the ServiceLogger name.
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogInfo(logMessage);
        }
        public static void LogInfo(object sender, string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogInfo(sender, logMessage);
        }

        public static void LogTrace(string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogTrace(logMessage);
        }
        public static void LogTrace(object sender, string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogTrace(sender, logMessage);
        }

        public static void LogWarn(string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogWarn(logMessage);
        }
        public static void LogWarn(object sender, string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogWarn(sender, logMessage);
        }

        public static void LogDebug(string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogDebug(logMessage);
        }
        public static void LogDebug(object sender, string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogDebug(sender, logMessage);
        }

        public static void LogFatal(string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogFatal(logMessage);
        }
        public static void LogFatal(string logMessage, Exception e)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogFatal(logMessage, e);
        }
        public static void LogFatal(object sender, string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogFatal(sender, logMessage);
        }
        public static void LogFatal(object sender, string logMessage, Exception e)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogFatal(sender, logMessage, e);
        }

        public static void LogError(string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogError(logMessage);
        }
        public static void LogError(string logMessage, Exception e)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogError(logMessage, e);
        }
        public static void LogError(object sender, string logMessage, Exception e)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogError(sender, logMessage, e);
        }
        public static void LogError(object sender, string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.LogError(sender, logMessage);
        }

        /// <summary>
        /// Logowanie, typu i wiadomości jako tekst
        /// </summary>
        /// <param name="level"></param>
        /// <param name="logMessage"></param>
        public static void Log(int level, string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.Log(level, logMessage);
        }

        /// <summary>
        /// Logowanie ze wskaźnikiem obiektu logującego, typu i wiadomości jako tekst
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="level"></param>
        /// <param name="logMessage"></param>
        public static void Log(object sender, int level, string logMessage)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.Log(sender, level, logMessage);
        }

        /// <summary>
        /// Logowanie, typu i wiadomości jako wyjątek
        /// </summary>
        /// <param name="level"></param>
        /// <param name="logException"></param>
        public static void Log(int level, Exception logException)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.Log(level, logException);
        }

        /// <summary>
        /// Logowanie ze wskaźnikiem obiektu logującego, typu i wiadomości jako wyjątek
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="level"></param>
        /// <param name="logException"></param>
        public static void Log(object sender, int level, Exception logException)
        {
            ServiceLogger a_logger = new ServiceLogger();
            a_logger.Log(sender, level, logException);
        }

    }
}
