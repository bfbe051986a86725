/*
 * Persistent driver record with a name and an identity code.
 */
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    public class Driver : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string IdentityCode { get; set; }
    }
}
