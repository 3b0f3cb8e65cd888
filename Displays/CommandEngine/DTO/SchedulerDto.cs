/*
 * Carries a scheduler's stored id, its unique name and the monitor it refers to.
 */
namespace IXVEVO.Displays.CommandEngine.DTO
{
    public class SchedulerDto
    {
        public long SchedulerId { get; set; }
        public string SchedulerUniqueName { get; set; }
        public MonitorDto Monitor { get; set; }
    }
}
