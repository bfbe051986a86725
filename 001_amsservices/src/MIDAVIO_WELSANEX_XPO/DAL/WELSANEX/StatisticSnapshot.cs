/*
 * Row saved by StatisticMgr: the snapshot time, the device count and how many were available.
 */
using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    public class StatisticSnapshot : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public DateTime SnapshotTime { get; set; }
        public int DeviceCount { get; set; }
        public int AvailableCount { get; set; }
    }
}
