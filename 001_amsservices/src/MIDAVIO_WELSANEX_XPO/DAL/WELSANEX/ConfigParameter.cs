/*
 * Persistent row of service settings, mostly prefixed ServiceStatistics; ConfigParameterMgr.GetDB
 * reads only the first row.
 */
using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    public class ConfigParameter : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public string ServiceStatistics_PerformanceStatistics { get; set; }
        public int ServiceStatistics_IntervalWhenErrorInMinutes { get; set; }
        public int ServiceStatistics_TimeSleepChcekProcessInSeconds { get; set; }
        public int ServiceStatistics_MaxExecutionTimeProcessInMinute { get; set; }
        public DateTime ServiceStatistics_DeleteDeviceEventExpired_StartTimeExe { get; set; }
        /// <summary>
        /// Held as a double, so fractional hours such as 1.5 can be stored.
        /// </summary>
        public double ServiceStatistics_DeleteDeviceEventExpired_IntervalExeInHours { get; set; }
        public int ServiceStatistics_DeleteDeviceEventExpired_MaxNumberOfItemDeleteOneTime { get; set; }
        public bool ServiceStatistics_UseStoredProcedureForDeleteEvents { get; set; }
    }
}
