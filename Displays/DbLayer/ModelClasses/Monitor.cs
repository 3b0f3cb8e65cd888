/*
 * Stores a monitor row and converts it to and from MonitorDto. Building from a dto copies the
 * scalar fields but not HostPc or FeatureValues, so the caller must attach the host entity itself.
 * GetDtoInstance includes the host only when HostPc was loaded, and it leaves FeatureValues unset.
 */
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    public class Monitor
    {
        public long MonitorId { get; set; }
        public string SerialNumber { get; set; }
        public string ManufacturerName { get; set; }
        public bool IsLegacy { get; set; }
        public MonitorConnectionMode ConnectionMode { get; set; }
        public HostPc HostPc { get; set; }

        public Monitor()
        {
        }

        public Monitor(MonitorDto monitorDto)
        {
            // A nonzero MonitorId is kept, so the new object carries the key of an existing row.
            MonitorId = monitorDto.MonitorId;
            SerialNumber = monitorDto.SerialNumber;
            ManufacturerName = monitorDto.ManufacturerName;
            IsLegacy = monitorDto.IsLegacy;
            ConnectionMode = monitorDto.ConnectionMode;
        }

        public MonitorDto GetDtoInstance()
        {
            return new MonitorDto
            {
                MonitorId = MonitorId,
                SerialNumber = SerialNumber,
                ManufacturerName = ManufacturerName,
                IsLegacy = IsLegacy,
                ConnectionMode = ConnectionMode,
                HostPc = HostPc?.GetDtoInstance()
            };
        }
    }
}
