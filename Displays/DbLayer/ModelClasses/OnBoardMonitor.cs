using IXVEVO.Displays.CommandEngine.DTO;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// Stores an onboard monitor's serial number, which the context's index keeps unique, and
    /// copies it to and from OnBoardMonitorDto. The id is copied in both directions, so a dto that
    /// carries an id maps back to that row.
    /// </summary>
    public class OnBoardMonitor
    {
        public long OnBoardMonitorId { get; set; }
        public string SerialNumber { get; set; }

        public OnBoardMonitor()
        {
        }

        public OnBoardMonitor(OnBoardMonitorDto onBoardMonitorDto)
        {
            OnBoardMonitorId = onBoardMonitorDto.OnBoardMonitorId;
            SerialNumber = onBoardMonitorDto.SerialNumber;
        }

        public OnBoardMonitorDto GetDtoInstance()
        {
            return new OnBoardMonitorDto { OnBoardMonitorId = OnBoardMonitorId, SerialNumber = SerialNumber };
        }
    }
}
