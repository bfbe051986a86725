/*
 * Turns each device's latest moving availability statistic into a rating from 1 to 5, updating the
 * device's existing DeviceRating row or adding one, all within one SessionWelsanex.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using WELSANEX.DAL.WELSANEX;

namespace WELSANEX.BL.Mgr
{
    public class DeviceRatingMgr
    {
        /// <summary>
        /// Rating of each device from its latest moving availability: 99% 5, 95% 4, 90% 3, 75% 2, else 1
        /// </summary>
        public void PerformAllRatingCalculations()
        {
            using (var session = new SessionWelsanex())
                foreach (DeviceAvailabilityStatistic moving in DeviceAvailabilityStatisticMgr.GetLatestMovingStatistics(session))
                {
                    // Looks up the device's rating row; a device without one gets a new row, so
                    // repeated runs update the row instead of adding another.
                    DeviceRating rating = new XPCollection<DeviceRating>(session, CriteriaOperator.Parse("[Device] == ?", moving.Device)).FirstOrDefault()
                        ?? new DeviceRating { Device = moving.Device };
                    double availability = moving.Availability;
                    // Thresholds are tested from the top: 96.5 fails 99 but meets 95 and gives 4,
                    // while 74.9 meets none and gives 1.
                    rating.Rating = availability >= 99 ? 5 : availability >= 95 ? 4 : availability >= 90 ? 3 : availability >= 75 ? 2 : 1;
                    rating.CalculatedTime = DateTime.Now;
                    session.Save(rating);
                }
        }
    }
}
