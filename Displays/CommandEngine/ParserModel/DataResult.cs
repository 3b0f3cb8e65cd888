/*
 * Answers a data request. RequestType names the kind of data, and the members that match it hold
 * the results: monitors, dashboard counts, feature values, login status, preferences, users,
 * profiles, tags, schedulers, onboard monitors or transfer states. Users and UsersAdGroup are both
 * user lists and differ only by member name.
 */
using System.Collections.Generic;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.CommandEngine.DTO.DashBoardStatus;
using IXVEVO.Displays.CommandEngine.DTO.Login;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.ParserModel
{
    public class DataResult
    {
        public DataRequestType RequestType { get; set; }
        public List<MonitorDto> Monitors { get; set; }
        public DashBoardStatusDto DashBoardStatus { get; set; }
        public List<FeatureValueDto> FeatureValues { get; set; }
        public LoginStatusDto LoginStatus { get; set; }
        public List<UserPreferencesDto> UserPreferencesDtOs { get; set; }
        public List<UserDto> UsersAdGroup { get; set; }
        public List<ProfileDto> ProfileDtOs { get; set; }
        public List<TagDto> TagDtOs { get; set; }
        public List<SchedulerDto> SchedulerDtOs { get; set; }
        public List<UserDto> Users { get; set; }
        public List<OnBoardMonitorDto> OnBoardMonitorDtOs { get; set; }
        public List<TransferStatusDto> TransferStatusDtOs { get; set; }
    }
}
