using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    /// <summary>A statistic counting the events of one type.</summary>
    public class CustomStatistic : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public DeviceEventType EventType { get; set; }
    }
}
