/*
 * Carries the state of one transfer: its kind, the target monitor's serial number, the host name,
 * and the acknowledgement status.
 */
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.DTO
{
    public class TransferStatusDto
    {
        public long TransferStatusId { get; set; }
        public TransferType TransferType { get; set; }
        public string MonitorSerialNumber { get; set; }
        public string HostName { get; set; }
        public AckStatus AckStatus { get; set; }
    }
}
