/*
 * Loads a report snapshot configuration by its Id through the caller's session; an unknown Id
 * gives null.
 */
using DevExpress.Xpo;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class StatisticsRaportSnapshotCfgMgr
    {
        public StatisticsRaportSnapshotCfg GetById(Session session, int id)
        {
            return session.GetObjectByKey<StatisticsRaportSnapshotCfg>(id);
        }
    }
}
