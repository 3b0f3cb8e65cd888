/*
 * Stores and reads monitors and gives the dashboard its counts. Save upserts a monitor by serial
 * number and, in the same save, links it to a host PC found or created by machine name. Every read
 * goes through the private Monitors query, which loads each monitor's host PC and orders by
 * MonitorId. The overload that takes manufacturer names narrows that query to a comma-separated
 * list, and GetByCriteria and GetDashBoardStatus build their own filters on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.CommandEngine.DTO.DashBoardStatus;
using IXVEVO.Displays.DbLayer.ModelClasses;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class MonitorService
    {
        private readonly DbLayerContext context;

        public MonitorService(DbLayerContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Upserts the monitor by serial number, and its host PC by machine name.
        /// </summary>
        public bool Save(MonitorDto monitorDto, out Monitor savedMonitor)
        {
            // GetBySerialNumber goes through Monitors(), so a found monitor is tracked with its
            // HostPc already loaded; a new monitor is only added to the context and is written by
            // the final save.
            savedMonitor = GetBySerialNumber(monitorDto.SerialNumber);
            if (savedMonitor == null)
            {
                savedMonitor = new Monitor { SerialNumber = monitorDto.SerialNumber };
                context.Monitors.Add(savedMonitor);
            }

            savedMonitor.ManufacturerName = monitorDto.ManufacturerName;
            savedMonitor.IsLegacy = monitorDto.IsLegacy;
            savedMonitor.ConnectionMode = monitorDto.ConnectionMode;
            // With no HostPc in the dto, the monitor keeps whatever host it already had.
            if (monitorDto.HostPc != null)
            {
                // Host PCs are matched on machine name only, and the server name and IP on the
                // stored row are then overwritten.
                var hostPc = context.HostPcs.FirstOrDefault(x => x.MachineName == monitorDto.HostPc.MachineName);
                if (hostPc == null)
                {
                    hostPc = new HostPc { MachineName = monitorDto.HostPc.MachineName };
                    context.HostPcs.Add(hostPc);
                }

                hostPc.ServerName = monitorDto.HostPc.ServerName;
                hostPc.ServerIp = monitorDto.HostPc.ServerIp;
                savedMonitor.HostPc = hostPc;
            }

            return context.TrySaveChanges();
        }

        public List<Monitor> GetAll()
        {
            return Monitors().ToList();
        }

        /// <summary>
        /// Monitors of the given comma-separated manufacturers, filtered by each criteria key, the
        /// int value of a MonitorSearchKey as text: MonitorConnectionMode takes the mode as int,
        /// MonitorYear "first#last", the 0-based positions in MonitorId order, both included.
        /// Unknown keys are ignored.
        /// </summary>
        public List<Monitor> GetByCriteria(Dictionary<string, string> criteria, string manufacturerNames)
        {
            var query = Monitors(manufacturerNames);
            // Only the last MonitorYear criterion is kept. The range is applied after all filters,
            // so Skip and Take count positions within the filtered, ordered result.
            string range = null;
            foreach (var criterion in criteria)
            {
                // Keys are compared as text, so the connection-mode key must be "1" and its value
                // an int such as "0" for Online or "1" for Offline.
                if (criterion.Key == Convert.ToString((int)MonitorSearchKey.MonitorConnectionMode))
                {
                    var connectionMode = (MonitorConnectionMode)Convert.ToInt32(criterion.Value);
                    query = query.Where(x => x.ConnectionMode == connectionMode);
                }
                else if (criterion.Key == Convert.ToString((int)MonitorSearchKey.MonitorYear))
                {
                    range = criterion.Value;
                }
            }

            if (range != null)
            {
                var ends = range.Split('#');
                var first = Convert.ToInt32(ends[0]);
                // Example: "2#5" skips two monitors and takes 5 - 2 + 1 = 4, positions 2 to 5. A
                // value with no '#' fails at ends[1].
                query = query.Skip(first).Take(Convert.ToInt32(ends[1]) - first + 1);
            }

            return query.ToList();
        }

        public DashBoardStatusDto GetDashBoardStatus(string manufacturerNames)
        {
            // The query is not run here; each Count below sends its own count query over the same
            // filtered monitors.
            var monitors = Monitors(manufacturerNames);
            return new DashBoardStatusDto
            {
                TotalMonitors = monitors.Count(),
                OnlineMonitors = monitors.Count(x => x.ConnectionMode == MonitorConnectionMode.Online),
                OfflineMonitors = monitors.Count(x => x.ConnectionMode == MonitorConnectionMode.Offline)
            };
        }

        public Monitor GetBySerialNumber(string serialNumber)
        {
            return Monitors().FirstOrDefault(x => x.SerialNumber == serialNumber);
        }

        public Monitor GetById(long monitorId)
        {
            return Monitors().FirstOrDefault(x => x.MonitorId == monitorId);
        }

        /// <summary>
        /// Deletes the monitor with the given one's serial number; false when there is none.
        /// </summary>
        public bool Delete(Monitor monitor)
        {
            // The lookup is by serial number, so the passed monitor does not need to be tracked or
            // have its id set.
            var storedMonitor = context.Monitors.FirstOrDefault(x => x.SerialNumber == monitor.SerialNumber);
            if (storedMonitor == null)
            {
                return false;
            }

            context.Monitors.Remove(storedMonitor);
            return context.TrySaveChanges();
        }

        private IQueryable<Monitor> Monitors()
        {
            // Ordering by MonitorId gives the stable order that GetByCriteria's position range
            // relies on.
            return context.Monitors.Include(x => x.HostPc).OrderBy(x => x.MonitorId);
        }

        private IQueryable<Monitor> Monitors(string manufacturerNames)
        {
            // Names are trimmed, so "A, B" matches A and B exactly; a null argument fails at
            // Split.
            var names = manufacturerNames.Split(',').Select(name => name.Trim()).ToList();
            return Monitors().Where(x => names.Contains(x.ManufacturerName));
        }
    }
}
