// Stand-in: the product's licence-key verification is not known and no key is made for it, so every
// licence is refused (not valid, no licensed modules, device limit reached). Only the WELSANEX Mini
// device limit is a real rule.
using System;
using DevExpress.Xpo;

namespace WELSANEX.BL.Mgr
{
    public class LicenseMgr
    {
        public const int WelsanexMiniDeviceLimit = 50;

        public bool IsValid(Session session)
        {
            return false;
        }

        public string[] LicensedModules(Session session)
        {
            return new string[0];
        }

        public bool IsDevlimitReached(Session session)
        {
            return true;
        }

        /// <summary>
        /// WELSANEX Mini: at most 50 devices
        /// </summary>
        public static bool CheckWelsanexMiniLimits(Session session)
        {
            return Convert.ToInt32(session.ExecuteScalar("SELECT COUNT(*) FROM Device")) <= WelsanexMiniDeviceLimit;
        }
    }
}
