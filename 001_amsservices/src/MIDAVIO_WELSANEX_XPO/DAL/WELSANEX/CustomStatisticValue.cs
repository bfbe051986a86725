using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    /// <summary>Device is null for a value over all devices.</summary>
    public class CustomStatisticValue : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public CustomStatistic CustomStatistic { get; set; }
        public Device Device { get; set; }
        public DateTime CalculatedTime { get; set; }
        public int Value { get; set; }
    }
}
