/*
 * Serves as the agent's database facade, turning DTO requests into service calls and turning the
 * stored entities back into DTOs. Each public method creates its own DbLayerContext and builds
 * every service it needs on that one context. The method then converts results with
 * GetDtoInstance, or builds entities from DTOs with constructors, and disposes the context in a
 * finally block. Exceptions raised inside the try blocks are logged through the injected logger
 * and not rethrown, so callers receive the method's default: an empty list, null, false, or true
 * for some batch saves. The only state beyond each call is the logger and a static lock that
 * serializes transfer-status writes across all instances.
 */
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.CommandEngine.DTO.DashBoardStatus;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.DbLayer.ModelClasses;
using IXVEVO.Displays.DbLayer.Service;
using IXVEVO.Displays.DbLayer.Service.IService;
using IXVEVO.Displays.Enum;
using IXVEVO.Displays.Log;
using IXVEVO.Landarex.Server.Agent.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;

namespace IXVEVO.Landarex.Server.Agent.Database
{
    /// <summary>
    /// Represents the database handler class which contains all methos related to database
    /// </summary>
    public class DatabaseHandler : IDatabaseHandler
    {
        /// <summary>
        /// Lock used to serialize the transfer status updates
        /// </summary>
        private static readonly object TransferStatusUpdateLock = new object();

        /// <summary>
        /// Holds the logger reference
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseHandler"/> class.
        /// </summary>
        /// <param name="logger">Holds the logger reference</param>
        public DatabaseHandler(ILogger logger)
        {
            // The logger is stored without a null check. Every method calls it inside its try
            // block for the Verbose Start/End markers and again in its catch block, so a usable
            // logger is a precondition for the whole class.
            this.logger = logger;
        }

        /// <summary>
        /// Initialized the database with default values at the time of first time start up
        /// </summary>
        public void InitDatabase()
        {
            // The context is declared outside the try so that the finally block can reach it. The
            // null-conditional Dispose covers a failure that happens before the context is
            // assigned. Every method below follows this same shape.
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::InitDatabase - Start");

                dbLayerContext = new DbLayerContext();
                var userService = new UserService(dbLayerContext);
                // The user name is the fixed value "admin". If that user does not exist, the
                // method does nothing apart from logging its Start/End markers.
                var user = userService.GetWebUserByUserName("admin");
                if (user != null)
                {
                    // If the default user preferences are not already set
                    if (user.UserPreference?.Count == 0)
                    {
                        // The check "?.Count == 0" is false both when the collection has items and
                        // when it is null. Defaults are therefore written only for an admin whose
                        // preference collection exists and is empty, so repeated start-ups do not
                        // add duplicates.
                        var userPreferencesService = new UserPreferencesService(dbLayerContext);
                        // The defaults are built from the loaded user and saved through the same
                        // context that loaded the user.
                        userPreferencesService.Save(userPreferencesService.GetDefaultUserPreferences(user));
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::InitDatabase - End");
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and start-up carries on without the default
                // preferences.
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }
        }
        
        /// <summary>
        /// To save the Monitors into the database
        /// </summary>
        /// <param name="monitors">Monitors To Save</param>
        /// <returns>Saved Monitors</returns>
        public List<MonitorDto> SaveMonitors(List<MonitorDto> monitors)
        {
            // The result holds only monitors whose save succeeded, in input order. If an exception
            // stops the loop partway, the monitors already added are still returned.
            List<MonitorDto> savedMonitorDtos = new List<MonitorDto>();

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveMonitors - Start");

                dbLayerContext = new DbLayerContext();
                var monitorService = new MonitorService(dbLayerContext);
            
                // A null list throws inside the try block. The exception is logged and the caller
                // gets an empty list.
                foreach (var monitor in monitors)
                {
                    if (monitor.HostPc != null)
                    {
                        // The host PC's server name and IP are overwritten with this machine's
                        // values on the caller's own DTO before the save, so the caller sees the
                        // change too. Monitors without a HostPc are saved as they are.
                        monitor.HostPc.ServerName = ServiceController.MachineHostName;
                        monitor.HostPc.ServerIp = ServiceController.MachineIpAddress;
                    }

                    Monitor savedMonitor;
                    // Save reports success through its return value and hands back the stored
                    // entity through the out parameter. The DTO is rebuilt from that entity, so
                    // the result reflects what was stored rather than the input.
                    if (monitorService.Save(monitor, out savedMonitor) == true)
                    {
                        savedMonitorDtos.Add(savedMonitor.GetDtoInstance());
                    }
                    else
                    {
                        // A failed save is logged at Critical level and the loop moves on to the
                        // next monitor. That monitor is simply missing from the returned list.
                        logger.WriteLog(EventLevel.Critical, "DatabaseHandler::SaveMonitors - Failed to save the Monitor with Serial No : " + monitor.SerialNumber);
                    }                    
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveMonitors - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return savedMonitorDtos;
        }

        /// <summary>
        /// To Get All the Monitors By RX/TCP criteria
        /// </summary>
        /// <param name="criteria">Monitor Criteria</param>
        /// <returns>Monitors</returns>
        public List<MonitorDto> GetAllMonitors(Dictionary<string, string> criteria)
        {
            List<MonitorDto> monitorDtos = new List<MonitorDto>();

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllMonitors - Start");

                dbLayerContext = new DbLayerContext();
                MonitorService monitorService = new MonitorService(dbLayerContext);
                // The expression "criteria?.Count > 0" is false for both a null and an empty
                // dictionary, so either case returns every monitor through GetAll. Any entry
                // switches to GetByCriteria, which also receives the manufacturer name from the
                // application settings.
                foreach (Monitor monitor in criteria?.Count > 0 ? monitorService.GetByCriteria(criteria, Settings.Default.HPManuFactureName) : monitorService.GetAll())
                {
                    monitorDtos.Add(monitor.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllMonitors - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return monitorDtos;
        }

        /// <summary>
        /// To Get the DashBoard Status Information
        /// </summary>
        /// <returns>DashBoard Status</returns>
        public DashBoardStatusDto GetDashBoardStatus()
        {
            // The value stays null when the service throws, so callers must handle a null
            // dashboard.
            DashBoardStatusDto dashBoardStatusDto = null;
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetDashBoardStatus - Start");

                dbLayerContext = new DbLayerContext();
                MonitorService monitorService = new MonitorService(dbLayerContext);
                // The same manufacturer setting used by the criteria query in GetAllMonitors is
                // passed here.
                dashBoardStatusDto = monitorService.GetDashBoardStatus(Settings.Default.HPManuFactureName);

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetDashBoardStatus - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return dashBoardStatusDto;
        }

        /// <summary>
        /// To Save the Feature Values
        /// </summary>
        /// <param name="featureValueDtos">Feature Values</param>
        /// <returns>True if succeeds</returns>
        public bool SaveFeatureValues(List<FeatureValueDto> featureValueDtos)
        {
            // The result starts as false, so a null list returns false without opening a context.
            bool isSaveSucceeded = false;
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveFeatureValues - Start");

                if (featureValueDtos != null)
                {
                    // Because the result is seeded with Any(), an empty list returns false even
                    // though no save failed.
                    dbLayerContext = new DbLayerContext();
                    var featureValueService = new FeatureValueService(dbLayerContext);
                    // Every value is saved, and the result is true only when each of them saved.
                    isSaveSucceeded = featureValueDtos.Any();
                    foreach (FeatureValueDto featureValueDto in featureValueDtos)
                    {
                        // The non-short-circuit "&=" still runs Save after a failure. For example,
                        // with three values where the second fails, the result goes true, true,
                        // false, false.
                        isSaveSucceeded &= featureValueService.Save(featureValueDto);
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveFeatureValues - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Get the Feature Values By Type
        /// </summary>
        /// <param name="featureValueType">FeatureValue Type</param>
        /// <param name="typeId">Type Id</param>
        /// <returns>Feature Values</returns>
        public List<FeatureValueDto> GetFeatureValues(FeatureValueType featureValueType, long typeId)
        {
            // The list is filled one entity at a time. An exception partway returns whatever was
            // converted before it.
            List<FeatureValueDto> featureValueDtos = new List<FeatureValueDto>();
            DbLayerContext dbLayerContext = null;

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetFeatureValues - Start");

                dbLayerContext = new DbLayerContext();
                var featureValueService = new FeatureValueService(dbLayerContext);
                // The service filters by the value type and the owning id, for example Monitor
                // plus a monitor id.
                foreach (FeatureValue featureValue in featureValueService.GetFeatureValues(featureValueType, typeId))
                {
                    featureValueDtos.Add(featureValue.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetFeatureValues - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return featureValueDtos;
        }

        /// <summary>
        /// To Get the Web User By Username
        /// </summary>
        /// <param name="userName">User Name</param>
        /// <returns>User Dto</returns>
        public UserDto GetWebUserByUserName(string userName)
        {
            UserDto userDto = null;
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetWebUserByUserName - Start");

                dbLayerContext = new DbLayerContext();
                var userService = new UserService(dbLayerContext);
                // When no user matches, the null-conditional call gives null without calling
                // GetDtoInstance. The caller sees the same null on an exception.
                userDto = userService.GetWebUserByUserName(userName)?.GetDtoInstance();

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetWebUserByUserName - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return userDto;
        }

        /// <summary>
        /// To Save or update User By Username
        /// </summary>
        /// <param name="userName">User Name</param>
        /// <param name="adGroups">AdGroup</param>
        /// <returns>True if succeds</returns>
        public bool SaveByUserName(string userName, List<AdGroup> adGroups)
        {
            DbLayerContext dbLayerContext = null;
            bool isSaveSucceeded = false;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveByUserName - Start");

                dbLayerContext = new DbLayerContext();
                var userService = new UserService(dbLayerContext);
                // The result comes straight from the host-user save, which receives the AD groups
                // unchanged. An exception leaves the initial false.
                isSaveSucceeded = userService.SaveHostUserByUserName(userName, adGroups);

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveByUserName - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Process the ACK Response - Saving the feature(with value or string value) based on its ACK
        /// </summary>
        /// <param name="commandStatus">Command Status</param>
        public void ProcessAckResponse(CommandStatusPacket commandStatus)
        {
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessACKResponse - Start");

                // A null packet, a null command list or an empty list makes this comparison false,
                // so nothing is written and only the Start/End markers are logged.
                if (commandStatus?.Commands?.Count > 0)
                {
                    // Only commands that report Success are kept. ToList evaluates the filter once
                    // so that Any and the foreach do not run it twice.
                    var commands = commandStatus.Commands.Where(x => x.CommandStatus == Displays.Enum.CommandStatus.Success).ToList();
                    if (commands.Any())
                    {
                        // A context is opened only when at least one successful command exists.
                        dbLayerContext = new DbLayerContext();
                        var monitorService = new MonitorService(dbLayerContext);
                        Monitor monitor;
                        
                        // A MonitorId of 0 means the packet carries no database id, so the monitor
                        // is found by serial number instead.
                        if (commandStatus.MonitorId == 0)
                        {
                            monitor = monitorService.GetBySerialNumber(commandStatus.MonitorSerialNumber);
                        }
                        else
                        {
                            monitor = monitorService.GetById(commandStatus.MonitorId);
                        }

                        // The monitor must exist and have a positive id. Otherwise the whole batch
                        // of commands is dropped with a single error log.
                        if (monitor != null && monitor.MonitorId > 0)
                        {
                            // The resolved id is written back into the packet. All writes below
                            // use it, and the caller's packet object keeps the database id even
                            // when it arrived as 0.
                            commandStatus.MonitorId = monitor.MonitorId;

                            var featureService = new FeatureService(dbLayerContext);
                            var featureValueService = new FeatureValueService(dbLayerContext);

                            foreach (var command in commands)
                            {
                                // The command id is used directly as the feature enum when looking
                                // up the feature.
                                var feature = featureService.GetByFeatureEnum(command.CommandId);
                                if (feature != null)
                                {
                                    // For legacy monitors, an ACK for one of Red, Green or Blue
                                    // first resets the other two colour values.
                                    if (monitor.IsLegacy)
                                    {
                                        if (feature.FeatureEnum == (int)VcpFunction.Red || feature.FeatureEnum == (int)VcpFunction.Green || feature.FeatureEnum == (int)VcpFunction.Blue)
                                        {                                            
                                            // For example, an ACK for Green resets the stored Red
                                            // and Blue values to Uninitialised, and the next step
                                            // then stores Green's acknowledged value.
                                            UpdateColorValueForLegacyMonitor(commandStatus.MonitorId, featureService, featureValueService, (VcpFunction)feature.FeatureEnum);
                                        }
                                    }

                                    // List-type features store the command's string value. Every
                                    // other feature type stores the numeric value cast to int.
                                    if (command.FeatureType == FeatureType.List)
                                    {
                                        featureValueService.UpdateFeatureValue(FeatureValueType.Monitor, commandStatus.MonitorId, feature.FeatureId, command.StringValue);
                                    }
                                    else
                                    {
                                        featureValueService.UpdateFeatureValue(FeatureValueType.Monitor, commandStatus.MonitorId, feature.FeatureId, (int)command.Value);
                                    }
                                }
                                else
                                {
                                    // A command whose feature is not found is logged, and the
                                    // remaining commands are still processed.
                                    logger.WriteLog(EventLevel.Error, "DatabaseHandler::ProcessACKResponse - Unable to update the command status, Feature is null");
                                }
                            }
                        }
                        else
                        {
                            logger.WriteLog(EventLevel.Error, "DatabaseHandler::ProcessACKResponse - Unable to update the command status, Monitor is null");
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessACKResponse - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }
        }

        /// <summary>
        /// To Process the ACK response of Theft Deterrent
        /// </summary>
        /// <param name="theftDeterrentStatusPacket">Theft Deterrent Status</param>
        public void ProcessTheftDeterrentAckResponse(TheftDeterrentStatusPacket theftDeterrentStatusPacket)
        {
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessTheftDeterrentAckResponse - Start");

                // A null packet does nothing besides the Start/End logging.
                if (theftDeterrentStatusPacket != null)
                {
                    dbLayerContext = new DbLayerContext();
                    var monitorService = new MonitorService(dbLayerContext);
                    Monitor monitor;

                    // The monitor lookup follows the same rule as the ACK handler: id 0 means look
                    // up by serial number. Unlike that handler, the packet's MonitorId is not
                    // updated here.
                    if (theftDeterrentStatusPacket.MonitorId == 0)
                    {
                        monitor = monitorService.GetBySerialNumber(theftDeterrentStatusPacket.MonitorSerialNumber);
                    }
                    else
                    {
                        monitor = monitorService.GetById(theftDeterrentStatusPacket.MonitorId);
                    }

                    if (monitor != null && monitor.MonitorId > 0)
                    {
                        var featureService = new FeatureService(dbLayerContext);
                        var featureValueService = new FeatureValueService(dbLayerContext);
                        
                        // The feature is always the fixed TheftDeterrent entry, whatever the
                        // packet holds.
                        var feature = featureService.GetByFeatureEnum((int)VcpFunction.TheftDeterrent);
                        if (feature != null)
                        {
                            // Only the On action maps to the enhanced mode. Every other action
                            // value maps to the standard mode.
                            SubVcpFunction subVcpFunction =  theftDeterrentStatusPacket.TheftDeterrentAction == TheftDeterrentAction.On ? SubVcpFunction.OSDTheftDeterrentModeEnhanced : SubVcpFunction.OSDTheftDeterrentModeStandard;
                            // The mode is stored as the integer value of the sub-function on the
                            // looked-up monitor's id.
                            featureValueService.UpdateFeatureValue(FeatureValueType.Monitor, monitor.MonitorId, feature.FeatureId, (int)subVcpFunction);
                        }
                        else
                        {
                            logger.WriteLog(EventLevel.Error, "DatabaseHandler::ProcessTheftDeterrentAckResponse - Unable to update the Theft status, Feature is null");
                        }
                    }
                    else
                    {
                        logger.WriteLog(EventLevel.Error, "DatabaseHandler::ProcessTheftDeterrentAckResponse - Unable to update the command status, Monitor is null");
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessTheftDeterrentAckResponse - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }
        }

        /// <summary>
        /// To Save or Update the User Preferences
        /// </summary>
        /// <param name="userPreferencesDtos">User Preferences</param>
        /// <returns>True if succeeds</returns>
        public bool SaveOrUpdateUserPreference(List<UserPreferencesDto> userPreferencesDtos)
        {
            // The result starts as true, so a null or empty list reports success.
            bool isSaveSucceeded = true;

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveOrUpdate - Start");

                if (userPreferencesDtos != null)
                {
                    dbLayerContext = new DbLayerContext();
                    var userPreferencesService = new UserPreferencesService(dbLayerContext);
                    foreach (UserPreferencesDto userPreferencesDto in userPreferencesDtos)
                    {
                        // Every preference is attempted. One false save turns the result false and
                        // nothing turns it back; for example, the outcomes [true, false, true]
                        // give false.
                        var isSaved = userPreferencesService.SaveOrUpdate(userPreferencesDto);
                        if(!isSaved)
                        {
                            isSaveSucceeded = false;
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveOrUpdate - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Get the User preferences By User Name
        /// </summary>
        /// <param name="userName">User Name</param>
        /// <returns>User Preferences</returns>
        public List<UserPreferencesDto> GetUserPreferenceByUsername(string userName)
        {
            List<UserPreferencesDto> userPreferencesDtos = new List<UserPreferencesDto>();
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetUserPreferenceByUsername - Start");

                dbLayerContext = new DbLayerContext();
                var userPreferencesService = new UserPreferencesService(dbLayerContext);
                // The service selects preferences by user name. No match gives an empty list.
                foreach (UserPreferences userPreferences in userPreferencesService.GetByUsername(userName))
                {
                    userPreferencesDtos.Add(userPreferences.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetUserPreferenceByUsername - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return userPreferencesDtos;
        }

        /// <summary>
        /// Updates the disconnected status to the monitor
        /// </summary>
        /// <param name="hostName">Holds the host name</param>
        /// <param name="updatedMonitorDtos">Updated Monitors</param>
        /// <returns>True if succeeds</returns>
        public bool UpdateDisconnectedStatus(string hostName, out List<MonitorDto> updatedMonitorDtos)
        {
            bool isUpdateSucceeded = false;
            DbLayerContext dbLayerContext = null;
            // The out list is assigned before the try block, so callers always receive a non-null
            // list, even on failure.
            updatedMonitorDtos = new List<MonitorDto>();

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::UpdateDisconnectedStatus - Start");

                dbLayerContext = new DbLayerContext();
                var hostPcService = new HostPcService(dbLayerContext);
                List<Monitor> updatedMonitors;
                // The service returns the monitors it changed for this host through the out list.
                // Those monitors are converted only when the service reports success.
                if (hostPcService.UpdateDisconnectedStatus(hostName, out updatedMonitors) == true)
                {
                    isUpdateSucceeded = true;
                    foreach (Monitor monitor in updatedMonitors)
                    {
                        updatedMonitorDtos.Add(monitor.GetDtoInstance());
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::UpdateDisconnectedStatus - End");
            }
            catch (Exception ex)
            {
                // Any exception forces false, even if the service call had already returned true.
                isUpdateSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isUpdateSucceeded;
        }

        /// <summary>
        /// To Get the Active Directory Users
        /// </summary>
        /// <returns>AD Users</returns>
        public List<UserDto> GetAllActiveDirectoryUsers()
        {
            List<UserDto> adUserDtos = new List<UserDto>();
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllActiveDirectoryUsers - Start");

                dbLayerContext = new DbLayerContext();
                var userService = new UserService(dbLayerContext);
                // Only the users that the service returns as Active Directory users are converted.
                foreach (User user in userService.GetAllActiveDirectoryUsers())
                {
                    adUserDtos.Add(user.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllActiveDirectoryUsers - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return adUserDtos;
        }

        /// <summary>
        /// To Save Profile And Feature
        /// </summary>
        /// <param name="profileDtos">Profiles</param>
        /// <param name="featureValues">Feature Values</param>
        /// <returns>True if succeeds</returns>
        public bool SaveProfileAndFeature(List<ProfileDto> profileDtos, List<FeatureValueDto> featureValues)
        {
            // The result starts as true, so a null profile list returns true without opening a
            // context.
            bool isSaveSucceeded = true;
            Profile savedProfile = null;

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveProfileAndFeature - Start");

                if (profileDtos != null)
                {
                    dbLayerContext = new DbLayerContext();

                    var profileService = new ProfileService(dbLayerContext);

                    foreach (var profileDto in profileDtos)
                    {
                        // The saved profile is returned through the out parameter and overwritten
                        // for each DTO. Its id is what the matching feature values are re-pointed
                        // to below.
                        isSaveSucceeded = profileService.Save(profileDto, out savedProfile);
                        // A failed profile stops the profile loop.
                        if (isSaveSucceeded == false)
                        {
                            break;
                        }

                        // The "== true" test always holds here because of the break above. The
                        // real gate is the null check, so a null feature-value list saves profiles
                        // only.
                        if (isSaveSucceeded == true && featureValues != null)
                        {
                            // Feature values are matched by the incoming DTO's ProfileId with a
                            // Profile type. For example, a DTO with ProfileId 5 picks every
                            // Profile value with TypeId 5.
                            var sourceFeatureValues = featureValues.Where(x => x.Type == FeatureValueType.Profile && x.TypeId == profileDto.ProfileId).ToList();
                            if (sourceFeatureValues.Any())
                            {
                                // A feature-value service is created for each profile that has
                                // values. All of them share the single context.
                                var featureValueService = new FeatureValueService(dbLayerContext);
                                foreach (var featureValue in sourceFeatureValues)
                                {
                                    // This writes into the caller's DTO. Continuing the example,
                                    // if the stored profile comes back with ProfileId 12, the
                                    // values picked by TypeId 5 are saved with TypeId 12.
                                    featureValue.TypeId = savedProfile.ProfileId;

                                    // A valid value is saved. An invalid value with an existing id
                                    // is deleted. An invalid value with id 0 or below is skipped
                                    // and leaves the result as it was.
                                    if (featureValue.IsValid)
                                    {
                                        isSaveSucceeded = featureValueService.Save(featureValue);
                                    }
                                    else if (featureValue.FeatureValueId > 0)
                                    {
                                        isSaveSucceeded = featureValueService.Delete(featureValue.FeatureValueId);
                                    }

                                    if (isSaveSucceeded == false)
                                    {
                                        // The first failing save or delete stops this profile's
                                        // values, and the outer check then stops the remaining
                                        // profiles.
                                        break;
                                    }
                                }

                                if (isSaveSucceeded == false)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveProfileAndFeature - End");
            }
            catch (Exception ex)
            {
                // An exception always reports false, even though earlier writes are not reversed
                // by this method.
                isSaveSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Get All the Profiles
        /// </summary>
        /// <returns>Profiles</returns>
        public List<ProfileDto> GetAllProfiles()
        {
            List<ProfileDto> profileDtos = new List<ProfileDto>();
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllProfiles - Start");

                dbLayerContext = new DbLayerContext();                
                var profileService = new ProfileService(dbLayerContext);
                // Every stored profile is converted, in the order the service returns them.
                foreach (var profile in profileService.GetAll())
                {
                    profileDtos.Add(profile.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllProfiles - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return profileDtos;
        }

        /// <summary>
        /// To Save Monitor profile
        /// </summary>
        /// <param name="monitorSerialNumbers">Monitor Serial Numbers</param>
        /// <param name="profileId">Profile ID</param>
        /// <returns>True if Succeeds</returns>
        public bool SaveMonitorProfile(List<string> monitorSerialNumbers, long profileId)
        {
            DbLayerContext dbLayerContext = null;
            bool isSaveSucceeded = true;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveMonitorProfile - Start");

                dbLayerContext = new DbLayerContext();
                var profileService = new ProfileService(dbLayerContext);
                // The profile is loaded once and reused for every monitor link.
                var profile = profileService.GetById(profileId);
                
                if (profile != null)
                {
                    var monitorService = new MonitorService(dbLayerContext);
                    var monitorProfileService = new MonitorProfileService(dbLayerContext);
                    // A null serial-number list throws inside the try block, which makes the
                    // method return false.
                    foreach (var monitorSerialNumber in monitorSerialNumbers)
                    {
                        // The monitor is looked up by serial number, and the link entity pairs the
                        // loaded monitor with the loaded profile.
                        Monitor monitor = monitorService.GetBySerialNumber(monitorSerialNumber);
                        MonitorProfile monitorProfile = new MonitorProfile
                        {
                            Monitor = monitor,
                            Profile = profile
                        };

                        // The first failed link stops the loop, and the false result is returned.
                        // Links saved earlier are kept.
                        isSaveSucceeded = monitorProfileService.Save(monitorProfile);
                        if (!isSaveSucceeded)
                        {
                            break;
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveMonitorProfile - End");
            }
            catch (Exception ex)
            {
                isSaveSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Delete the profile
        /// </summary>
        /// <param name="profileUniqueName">Profile Unique Name</param>
        /// <returns>True if Succeeds</returns>
        public bool DeleteProfile(string profileUniqueName)
        {
            bool isDeleteSucceeded = false;
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::DeleteProfile - Start");

                dbLayerContext = new DbLayerContext();
                var monitorProfileService = new MonitorProfileService(dbLayerContext);
                var featureValueService = new FeatureValueService(dbLayerContext);
                var profileService = new ProfileService(dbLayerContext);
                // The profile is found by its unique name. An unknown name returns false without
                // deleting anything.
                var profile = profileService.GetByProfileUniqueName(profileUniqueName);
                if (profile != null)
                {
                    // Rows that refer to the profile are removed first: monitor links, then
                    // Profile-type feature values for its id, and finally the profile itself. Each
                    // step runs only if the one before returned true, so a false at any step
                    // leaves the later deletions undone and returns false.
                    if (monitorProfileService.DeleteByProfile(profile.ProfileId))
                    {
                        if (featureValueService.DeleteByType(FeatureValueType.Profile, profile.ProfileId))
                        {
                            isDeleteSucceeded = profileService.Delete(profile.ProfileId);
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::DeleteProfile - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isDeleteSucceeded;
        }

        /// <summary>
        /// To Get All Tags
        /// </summary>
        /// <returns>Tags</returns>
        public List<TagDto> GetAllTags()
        {
            List<TagDto> tagDtos = new List<TagDto>();
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllTags - Start");

                dbLayerContext = new DbLayerContext();
                var tagService = new TagService(dbLayerContext);
                // Every tag is converted, in the order the service returns them.
                foreach (var tag in tagService.GetAll())
                {
                    tagDtos.Add(tag.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllTags - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return tagDtos;
        }

        /// <summary>
        /// Get the Tags By Monitor
        /// </summary>
        /// <param name="monitorSerialNumbers">Monitor Serial Number</param>
        /// <returns>Tags</returns>
        public List<TagDto> GetAllTagsByMonitor(List<string> monitorSerialNumbers)
        {
            List<TagDto> tagDtos = new List<TagDto>();
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllTagsByMonitor - Start");

                dbLayerContext = new DbLayerContext();
                var tagService = new TagService(dbLayerContext);
                // The service selects tags by the given serial numbers. A serial number with no
                // tags adds nothing.
                foreach (var tag in tagService.GetTagByMonitorSerialNumbers(monitorSerialNumbers))
                {
                    tagDtos.Add(tag.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllTagsByMonitor - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return tagDtos;
        }

        /// <summary>
        /// To Delete the Tag
        /// </summary>
        /// <param name="tagUniqueName">Tag Unique Name</param>
        /// <returns>True if Succeeds</returns>
        public bool DeleteTag(string tagUniqueName)
        {
            bool isDeleteSucceeded = false;
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::DeleteTag - Start");

                dbLayerContext = new DbLayerContext();
                var monitorTagService = new MonitorTagService(dbLayerContext);
                var tagService = new TagService(dbLayerContext);
                var tag = tagService.GetByTagUniqueName(tagUniqueName);
                // The short-circuit && skips the link delete when the tag is missing. The tag
                // itself is deleted only after its monitor links are removed successfully.
                if (tag != null && monitorTagService.DeleteByTag(tag.TagId))
                {
                    isDeleteSucceeded = tagService.Delete(tag.TagId);                    
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::DeleteTag - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isDeleteSucceeded;
        }

        /// <summary>
        /// To Save the tag
        /// </summary>
        /// <param name="tagDtos">Tags</param>
        /// <returns>True if success</returns>
        public bool SaveOrUpdateTag(List<TagDto> tagDtos)
        {
            // The result starts as true, so a null or empty list reports success.
            bool isSaveSucceeded = true;
            Tag savedTag = null;

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveTag - Start");

                if (tagDtos != null)
                {
                    dbLayerContext = new DbLayerContext();

                    var tagService = new TagService(dbLayerContext);

                    // The save's out value is not read here.
                    foreach (var tagDto in tagDtos)
                    {
                        // Each tag is saved through the same tag service and context, and one failed
                        // tag makes the result false.
                        isSaveSucceeded &= tagService.Save(tagDto, out savedTag);
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveTag - End");
            }
            catch (Exception ex)
            {
                // An exception reports false whatever the earlier saves returned.
                isSaveSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Apply Tag To Monitor
        /// </summary>
        /// <param name="tagDto">Tag</param>
        /// <param name="monitorDtos">Monitors</param>
        /// <returns>True if Succeeds</returns>
        public bool ApplyTagToMonitor(TagDto tagDto, List<MonitorDto> monitorDtos)
        {
            bool isOperationSucceeded = false;
            DbLayerContext dbLayerContext = null;

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ApplyTagToMonitor - Start");

                // Both arguments are required. If either is null, a warning is logged and false is
                // returned.
                if (tagDto != null && monitorDtos != null)
                {
                    dbLayerContext = new DbLayerContext();
                    var tagService = new TagService(dbLayerContext);
                    var monitorTagService = new MonitorTagService(dbLayerContext);
                    var monitorService = new MonitorService(dbLayerContext);
                    
                    // The tag is resolved by its unique name, not by any id in the DTO, so a DTO
                    // needs only the unique name.
                    var tag = tagService.GetByTagUniqueName(tagDto.TagUniqueName);
                    if(tag != null)
                    {
                        foreach (MonitorDto monitorDto in monitorDtos)
                        {
                            // Monitor DTOs with a null or empty serial number are skipped without
                            // a log.
                            if (!string.IsNullOrEmpty(monitorDto.SerialNumber))
                            {
                                Monitor monitor = monitorService.GetBySerialNumber(monitorDto.SerialNumber);
                                if (monitor != null)
                                {
                                    // The link entity is built from the loaded monitor and tag
                                    // entities rather than from the DTOs.
                                    MonitorTag monitorTag = new MonitorTag
                                    {
                                        Monitor = monitor,
                                        Tag = tag
                                    };

                                    // The result comes from the link saves and stays false when no
                                    // serial number matches a stored monitor.
                                    isOperationSucceeded = monitorTagService.Save(monitorTag);
                                }
                                else
                                {
                                    logger.WriteLog(EventLevel.Warning, "DatabaseHandler::ApplyTagToMonitor - Unable to find a Monitor with Serial Number: " + monitorDto.SerialNumber);
                                }
                            }
                        }
                    }
                    else
                    {
                        logger.WriteLog(EventLevel.Warning, "DatabaseHandler::ApplyTagToMonitor - Unable to find a tag with Unique name: " + tagDto.TagUniqueName);
                    }
                }
                else
                {
                    logger.WriteLog(EventLevel.Warning, "DatabaseHandler::ApplyTagToMonitor - Tag or Monitor data received is null");
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ApplyTagToMonitor - End");
            }
            catch (Exception ex)
            {
                isOperationSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isOperationSucceeded;
        }

        /// <summary>
        /// To Remove Tag To Monitor
        /// </summary>
        /// <param name="tagDto">Tag</param>
        /// <param name="monitorDtos">Monitors</param>
        /// <returns>True if Succeeds</returns>
        public bool RemoveTagFromMonitor(TagDto tagDto, List<MonitorDto> monitorDtos)
        {
            bool isOperationSucceeded = false;
            DbLayerContext dbLayerContext = null;

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::RemoveTagFromMonitor - Start");

                if (tagDto != null && monitorDtos != null)
                {
                    dbLayerContext = new DbLayerContext();
                    var tagService = new TagService(dbLayerContext);
                    var monitorTagService = new MonitorTagService(dbLayerContext);
                    var monitorService = new MonitorService(dbLayerContext);

                    // The tag is resolved by unique name, just as it is when applying tags.
                    var tag = tagService.GetByTagUniqueName(tagDto.TagUniqueName);
                    if (tag != null)
                    {
                        foreach (MonitorDto monitorDto in monitorDtos)
                        {
                            if (!string.IsNullOrEmpty(monitorDto.SerialNumber))
                            {
                                Monitor monitor = monitorService.GetBySerialNumber(monitorDto.SerialNumber);
                                if (monitor != null)
                                {
                                    // The link is deleted by monitor id and tag id. A failed
                                    // delete is logged as a warning and the loop moves on.
                                    if(!monitorTagService.DeleteByMonitorAndTag(monitor.MonitorId, tag.TagId))
                                    {
                                        var message = "DatabaseHandler::RemoveTagFromMonitor - Delete failed for monitor Id: " + string.Format("{0} and tag Id: {1}", monitor.MonitorId, tag.TagId);
                                        logger.WriteLog(EventLevel.Warning, message);
                                    }
                                    else
                                    {
                                        // A single successful removal makes the result true. For
                                        // example, three monitors with one failed delete return
                                        // true, and only all failing or none matching returns
                                        // false.
                                        isOperationSucceeded = true;
                                    }                                    
                                }
                                else
                                {
                                    logger.WriteLog(EventLevel.Warning, "DatabaseHandler::RemoveTagFromMonitor - Unable to find a Monitor with Serial Number: " + monitorDto.SerialNumber);
                                }
                            }
                        }
                    }
                    else
                    {
                        logger.WriteLog(EventLevel.Warning, "DatabaseHandler::RemoveTagFromMonitor - Unable to find a tag with Unique name: " + tagDto.TagUniqueName);
                    }
                }
                else
                {
                    logger.WriteLog(EventLevel.Warning, "DatabaseHandler::RemoveTagFromMonitor - Tag or Monitor data received is null");
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::RemoveTagFromMonitor - End");
            }
            catch (Exception ex)
            {
                isOperationSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isOperationSucceeded;
        }


        /// <summary>
        /// To Get Scheduler by monitor
        /// </summary>
        /// <param name="monitorId">Monitor Id</param>
        /// <returns>Scheduler</returns>
        public List<SchedulerDto> GetSchedulerByMonitor(long monitorId)
        {
            DbLayerContext dbLayerContext = null;
            List<SchedulerDto> schedulerDtos = new List<SchedulerDto>();

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetSchedulerByMonitor - Start");

                dbLayerContext = new DbLayerContext();
                var schedulerService = new SchedulerService(dbLayerContext);

                // Only schedulers attached to the given monitor id are returned. An unknown id
                // gives an empty list.
                foreach(Scheduler scheduler in schedulerService.GetByMonitorId(monitorId))
                {
                    schedulerDtos.Add(scheduler.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetSchedulerByMonitor - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return schedulerDtos;
        }

        /// <summary>
        /// To Get All the Schedulers
        /// </summary>
        /// <returns>Schedulers</returns>
        public List<SchedulerDto> GetAllScheduler()
        {
            DbLayerContext dbLayerContext = null;
            List<SchedulerDto> schedulerDtos = new List<SchedulerDto>();

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllScheduler - Start");

                dbLayerContext = new DbLayerContext();
                var schedulerService = new SchedulerService(dbLayerContext);

                // Every scheduler is converted, in the order the service returns them.
                foreach (Scheduler scheduler in schedulerService.GetAll())
                {
                    schedulerDtos.Add(scheduler.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllScheduler - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return schedulerDtos;
        }

        /// <summary>
        /// To Save Or update the Scheuler
        /// </summary>
        /// <param name="schedulerDtos">Schedulers</param>
        /// <param name="savedSchedulers">Saved Schedulers</param>
        /// <returns>True if Succeeds</returns>
        public bool SaveOrUpdateScheduler(List<SchedulerDto> schedulerDtos, out List<SchedulerDto> savedSchedulers)
        {
            // The result turns false only on an exception. A scheduler whose save fails is just
            // missing from savedSchedulers; for example, three inputs with the second failing
            // return true with two saved entries.
            bool isSaveSucceeded = true;
            Scheduler savedScheduler = null;
            // The out list is assigned before the try block, so it is never null for the caller.
            savedSchedulers = new List<SchedulerDto>();

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveOrUpdateScheduler - Start");

                if (schedulerDtos != null)
                {
                    dbLayerContext = new DbLayerContext();

                    var schedulerService = new SchedulerService(dbLayerContext);

                    foreach (var schedulerDto in schedulerDtos)
                    {
                        // A fresh entity is built from each DTO. The stored version comes back
                        // through the out parameter and is what gets reported.
                        Scheduler scheduler = new Scheduler(schedulerDto);
                        if (schedulerService.SaveOrUpdate(scheduler, out savedScheduler) == true)
                        {
                            savedSchedulers.Add(savedScheduler.GetDtoInstance());
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveOrUpdateScheduler - End");
            }
            catch (Exception ex)
            {
                isSaveSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Process Delete Scheduler request
        /// </summary>
        /// <param name="schedulerDtos">Scheduler</param>
        /// <param name="deletedSchedulers">Deleted Schedulers</param>
        /// <returns>True if Succeeds</returns>
        public bool ProcessDeleteSchedulerRequest(List<SchedulerDto> schedulerDtos, out List<SchedulerDto> deletedSchedulers)
        {
            bool isDeleteSucceeded = true;
            DbLayerContext dbLayerContext = null;
            deletedSchedulers = new List<SchedulerDto>();

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessDeleteSchedulerRequest - Start");

                // The context is created before the null check, so a null list still opens and
                // disposes a context and returns true.
                dbLayerContext = new DbLayerContext();
                var schedulerService = new SchedulerService(dbLayerContext);

                if (schedulerDtos != null)
                {
                    foreach (SchedulerDto schedulerDto in schedulerDtos)
                    {
                        // The scheduler is read before it is deleted, so that a DTO of the removed
                        // record can still be reported afterwards.
                        SchedulerDto selectedScheduler = schedulerService.GetByUniqueName(schedulerDto.SchedulerUniqueName)?.GetDtoInstance();
                        if (schedulerService.DeleteByUniqueName(schedulerDto.SchedulerUniqueName))
                        {
                            // A delete that succeeds for a name the earlier lookup did not find is
                            // not reported. The returned bool ignores individual delete results
                            // and turns false only on an exception.
                            if (selectedScheduler != null)
                            {
                                deletedSchedulers.Add(selectedScheduler);
                            }                            
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessDeleteSchedulerRequest - End");
            }
            catch (Exception ex)
            {
                isDeleteSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isDeleteSucceeded;
        }

        /// <summary>
        /// To Save Or Update Web User
        /// </summary>
        /// <param name="userDtos">Users</param>
        /// <returns>True if succeeds</returns>
        public bool SaveOrUpdateWebUser(List<UserDto> userDtos)
        {
            // The result starts as true. Each user is attempted, and one false save makes the
            // result false.
            bool isSaveSucceeded = true;

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveOrUpdateWebUser - Start");

                if (userDtos != null)
                {
                    dbLayerContext = new DbLayerContext();
                    var userService = new UserService(dbLayerContext);
                    foreach (UserDto userDto in userDtos)
                    {
                        // An entity is built from each DTO and passed to the service, which
                        // decides between save and update.
                        User user = new User(userDto);
                        var isSaved = userService.SaveOrUpdateWebUser(user);
                        if (!isSaved)
                        {
                            isSaveSucceeded = false;
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveOrUpdateWebUser - End");
            }
            catch (Exception ex)
            {
                isSaveSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Process the Delete User Request
        /// </summary>
        /// <param name="userDtos">User</param>
        /// <returns>True if succeeds</returns>
        public bool ProcessDeleteWebUserRequest(List<UserDto> userDtos)
        {
            bool isDeleteSucceeded = true;

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessDeleteUserRequest - Start");

                dbLayerContext = new DbLayerContext();
                var userService = new UserService(dbLayerContext);
                if (userDtos != null)
                {
                    foreach (UserDto userDto in userDtos)
                    {                        
                        // Users are deleted by user name alone, and the other DTO fields are not
                        // used. A failure marks the result false and the loop continues.
                        var isDeleted = userService.DeleteWebUserByUsername(userDto.UserName);
                        if (isDeleted == false)
                        {
                            isDeleteSucceeded = false;
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessDeleteUserRequest - End");
            }
            catch (Exception ex)
            {
                isDeleteSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isDeleteSucceeded;
        }

        /// <summary>
        /// To Get Web User By Username
        /// </summary>
        /// <param name="userName">User Name</param>
        /// <returns>Users</returns>
        public List<UserDto> GetWebUserByUsername(string userName)
        {
            DbLayerContext dbLayerContext = null;
            List<UserDto> userDtos = new List<UserDto>();

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetWebUserByUsername - Start");

                dbLayerContext = new DbLayerContext();
                var userService = new UserService(dbLayerContext);

                // This variant returns a list of zero or one users, whereas GetWebUserByUserName
                // returns a single DTO or null.
                User user = userService.GetWebUserByUserName(userName);
                if(user != null)
                {
                    userDtos.Add(user.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetWebUserByUsername - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return userDtos;
        }

        /// <summary>
        /// To Get All the Web Users
        /// </summary>
        /// <returns>Users</returns>
        public List<UserDto> GetAllWebUser()
        {
            DbLayerContext dbLayerContext = null;
            List<UserDto> userDtos = new List<UserDto>();

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllWebUser - Start");

                dbLayerContext = new DbLayerContext();
                var userService = new UserService(dbLayerContext);

                // Every web user the service returns is converted.
                foreach (User user in userService.GetAllWebUser())
                {
                    userDtos.Add(user.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllWebUser - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return userDtos;
        }

        /// <summary>
        /// To process the Delete Monitors
        /// </summary>
        /// <param name="monitorDtos">Monitors</param>
        /// <returns>True if succeeds</returns>
        public bool ProcessDeleteMonitorRequest(List<MonitorDto> monitorDtos)
        {
            // The result starts as true, so a null list reports success after opening and
            // disposing a context.
            bool isDeleteSucceeded = true;

            DbLayerContext dbLayerContext = null;

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessDeleteMonitorRequest - Start");

                dbLayerContext = new DbLayerContext();
                MonitorService monitorService = new MonitorService(dbLayerContext);
                
                if (monitorDtos != null)
                {
                    foreach (MonitorDto monitorDto in monitorDtos)
                    {
                        // An entity is built from each DTO to identify the monitor to delete. A
                        // failed delete marks the result false without stopping the loop.
                        var isDeleted = monitorService.Delete(new Monitor(monitorDto));
                        if (isDeleted == false)
                        {
                            isDeleteSucceeded = false;
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessDeleteMonitorRequest - End");
            }
            catch (Exception ex)
            {
                isDeleteSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isDeleteSucceeded;
        }

        /// <summary>
        /// To process the Delete OnBoard Monitors
        /// </summary>
        /// <param name="onBoardMonitorDtos">On BoardMonitors</param>
        /// <returns>True if succeeds</returns>
        public bool ProcessDeleteOnBoardMonitorRequest(List<OnBoardMonitorDto> onBoardMonitorDtos)
        {
            bool isDeleteSucceeded = true;

            DbLayerContext dbLayerContext = null;

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessDeleteOnBoardMonitorRequest - Start");

                dbLayerContext = new DbLayerContext();
                OnBoardMonitorService onBoardMonitorService = new OnBoardMonitorService(dbLayerContext);

                if (onBoardMonitorDtos != null)
                {
                    foreach (OnBoardMonitorDto onBoardMonitorDto in onBoardMonitorDtos)
                    {
                        // This follows the same rule as monitor deletion: an entity is built from
                        // each DTO, and failures are collected into a single false.
                        var isDeleted = onBoardMonitorService.Delete(new OnBoardMonitor(onBoardMonitorDto));
                        if (isDeleted == false)
                        {
                            isDeleteSucceeded = false;
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ProcessDeleteOnBoardMonitorRequest - End");
            }
            catch (Exception ex)
            {
                isDeleteSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isDeleteSucceeded;
        }

        /// <summary>
        /// To Save Or update the OnBoard Monitor
        /// </summary>
        /// <param name="onBoardMonitorDtos">On Board Monitors</param>
        /// <returns>True if Succeeds</returns>
        public bool SaveOrUpdateOnBoardMonitor(List<OnBoardMonitorDto> onBoardMonitorDtos)
        {
            bool isSaveSucceeded = true;

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveOrUpdateOnBoardMonitor - Start");

                if (onBoardMonitorDtos != null)
                {
                    dbLayerContext = new DbLayerContext();
                    var onBoardMonitorService = new OnBoardMonitorService(dbLayerContext);
                    foreach (OnBoardMonitorDto onBoardMonitorDto in onBoardMonitorDtos)
                    {
                        // An entity is built from each DTO, and the service's save-or-update
                        // result is folded into the overall flag.
                        OnBoardMonitor onBoardMonitor = new OnBoardMonitor(onBoardMonitorDto);
                        var isSaved = onBoardMonitorService.SaveOrUpdateOnBoardMonitor(onBoardMonitor);
                        if (!isSaved)
                        {
                            isSaveSucceeded = false;
                        }
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::SaveOrUpdateOnBoardMonitor - End");
            }
            catch (Exception ex)
            {
                isSaveSucceeded = false;
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Get All the OnBoard Monitors
        /// </summary>
        /// <returns>On Board Monitors</returns>
        public List<OnBoardMonitorDto> GetAllOnBoardMonitors()
        {
            List<OnBoardMonitorDto> onBoardMonitorDtos = new List<OnBoardMonitorDto>();
            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllOnBoardMonitors - Start");

                dbLayerContext = new DbLayerContext();
                OnBoardMonitorService onBoardMonitorService = new OnBoardMonitorService(dbLayerContext);
                // Every onboard monitor the service returns is converted.
                foreach (OnBoardMonitor onBoardMonitor in onBoardMonitorService.GetAll())
                {
                    onBoardMonitorDtos.Add(onBoardMonitor.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetAllOnBoardMonitors - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return onBoardMonitorDtos;
        }

        /// <summary>
        /// To Get the Feature Values By Type
        /// </summary>
        /// <param name="featureValueType">FeatureValue Type</param>
        /// <param name="typeId">Type Id</param>
        /// <param name="featureEnum">Feature Enum</param>
        /// <returns>Feature Values</returns>
        public List<FeatureValueDto> GetFeatureValueByFeature(FeatureValueType featureValueType, long typeId, int featureEnum)
        {
            List<FeatureValueDto> featureValueDtos = new List<FeatureValueDto>();
            DbLayerContext dbLayerContext = null;

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetFeatureValueByFeature - Start");

                dbLayerContext = new DbLayerContext();
                var featureValueService = new FeatureValueService(dbLayerContext);
                // This overload also filters by feature enum, so it returns only that feature's
                // values for the given owner.
                foreach (FeatureValue featureValue in featureValueService.GetFeatureValues(featureValueType, typeId, featureEnum))
                {
                    featureValueDtos.Add(featureValue.GetDtoInstance());
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetFeatureValueByFeature - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return featureValueDtos;
        }

        /// <summary>
        /// To Add or update the FileTransfer status
        /// </summary>
        /// <param name="transferStatusDtos">Transfer Status</param>
        /// <returns>True if succeeds</returns>
        public bool AddOrUpdateFileTransferStatus(List<TransferStatusDto> transferStatusDtos)
        {
            // The result starts as false, so a null list returns false.
            bool isSaveSucceeded = false;

            DbLayerContext dbLayerContext = null;
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::AddOrUpdateFileTransferStatus - Start");

                if (transferStatusDtos != null)
                {
                    // The lock is static, so only one batch of transfer-status writes runs at a
                    // time across every handler instance and thread. The context is created inside
                    // the lock, but it is disposed in the finally block after the lock has been
                    // released.
                    lock (TransferStatusUpdateLock)
                    {
                        dbLayerContext = new DbLayerContext();
                        var transferStatusService = new TransferStatusService(dbLayerContext);
                        List<TransferStatus> transferStatus = new List<TransferStatus>();
                        // All DTOs are converted first and then written in a single Save call, so
                        // the batch reaches the service as one list.
                        foreach (TransferStatusDto transferStatusDto in transferStatusDtos)
                        {
                            transferStatus.Add(new TransferStatus(transferStatusDto));
                        }

                        transferStatusService.Save(transferStatus);

                        // Success means that Save returned without throwing, because its return
                        // value is not examined.
                        isSaveSucceeded = true;
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::AddOrUpdateFileTransferStatus - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isSaveSucceeded;
        }

        /// <summary>
        /// To Get the Transfer status by serial Number and transfer type
        /// </summary>
        /// <param name="criteria">Criteria</param>
        /// <returns>Transfer Status</returns>
        public List<TransferStatusDto> GetTransferStatus(Dictionary<string, string> criteria)
        {
            DbLayerContext dbLayerContext = null;
            List<TransferStatusDto> transferStatusDtos = new List<TransferStatusDto>();

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetTransferStatus - Start");

                dbLayerContext = new DbLayerContext();
                // A null criteria dictionary gives an empty list.
                if(criteria != null)
                {
                    int transferType;
                    // The indexer throws KeyNotFoundException when "TransferType" is absent; that
                    // exception is logged and an empty list is returned. A value such as "abc"
                    // fails TryParse and is logged as an error instead.
                    if (int.TryParse(criteria["TransferType"], out transferType))
                    {
                        var transferStatusService = new TransferStatusService(dbLayerContext);
                        // Any integer casts to the enum, but only MonitorMetaData produces
                        // results. Other types return an empty list without a log.
                        TransferType transfer = (TransferType)transferType;
                        if (transfer == TransferType.MonitorMetaData)
                        {
                            // The serial list is comma-separated without trimming, so "S1,S2"
                            // gives S1 and S2, while "S1, S2" gives S1 and " S2". A null value
                            // passes null to the service, and a missing key throws and is caught.
                            string[] serials = criteria["SerialNumber"]?.Split(',');
                            foreach (var transferStatus in transferStatusService.GetBySerialNumberAndTransferType(serials != null ? serials.ToList() : null, TransferType.MonitorMetaData))
                            {
                                transferStatusDtos.Add(transferStatus.GetDtoInstance());
                            }
                        }
                    }
                    else
                    {
                        logger.WriteLog(EventLevel.Error, "DatabaseHandler::GetTransferStatus - Unable to get the Transfer type");
                    }
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::GetTransferStatus - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return transferStatusDtos;
        }

        /// <summary>
        /// To Validate the web user password
        /// </summary>
        /// <param name="userName">User Name</param>
        /// <param name="hashPassword">Password</param>
        /// <returns>True if Succeeds</returns>
        public bool ValidateWebUserPassword(string userName, string hashPassword)
        {
            DbLayerContext dbLayerContext = null;
            bool isValidSucceeded = false;

            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ValidateWebUserPassword - Start");

                dbLayerContext = new DbLayerContext();
                var userService = new UserService(dbLayerContext);

                // The supplied value is passed unchanged to the service. This method neither
                // transforms nor compares it.
                isValidSucceeded = userService.ValidateWebUserCredential(userName, hashPassword);

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::ValidateWebUserPassword - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
            finally
            {
                dbLayerContext?.Dispose();
            }

            return isValidSucceeded;
        }


        /// <summary>
        /// To update the color feature value to legacy monitor
        /// </summary>
        /// <param name="monitorId">Monitor ID</param>
        /// <param name="featureService">Feature Service</param>
        /// <param name="featureValueService">Feature Value Service</param>
        /// <param name="featureEnum">Feature Enum</param>
        private void UpdateColorValueForLegacyMonitor(long monitorId, IFeatureService featureService, IFeatureValueService featureValueService, VcpFunction featureEnum)
        {
            // Its own try/catch means that a failure here is logged and swallowed, so the ACK
            // handler still stores the acknowledged colour value afterwards.
            try
            {
                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::UpdateColorValueForLegacyMonitor - Start");

                logger.WriteLog(EventLevel.Informational, string.Format("DatabaseHandler::UpdateColorValueForLegacyMonitor - Current Enum {0}", featureEnum));
                Feature feature;
                // For the acknowledged colour, the other two colour features are looked up and set
                // to Uninitialised. Features that are not found are skipped, and any other enum
                // value does nothing.
                switch (featureEnum)
                {
                    case VcpFunction.Green:
                        // For example, when the ACK is for Green, Red is reset here and then Blue
                        // just below, while Green itself is left for the caller to write.
                        feature = featureService.GetByFeatureEnum((int)VcpFunction.Red);
                        if (feature != null)
                        {
                            featureValueService.UpdateFeatureValue(FeatureValueType.Monitor, monitorId, feature.FeatureId, (int)ColorPresetType.Uninitialised);
                        }

                        feature = featureService.GetByFeatureEnum((int)VcpFunction.Blue);
                        if (feature != null)
                        {
                            featureValueService.UpdateFeatureValue(FeatureValueType.Monitor, monitorId, feature.FeatureId, (int)ColorPresetType.Uninitialised);
                        }

                        break;
                    case VcpFunction.Blue:
                        // When the ACK is for Blue, Green and then Red are reset.
                        feature = featureService.GetByFeatureEnum((int)VcpFunction.Green);
                        if (feature != null)
                        {
                            featureValueService.UpdateFeatureValue(FeatureValueType.Monitor, monitorId, feature.FeatureId, (int)ColorPresetType.Uninitialised);
                        }

                        feature = featureService.GetByFeatureEnum((int)VcpFunction.Red);
                        if (feature != null)
                        {
                            featureValueService.UpdateFeatureValue(FeatureValueType.Monitor, monitorId, feature.FeatureId, (int)ColorPresetType.Uninitialised);
                        }

                        break;
                    case VcpFunction.Red:
                        // When the ACK is for Red, Green and then Blue are reset.
                        feature = featureService.GetByFeatureEnum((int)VcpFunction.Green);
                        if (feature != null)
                        {
                            featureValueService.UpdateFeatureValue(FeatureValueType.Monitor, monitorId, feature.FeatureId, (int)ColorPresetType.Uninitialised);
                        }

                        feature = featureService.GetByFeatureEnum((int)VcpFunction.Blue);
                        if (feature != null)
                        {
                            featureValueService.UpdateFeatureValue(FeatureValueType.Monitor, monitorId, feature.FeatureId, (int)ColorPresetType.Uninitialised);
                        }

                        break;
                }

                logger.WriteLog(EventLevel.Verbose, "DatabaseHandler::UpdateColorValueForLegacyMonitor - End");
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }
        }
    }
}
