/*
 * Carries an onboard monitor's stored id and its serial number.
 */
namespace IXVEVO.Displays.CommandEngine.DTO
{
    public class OnBoardMonitorDto
    {
        public long OnBoardMonitorId { get; set; }
        public string SerialNumber { get; set; }
    }
}
