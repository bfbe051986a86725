/*
 * Persistent configuration of a statistics report snapshot: name, start time, interval in minutes
 * and recipients; StatisticsRaportSnapshotCfgMgr loads it by Id.
 */
using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    /// <summary>SendToRecipients: e-mail addresses separated by ";".</summary>
    public class StatisticsRaportSnapshotCfg : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime StartTime { get; set; }
        public int IntervalInMinutes { get; set; }
        public string SendToRecipients { get; set; }
    }
}
