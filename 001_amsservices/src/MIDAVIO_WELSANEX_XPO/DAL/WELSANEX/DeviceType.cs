using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    /// <summary>Named by the services for the schema only: no table of its own.</summary>
    public class DeviceType : XPLiteObject
    {
        /// <summary>
        /// The key is the only mapped member of this class.
        /// </summary>
        [Key]
        public int Id { get; set; }
    }
}
