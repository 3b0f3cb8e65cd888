/*
 * Holds the enums shared by the agent and its database layer. Members without an explicit value
 * are numbered from 0 in declaration order, so reordering or inserting members changes their
 * numbers. The text keys and values that GetByCriteria compares depend on these numbers.
 * CommandType is backed by a ushort.
 */
namespace IXVEVO.Displays.Enum
{
    /// <summary>
    /// Kind of a packet, the third field of its header.
    /// </summary>
    public enum CommandType : ushort
    {
        /// <summary>
        /// Initialize is 0 and TheftDeterrent is 9; a header number outside 0 to 9 casts to a value
        /// that names no member.
        /// </summary>
        Initialize,
        Command,
        DataRequest,
        DataResult,
        Ack,
        Detection,
        Message,
        FileTransfer,
        VCPCodeAndValues,
        TheftDeterrent
    }

    public enum DataRequestType
    {
        MonitorInfo,
        MonitorPartialInfo,
        MonitorPartialUpdate,
        DashBoardStatus,
        FeatureValues,
        FeatureValueByFeature,
        LoginValidate,
        UserPreference,
        PreferenceData,
        UserAdGroup,
        ProfileData,
        SaveProfile,
        DeleteProfile,
        ProfileMonitorInfo,
        TagData,
        TagDataByMonitors,
        SaveTag,
        DeleteTag,
        ApplyTag,
        RemoveTag,
        SchedulerData,
        SaveScheduler,
        AddScheduler,
        DeleteScheduler,
        WebUser,
        SaveWebUser,
        DeleteWebUser,
        DeleteMonitor,
        OnBoardMonitor,
        DeleteOnBoardMonitor,
        InactiveMonitorData,
        TransferStatus
    }

    public enum AckType
    {
        Profile,
        ProfileDelete,
        ApplyProfile,
        Tag,
        TagDelete,
        ApplyTag,
        RemoveTag,
        Scheduler,
        SchedulerDelete,
        WebUser,
        DeleteWebUser,
        UserPreference,
        DeleteMonitors,
        OnBoardMonitor,
        DeleteOnBoardMonitors
    }

    public enum AckStatus
    {
        /// <summary>
        /// Fail is 0, the default of an unset AckStatus field.
        /// </summary>
        Fail,
        Success,
        NotApplicable
    }

    public enum CommandStatus
    {
        Fail,
        Success
    }

    public enum FeatureValueType
    {
        Monitor,
        Profile
    }

    public enum FeatureType
    {
        Continuous,
        List
    }

    public enum GetSet
    {
        Get,
        Set
    }

    public enum MonitorConnectionMode
    {
        /// <summary>
        /// Online is 0 and Offline is 1; these are the numbers GetByCriteria reads from a
        /// connection-mode criterion.
        /// </summary>
        Online,
        Offline
    }

    /// <summary>
    /// Monitor criteria keys; a criteria dictionary holds the int value of the key as text.
    /// </summary>
    public enum MonitorSearchKey
    {
        /// <summary>
        /// MonitorYear is 0 and MonitorConnectionMode is 1, so the criteria keys are "0" and "1".
        /// </summary>
        MonitorYear,
        MonitorConnectionMode
    }

    public enum TransferType
    {
        Applying,
        MonitorMetaData
    }

    public enum FileContent
    {
        VcpCodeAndValues,
        MonitorMetaData
    }

    /// <summary>
    /// MCCS VCP codes of the features the agent stores.
    /// </summary>
    public enum VcpFunction
    {
        /// <summary>
        /// These values are set explicitly to the VCP code numbers instead of being counted from 0.
        /// </summary>
        Red = 0x16,
        Green = 0x18,
        Blue = 0x1A,
        TheftDeterrent = 0xE0
    }

    public enum SubVcpFunction
    {
        OSDTheftDeterrentModeStandard,
        OSDTheftDeterrentModeEnhanced
    }

    public enum ColorPresetType
    {
        Uninitialised
    }

    public enum TheftDeterrentAction
    {
        Off,
        On
    }

    /// <summary>
    /// Like the other key enums below, this has a single member, valued 0.
    /// </summary>
    public enum ProfileKeys
    {
        ProfileUniqueName
    }

    public enum TagKeys
    {
        TagUniqueName
    }

    public enum UserKeys
    {
        UserName
    }

    public enum SchedulerKeys
    {
        SchedulerUniqueName
    }

    public enum MonitorKeys
    {
        MonitorId
    }
}
