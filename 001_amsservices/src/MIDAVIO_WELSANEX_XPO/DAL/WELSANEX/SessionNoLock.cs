using DevExpress.Xpo;

namespace WELSANEX.DAL.WELSANEX
{
    /// <summary>
    /// A Session subclass that adds nothing to Session.
    /// </summary>
    public class SessionNoLock : Session
    {
    }
}
