/*
 * Returns the database server's LOCALTIMESTAMP through a short-lived session; the schedule uses it
 * as its clock.
 */
using System;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.DAL
{
    public class UtilDAL
    {
        /// <summary>
        /// Czas serwera bazy danych
        /// </summary>
        public static DateTime GetServerTime()
        {
            using (var session = new SessionWelsanex())
                return (DateTime)session.ExecuteScalar("SELECT LOCALTIMESTAMP");
        }
    }
}
