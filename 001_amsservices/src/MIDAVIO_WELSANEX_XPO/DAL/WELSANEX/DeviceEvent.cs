/*
 * Persistent record of one typed event on a device at a given time, with its status.
 */
using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    /// <summary>Status: 1 = available, 0 = not available.</summary>
    public class DeviceEvent : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public Device Device { get; set; }
        public DeviceEventType EventType { get; set; }
        public DateTime EventTime { get; set; }
        public int Status { get; set; }
    }
}
