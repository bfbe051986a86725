/*
 * Persisted system event: its time, title, message, an integer event type and a component string.
 */
using System;
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    public class SystemEvent : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public DateTime EventTime { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public int EventType { get; set; }
        public string Component { get; set; }
    }
}
