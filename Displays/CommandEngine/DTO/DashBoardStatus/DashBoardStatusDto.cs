/*
 * Carries monitor counts for a dashboard: the total, and how many are online and how many are
 * offline.
 */
namespace IXVEVO.Displays.CommandEngine.DTO.DashBoardStatus
{
    public class DashBoardStatusDto
    {
        public int TotalMonitors { get; set; }
        public int OnlineMonitors { get; set; }
        public int OfflineMonitors { get; set; }
    }
}
