/*
 * Persisted heartbeat record: a component code with its last and next tick times.
 */
using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    public class MonitoringHeartbeat : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public string ComponentCode { get; set; }
        public DateTime LastTickTime { get; set; }
        public DateTime NextTickTime { get; set; }
    }
}
