/*
 * Empty class with no members or behaviour.
 */
namespace WELSANEX.BL.Mgr
{
    public class BaseMgr
    {
    }
}
