/*
 * Persistent schedule row for a numbered process: its parameter, interval in minutes, next run
 * time, and a nullable start time beside a processing flag.
 */
using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    public class ServiceStatisticSchedule : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public int Process { get; set; }
        public int ProcessPrameter { get; set; }
        public int IntervalStartInMinute { get; set; }
        public DateTime NextTime { get; set; }
        public DateTime? StartedTime { get; set; }
        public bool IsProcessing { get; set; }
    }
}
