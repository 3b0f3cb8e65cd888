/*
 * Contract for the agent's persistence, covering monitors, dashboard status, feature values, users
 * and their directory groups, profiles, tags, schedulers, onboard monitors and file transfer
 * status. Most writes report success as a bool rather than throwing. Some reads take criteria as
 * string key/value pairs, and some updates also hand back the affected records through out
 * parameters. Command and theft-deterrent acknowledgement packets are passed straight in for
 * processing.
 */
using System.Collections.Generic;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.CommandEngine.DTO.DashBoardStatus;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Landarex.Server.Agent.Database
{
    public interface IDatabaseHandler
    {
        void InitDatabase();
        List<MonitorDto> SaveMonitors(List<MonitorDto> monitors);
        List<MonitorDto> GetAllMonitors(Dictionary<string, string> criteria);
        DashBoardStatusDto GetDashBoardStatus();
        bool SaveFeatureValues(List<FeatureValueDto> featureValueDtos);

        List<FeatureValueDto> GetFeatureValues(FeatureValueType featureValueType, long typeId);
        UserDto GetWebUserByUserName(string userName);
        /// <summary>
        /// Takes the same AdGroup list type that IActiveDirectoryHandler.GetGroupPrincipals
        /// returns, so the groups looked up for a user can be passed straight through.
        /// </summary>
        bool SaveByUserName(string userName, List<Displays.DbLayer.ModelClasses.AdGroup> adGroups);
        void ProcessAckResponse(CommandStatusPacket commandStatus);
        void ProcessTheftDeterrentAckResponse(TheftDeterrentStatusPacket theftDeterrentStatusPacket);
        bool SaveOrUpdateUserPreference(List<UserPreferencesDto> userPreferencesDtos);
        List<UserPreferencesDto> GetUserPreferenceByUsername(string userName);
        /// <summary>
        /// Besides the bool, the out list returns the monitors the update touched, so callers can
        /// act on them without reloading.
        /// </summary>
        bool UpdateDisconnectedStatus(string hostName, out List<MonitorDto> updatedMonitorDtos);
        List<UserDto> GetAllActiveDirectoryUsers();
        bool SaveProfileAndFeature(List<ProfileDto> profileDtos, List<FeatureValueDto> featureValues);
        List<ProfileDto> GetAllProfiles();
        bool SaveMonitorProfile(List<string> monitorSerialNumbers, long profileId);
        bool DeleteProfile(string profileUniqueName);
        List<TagDto> GetAllTags();
        bool DeleteTag(string tagUniqueName);
        bool SaveOrUpdateTag(List<TagDto> tagDtos);
        bool ApplyTagToMonitor(TagDto tagDto, List<MonitorDto> monitorDtos);
        bool RemoveTagFromMonitor(TagDto tagDto, List<MonitorDto> monitorDtos);
        List<SchedulerDto> GetSchedulerByMonitor(long monitorId);
        List<SchedulerDto> GetAllScheduler();
        /// <summary>
        /// The out parameter returns the schedulers as saved, apart from the bool outcome; the
        /// delete request below reports deletions the same way.
        /// </summary>
        bool SaveOrUpdateScheduler(List<SchedulerDto> schedulerDtos, out List<SchedulerDto> savedSchedulers);
        bool ProcessDeleteSchedulerRequest(List<SchedulerDto> schedulerDtos, out List<SchedulerDto> deletedSchedulers);
        bool SaveOrUpdateWebUser(List<UserDto> userDtos);
        bool ProcessDeleteWebUserRequest(List<UserDto> userDtos);
        List<UserDto> GetWebUserByUsername(string userName);
        List<UserDto> GetAllWebUser();
        bool ProcessDeleteMonitorRequest(List<MonitorDto> monitorDtos);
        bool SaveOrUpdateOnBoardMonitor(List<OnBoardMonitorDto> onBoardMonitorDtos);
        bool ProcessDeleteOnBoardMonitorRequest(List<OnBoardMonitorDto> onBoardMonitorDtos);
        List<OnBoardMonitorDto> GetAllOnBoardMonitors();
        List<TagDto> GetAllTagsByMonitor(List<string> monitorSerialNumbers);
        List<FeatureValueDto> GetFeatureValueByFeature(FeatureValueType featureValueType, long typeId, int featureEnum);
        bool AddOrUpdateFileTransferStatus(List<TransferStatusDto> transferStatusDtos);
        List<TransferStatusDto> GetTransferStatus(Dictionary<string, string> criteria);
        bool ValidateWebUserPassword(string userName, string hashPassword);
    }
}
