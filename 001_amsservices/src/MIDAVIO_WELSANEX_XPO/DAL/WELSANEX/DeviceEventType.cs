/*
 * Persistent event type with a name and a whole-day StorageTimeInDays value.
 */
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    public class DeviceEventType : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public int StorageTimeInDays { get; set; }
    }
}
