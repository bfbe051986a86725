using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    /// <summary>Status changes of a device on one day; LastEventId: the last event counted so far.</summary>
    public class DeviceStatusChangeStatistic : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public Device Device { get; set; }
        public DateTime StatisticDate { get; set; }
        public int ChangeCount { get; set; }
        public int LastEventId { get; set; }
    }
}
