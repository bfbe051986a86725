/*
 * Applies the configured language to the given thread: when ServiceConfiguration.Language is
 * non-empty, both the formatting culture and the UI culture are built from it, with trace entries
 * before and after, and a null or empty language leaves the thread unchanged.
 */
using System.Globalization;
using System.Threading;
using WELSANEX.BL.Mgr;
using WELSANEX.DAL.WELSANEX;
using WELSANEX.SERVICES;
   

namespace WELSANEX.SERVICES.BL.Mgr
{
    public class CultureMgr : BaseMgr
    {
        public static void UpdateCultures(Thread thread, ServiceConfiguration serviceConfiguration)
        {
            ServiceMgr.LogTrace("Language: " + serviceConfiguration.Language);
            if (!string.IsNullOrEmpty(serviceConfiguration.Language))
            {
                ServiceMgr.LogTrace("Language set");
                thread.CurrentCulture = new CultureInfo(serviceConfiguration.Language);
                thread.CurrentUICulture = new CultureInfo(serviceConfiguration.Language);
                ServiceMgr.LogTrace("Language current : " + thread.CurrentUICulture);
            }
        }
    }
}
