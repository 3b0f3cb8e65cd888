/*
 * Stores schedulers by unique name and reads them back with their monitor and host PC loaded.
 * SaveOrUpdate resolves the monitor against stored rows instead of attaching the incoming object.
 * All reads share the Schedulers query, ordered by SchedulerId.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class SchedulerService
    {
        private readonly DbLayerContext context;

        public SchedulerService(DbLayerContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Upserts by unique name; the monitor is found by MonitorId, else by SerialNumber. The
        /// saved scheduler comes back with its monitor and host PC.
        /// </summary>
        public bool SaveOrUpdate(Scheduler scheduler, out Scheduler savedScheduler)
        {
            // This lookup goes through Schedulers(), so an existing scheduler comes back with its
            // monitor and host PC already loaded.
            savedScheduler = GetByUniqueName(scheduler.SchedulerUniqueName);
            if (savedScheduler == null)
            {
                savedScheduler = new Scheduler { SchedulerUniqueName = scheduler.SchedulerUniqueName };
                context.Schedulers.Add(savedScheduler);
            }

            var monitor = scheduler.Monitor;
            // Example: a monitor with MonitorId 7 is looked up by id alone, while one with
            // MonitorId 0 is looked up by serial number. A null monitor, or one that matches no
            // row, clears the scheduler's monitor.
            savedScheduler.Monitor = monitor == null ? null
                : context.Monitors.Include(x => x.HostPc).FirstOrDefault(x => monitor.MonitorId > 0 ? x.MonitorId == monitor.MonitorId : x.SerialNumber == monitor.SerialNumber);
            return context.TrySaveChanges();
        }

        public List<Scheduler> GetByMonitorId(long monitorId)
        {
            // The filter reaches through the Monitor navigation, so only schedulers linked to that
            // monitor id are returned.
            return Schedulers().Where(x => x.Monitor.MonitorId == monitorId).ToList();
        }

        public List<Scheduler> GetAll()
        {
            return Schedulers().ToList();
        }

        public Scheduler GetByUniqueName(string schedulerUniqueName)
        {
            return Schedulers().FirstOrDefault(x => x.SchedulerUniqueName == schedulerUniqueName);
        }

        public bool DeleteByUniqueName(string schedulerUniqueName)
        {
            var scheduler = context.Schedulers.FirstOrDefault(x => x.SchedulerUniqueName == schedulerUniqueName);
            if (scheduler == null)
            {
                return false;
            }

            context.Schedulers.Remove(scheduler);
            return context.TrySaveChanges();
        }

        private IQueryable<Scheduler> Schedulers()
        {
            return context.Schedulers.Include(x => x.Monitor).ThenInclude(x => x.HostPc).OrderBy(x => x.SchedulerId);
        }
    }
}
