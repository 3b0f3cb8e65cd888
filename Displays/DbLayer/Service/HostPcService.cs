/*
 * Marks every monitor of a host PC Offline when that host disconnects. It loads the host by
 * machine name together with its monitors and returns the context's save result.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using IXVEVO.Displays.DbLayer.ModelClasses;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class HostPcService
    {
        private readonly DbLayerContext context;

        public HostPcService(DbLayerContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Sets the host's monitors Offline and returns them; false for an unknown host.
        /// </summary>
        public bool UpdateDisconnectedStatus(string hostName, out List<Monitor> updatedMonitors)
        {
            // The out list is set before any return, so an unknown host yields an empty list, not
            // null.
            updatedMonitors = new List<Monitor>();
            // Include loads the monitors in the same query, so the loop below has them to change.
            var hostPc = context.HostPcs.Include(x => x.Monitors).FirstOrDefault(x => x.MachineName == hostName);
            if (hostPc == null)
            {
                return false;
            }

            foreach (var monitor in hostPc.Monitors)
            {
                monitor.ConnectionMode = MonitorConnectionMode.Offline;
            }

            updatedMonitors = hostPc.Monitors;
            return context.TrySaveChanges();
        }
    }
}
