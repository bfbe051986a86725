using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    /// <summary>
    /// A Session subclass that adds no members; DeviceRatingMgr opens one per rating run.
    /// </summary>
    public class SessionWelsanex : Session
    {
    }
}
