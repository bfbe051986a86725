/*
 * Event kinds for SystemEventMgr, which stores them as 0, 1 and 2.
 */
namespace WELSANEX.BL
{
    public enum SystemEventTypeEn
    {
        ServiceMessages,
        ErrorServiceMessages,
        ServiceError
    }
}
