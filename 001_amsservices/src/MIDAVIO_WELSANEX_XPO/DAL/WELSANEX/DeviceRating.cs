/*
 * Persistent device rating, 1 to 5 as DeviceRatingMgr sets it, with its calculation time.
 */
using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    public class DeviceRating : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public Device Device { get; set; }
        public int Rating { get; set; }
        public DateTime CalculatedTime { get; set; }
    }
}
