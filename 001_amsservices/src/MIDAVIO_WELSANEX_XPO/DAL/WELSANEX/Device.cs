/*
 * Persistent device with an integer key and a name; several other entities reference it.
 */
using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    public class Device : XPLiteObject
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
