/*
 * Implements the shared logger interface on top of NLog. Each public method only fixes an NLog
 * level and forwards to one of four protected Log overloads, which do the writing. Calls with a
 * sender write through a logger named after the sender's runtime type, so NLog rules can route
 * entries per calling class. Calls without a sender write through the logger of this class. Every
 * entry starts with the current thread's name in brackets. Exception overloads write the exception
 * as several separate entries rather than one.
 */
using System;
using System.Threading;
using NLog;
using WELSANEX.BL.Common;

namespace WELSANEX.SERVICES
{
    /// <summary>
    /// Loguje przez NLog
    /// </summary>
    public class ServiceLogger : LoggerInterface
    {
        /// <summary>
        /// Overloads without a sender end up in the class logger, and overloads with a sender end
        /// up in the logger named after that sender's type; the level is the only other difference
        /// between them.
        /// </summary>
        public void LogInfo(string logMessage)
        {
            Log(LogLevel.Info, logMessage);
        }
        public void LogInfo(object sender, string logMessage)
        {
            Log(sender, LogLevel.Info, logMessage);
        }

        public void LogTrace(string logMessage)
        {
            Log(LogLevel.Trace, logMessage);
        }
        public void LogTrace(object sender, string logMessage)
        {
            Log(sender, LogLevel.Trace, logMessage);
        }

        public void LogWarn(string logMessage)
        {
            Log(LogLevel.Warn, logMessage);
        }
        public void LogWarn(object sender, string logMessage)
        {
            Log(sender, LogLevel.Warn, logMessage);
        }

        public void LogDebug(string logMessage)
        {
            Log(LogLevel.Debug, logMessage);
        }
        public void LogDebug(object sender, string logMessage)
        {
            Log(sender, LogLevel.Debug, logMessage);
        }

        public void LogFatal(string logMessage)
        {
            Log(LogLevel.Fatal, logMessage);
        }
        public void LogFatal(string logMessage, Exception e)
        {
            Log(LogLevel.Fatal, logMessage, e);
        }
        public void LogFatal(object sender, string logMessage)
        {
            Log(sender, LogLevel.Fatal, logMessage);
        }
        public void LogFatal(object sender, string logMessage, Exception e)
        {
            Log(sender, LogLevel.Fatal, logMessage, e);
        }

        public void LogError(string logMessage)
        {
            Log(LogLevel.Error, logMessage);
        }
        public void LogError(string logMessage, Exception e)
        {
            Log(LogLevel.Error, logMessage, e);
        }
        public void LogError(object sender, string logMessage, Exception e)
        {
            Log(sender, LogLevel.Error, logMessage, e);
        }
        public void LogError(object sender, string logMessage)
        {
            Log(sender, LogLevel.Error, logMessage);
        }

        /// <summary>
        /// Logowanie, typu i wiadomości jako tekst
        /// </summary>
        /// <param name="level"></param>
        /// <param name="logMessage"></param>
        public void Log(int level, string logMessage)
        {
            // The integer is turned into an NLog level by ordinal, so callers pass NLog's
            // numbering; for example 2 becomes Info and 4 becomes Error.
            Log(LogLevel.FromOrdinal(level), logMessage);
        }

        /// <summary>
        /// Logowanie ze wskaźnikiem obiektu logującego, typu i wiadomości jako tekst
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="level"></param>
        /// <param name="logMessage"></param>
        public void Log(object sender, int level, string logMessage)
        {
            Log(sender, LogLevel.FromOrdinal(level), logMessage);
        }

        /// <summary>
        /// Logowanie, typu i wiadomości jako wyjątek
        /// </summary>
        /// <param name="level"></param>
        /// <param name="logException"></param>
        public void Log(int level, Exception logException)
        {
            // The message, the stack trace and the inner exception's message go out as three
            // separate entries, each with only the thread prefix. Only the first level of inner
            // exception is written, and a null exception throws here before anything is logged.
            Log(LogLevel.FromOrdinal(level), logException.Message);
            Log(LogLevel.FromOrdinal(level), logException.StackTrace);
            if (logException.InnerException != null)
                Log(LogLevel.FromOrdinal(level), logException.InnerException.Message);
        }

        /// <summary>
        /// Logowanie ze wskaźnikiem obiektu logującego, typu i wiadomości jako wyjątek
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="level"></param>
        /// <param name="logException"></param>
        public void Log(object sender, int level, Exception logException)
        {
            Log(sender, LogLevel.FromOrdinal(level), logException.Message);
            Log(sender, LogLevel.FromOrdinal(level), logException.StackTrace);
            if (logException.InnerException != null)
                Log(sender, LogLevel.FromOrdinal(level), logException.InnerException.Message);
        }


        protected void Log(object sender, LogLevel level, string logMessage)
        {
            // The logger name is the sender's full type name, for example
            // WELSANEX.SERVICES.ServiceProvider, so a null sender throws at this point.
            string TypeNameWithSubPath = sender.GetType().FullName;

            NLog.Logger a_logger = LogManager.GetLogger(TypeNameWithSubPath);
            // The thread name is prefixed without a separator, so a thread named "Main" logging
            // "Init" gives "[Main]Init", and an unnamed thread gives "[]Init".
            a_logger.Log(level, "[" + Thread.CurrentThread.Name + "]" + logMessage);
        }
        protected void Log(LogLevel level, string logMessage)
        {
            // The current-class logger is resolved from here, so it is named after ServiceLogger
            // and not after whoever called the public method.
            NLog.Logger a_logger = LogManager.GetCurrentClassLogger();
            a_logger.Log(level, "[" + Thread.CurrentThread.Name + "]" + logMessage);
        }
        protected void Log(object sender, LogLevel level, string logMessage, Exception e)
        {
            string TypeNameWithSubPath = sender.GetType().FullName;

            NLog.Logger a_logger = LogManager.GetLogger(TypeNameWithSubPath);
            // Each exception entry repeats the caller's message in brackets. For thread "Main",
            // message "Init" and exception message "boom", the entry reads "[Main][Init]boom", and
            // the stack trace follows as a second entry with the same prefix.
            a_logger.Log(level, "[" + Thread.CurrentThread.Name + "][" + logMessage + "]" + e.Message);
            a_logger.Log(level, "[" + Thread.CurrentThread.Name + "][" + logMessage + "]" + e.StackTrace);
            if (e.InnerException != null)
                a_logger.Log(level, "[" + Thread.CurrentThread.Name + "][" + logMessage + "]" + e.InnerException.Message);
        }

        protected void Log(LogLevel level, string logMessage, Exception e)
        {
            NLog.Logger a_logger = LogManager.GetCurrentClassLogger();
            // Same three-entry layout as the sender version, but written to the ServiceLogger
            // class logger.
            a_logger.Log(level, "[" + Thread.CurrentThread.Name + "][" + logMessage + "]" + e.Message);
            a_logger.Log(level, "[" + Thread.CurrentThread.Name + "][" + logMessage + "]" + e.StackTrace);
            if (e.InnerException != null)
                a_logger.Log(level, "[" + Thread.CurrentThread.Name + "][" + logMessage + "]" + e.InnerException.Message);
        }

    }

}
