/*
 * Stores the state of one transfer and copies its five fields unchanged to and from
 * TransferStatusDto. Because the id is copied too, a row that is read, sent out as a dto and built
 * back keeps its key. The monitor and the host are plain strings here, not links to Monitor or
 * HostPc rows, so the database ties nothing to them.
 */
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// The state of one transfer to one monitor.
    /// </summary>
    public class TransferStatus
    {
        public long TransferStatusId { get; set; }
        public TransferType TransferType { get; set; }
        public string MonitorSerialNumber { get; set; }
        public string HostName { get; set; }
        public AckStatus AckStatus { get; set; }

        public TransferStatus()
        {
        }

        public TransferStatus(TransferStatusDto transferStatusDto)
        {
            TransferStatusId = transferStatusDto.TransferStatusId;
            TransferType = transferStatusDto.TransferType;
            MonitorSerialNumber = transferStatusDto.MonitorSerialNumber;
            HostName = transferStatusDto.HostName;
            AckStatus = transferStatusDto.AckStatus;
        }

        public TransferStatusDto GetDtoInstance()
        {
            return new TransferStatusDto
            {
                TransferStatusId = TransferStatusId,
                TransferType = TransferType,
                MonitorSerialNumber = MonitorSerialNumber,
                HostName = HostName,
                AckStatus = AckStatus
            };
        }
    }
}
