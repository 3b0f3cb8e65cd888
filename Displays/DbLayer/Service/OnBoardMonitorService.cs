/*
 * Keeps the set of on-board monitors, known only by serial number. Saving adds a row holding just
 * that serial when none exists. Deleting removes the stored row with a matching serial, and GetAll
 * lists rows in OnBoardMonitorId order.
 */
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class OnBoardMonitorService
    {
        private readonly DbLayerContext context;

        public OnBoardMonitorService(DbLayerContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Adds the monitor unless its serial number is stored already.
        /// </summary>
        public bool SaveOrUpdateOnBoardMonitor(OnBoardMonitor onBoardMonitor)
        {
            // Only the serial number is copied into the new entity, so other fields of the passed
            // object are not stored. An existing row is left unchanged, yet the save still runs
            // and its result is returned.
            if (!context.OnBoardMonitors.Any(x => x.SerialNumber == onBoardMonitor.SerialNumber))
            {
                context.OnBoardMonitors.Add(new OnBoardMonitor { SerialNumber = onBoardMonitor.SerialNumber });
            }

            return context.TrySaveChanges();
        }

        /// <summary>
        /// Deletes by serial number; false when there is none.
        /// </summary>
        public bool Delete(OnBoardMonitor onBoardMonitor)
        {
            var storedMonitor = context.OnBoardMonitors.FirstOrDefault(x => x.SerialNumber == onBoardMonitor.SerialNumber);
            if (storedMonitor == null)
            {
                return false;
            }

            context.OnBoardMonitors.Remove(storedMonitor);
            return context.TrySaveChanges();
        }

        public List<OnBoardMonitor> GetAll()
        {
            return context.OnBoardMonitors.OrderBy(x => x.OnBoardMonitorId).ToList();
        }
    }
}
