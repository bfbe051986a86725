/*
 * Redirects System.Diagnostics trace output into NLog. Write and WriteLine both send the text at
 * Trace level to this class's logger, so the two are logged identically and no line break is
 * added.
 */
using DevExpress.Xpo.DB;
using System.Diagnostics;
using NLog;
using WELSANEX.BL.Common;
using WELSANEX.SERVICES;

namespace WELSANEX.SERVICES
{
    class XPOTraceListener : TraceListener
    {
        public XPOTraceListener() : base() { }

        public override void Write(string message)
        {
            NLog.Logger a_logger = LogManager.GetCurrentClassLogger();
            a_logger.Trace( message );
        }

        public override void WriteLine(string message)
        {
            NLog.Logger a_logger = LogManager.GetCurrentClassLogger();
            a_logger.Trace(message);
        }
    }
}
