namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// The profile applied to a monitor; a monitor has one at most.
    /// </summary>
    public class MonitorProfile
    {
        public long MonitorProfileId { get; set; }
        public Monitor Monitor { get; set; }
        public Profile Profile { get; set; }
    }
}
