/*
 * Writes system event rows through the caller's session, each stamped with the current local time.
 */
using System;
using DevExpress.Xpo;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class SystemEventMgr
    {
        public enum SystemLogComponentEn
        {
            Other
        }

        public static void AddSystemMessage(Session session, string message, SystemEventTypeEn eventType, string component)
        {
            // The short overload leaves Title null.
            AddSystemMessage(session, null, message, eventType, component);
        }

        public static void AddSystemMessage(Session session, string title, string message, SystemEventTypeEn eventType, string component)
        {
            // EventType is stored as the enum's integer: ServiceMessages 0, ErrorServiceMessages
            // 1, ServiceError 2.
            session.Save(new SystemEvent { EventTime = DateTime.Now, Title = title, Message = message, EventType = (int)eventType, Component = component });
        }
    }
}
