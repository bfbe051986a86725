/*
 * Static logging helpers that pass each message, with optional sender and exception, to a
 * ServiceLogger, so callers need no logger instance of their own.
 */
using System;
using WELSANEX.SERVICES;

namespace WELSANEX.BL.Common
{
    /// <summary>
    /// Logowanie przez ServiceLogger (NLog)
    /// </summary>
    public static class LogMgr
    {
        /// <summary>
        /// Every overload builds a new ServiceLogger for the single call, and no instance is kept
        /// between calls.
        /// </summary>
        public static void LogInfo(string logMessage)
        {
            new ServiceLogger().LogInfo(logMessage);
        }

        public static void LogInfo(object sender, string logMessage)
        {
            new ServiceLogger().LogInfo(sender, logMessage);
        }

        public static void LogError(string logMessage, Exception e)
        {
            new ServiceLogger().LogError(logMessage, e);
        }

        public static void LogError(object sender, string logMessage)
        {
            new ServiceLogger().LogError(sender, logMessage);
        }

        public static void LogError(object sender, string logMessage, Exception e)
        {
            new ServiceLogger().LogError(sender, logMessage, e);
        }
    }
}
