/*
 * Stores a named scheduler tied to at most one monitor and converts it to and from SchedulerDto. A
 * null monitor stays null in either direction; otherwise the conversion goes through Monitor's own
 * constructor or GetDtoInstance, which carries host data only when the host was loaded.
 */
using IXVEVO.Displays.CommandEngine.DTO;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    public class Scheduler
    {
        public long SchedulerId { get; set; }
        public string SchedulerUniqueName { get; set; }
        public Monitor Monitor { get; set; }

        public Scheduler()
        {
        }

        /// <summary>
        /// The monitor is copied as given, unattached; the service resolves it before saving.
        /// </summary>
        public Scheduler(SchedulerDto schedulerDto)
        {
            SchedulerId = schedulerDto.SchedulerId;
            SchedulerUniqueName = schedulerDto.SchedulerUniqueName;
            Monitor = schedulerDto.Monitor == null ? null : new Monitor(schedulerDto.Monitor);
        }

        public SchedulerDto GetDtoInstance()
        {
            return new SchedulerDto { SchedulerId = SchedulerId, SchedulerUniqueName = SchedulerUniqueName, Monitor = Monitor?.GetDtoInstance() };
        }
    }
}
