/*
 * Logger contract used by dispatchers and providers: four levels, each tagged with the sending
 * object, plus an error overload that carries an exception.
 */
using System;

namespace WELSANEX.BL.Common
{
    public interface LoggerInterface
    {
        void LogTrace(object sender, string logMessage);
        void LogInfo(object sender, string logMessage);
        void LogWarn(object sender, string logMessage);
        void LogError(object sender, string logMessage);
        void LogError(object sender, string logMessage, Exception e);
    }
}
