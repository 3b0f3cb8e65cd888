using System.Collections.Generic;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.DTO
{
    /// <summary>
    /// A monitor; FeatureValues are the values a host reports with it and are not stored on the monitor.
    /// </summary>
    public class MonitorDto
    {
        public long MonitorId { get; set; }
        public string SerialNumber { get; set; }
        public string ManufacturerName { get; set; }
        public bool IsLegacy { get; set; }
        public MonitorConnectionMode ConnectionMode { get; set; }
        public HostPcDto HostPc { get; set; }
        public List<FeatureValueDto> FeatureValues { get; set; }
    }
}
