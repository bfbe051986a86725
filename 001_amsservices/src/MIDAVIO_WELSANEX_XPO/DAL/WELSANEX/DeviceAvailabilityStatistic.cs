using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    /// <summary>PeriodType: "H" hour, "D" day, "M" moving 7 days; Availability in percent.</summary>
    public class DeviceAvailabilityStatistic : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public Device Device { get; set; }
        public string PeriodType { get; set; }
        public DateTime PeriodStart { get; set; }
        public double Availability { get; set; }
    }
}
