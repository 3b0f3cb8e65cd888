namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// A tag applied to a monitor.
    /// </summary>
    public class MonitorTag
    {
        public long MonitorTagId { get; set; }
        public Monitor Monitor { get; set; }
        public Tag Tag { get; set; }
    }
}
