/*
 * Routes each framed packet received on the client connection to a handler chosen by the header's
 * CommandType, then answers it or passes it on. Data requests are answered by querying the
 * database handler and sending a DataResult back through the client. Data results are saved
 * through the database handler and answered with an Ack. Command-like packets are split per host
 * and relayed through the server to the socket registered under that host name. Every outgoing
 * frame is the header's bytes followed by the serialized payload, with DataLength set to the
 * payload's byte count. The class holds no state beyond its four injected collaborators.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Threading;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.CommandEngine.DTO.Login;
using IXVEVO.Displays.CommandEngine.ParserModel;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.CommandEngine.Util;
using IXVEVO.Displays.Enum;
using IXVEVO.Displays.Log;
using IXVEVO.Landarex.Server.Agent.Database;
using IXVEVO.Landarex.Server.Agent.Server;

namespace IXVEVO.Landarex.Server.Agent.Client
{
    /// <summary>
    /// ClientDataHandler
    /// </summary>
    public class ClientDataHandler
    {
        #region Private Properties

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// The server
        /// </summary>
        private readonly IServer server;

        /// <summary>
        /// The client
        /// </summary>
        private readonly IClient client;

        /// <summary>
        /// The database handler
        /// </summary>
        private readonly IDatabaseHandler databaseHandler;

        #endregion Private Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientDataHandler" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="server">The server.</param>
        /// <param name="client">The client.</param>
        /// <param name="databaseHandler">The database handler.</param>
        public ClientDataHandler(ILogger logger, IServer server, IClient client,
            IDatabaseHandler databaseHandler)
        {
            // The client connection receives every reply and acknowledgement, while the server is
            // used only to look up a host's socket by name and send it relayed packets. None of
            // the four references is checked for null here, so a null collaborator shows up only
            // when a handler first uses it.
            this.logger = logger;
            this.server = server;
            this.client = client;
            this.databaseHandler = databaseHandler;
        }

        #endregion Constructor

        #region Process data

        /// <summary>
        /// Processes the data.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The message.</param>
        public void ProcessData(HeaderPacket header, byte[] message)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessData - Start");

            // Every handler below runs inside this try, so a failed cast, a missing criteria key
            // or a database exception is logged and swallowed. The caller never sees the
            // exception, and no reply or Ack goes out for that packet unless the handler had
            // already sent one before failing.
            try
            {
                // A null header makes the switch value null, which matches no case and falls to
                // the default branch, so a warning is logged with an empty type.
                switch (header?.CommandType)
                {
                    // Command, Detection, Message, VCPCodeAndValues and TheftDeterrent payloads
                    // are lists of packets, and their handlers only relay them to hosts;
                    // DataRequest and DataResult are handled here against the database.
                    case CommandType.Command:
                        this.ProcessCommands(header, message);
                        break;

                    // DataRequest handlers read a single PacketParserEngine and answer through the
                    // client connection with a DataResult built from database queries.
                    case CommandType.DataRequest:
                        this.ProcessDataRequest(header, message);
                        break;

                    // DataResult handlers save incoming data and answer with an Ack; some of them
                    // also push commands or scheduler changes to hosts.
                    case CommandType.DataResult:
                        this.ProcessDataResult(header, message);
                        break;

                    case CommandType.Detection:
                        this.ProcessTheftDetectionCommand(header, message);
                        break;

                    case CommandType.Message:
                        this.ProcessMessage(header, message);
                        break;

                    // FileTransfer is the one payload that deserializes to a single FileParser
                    // rather than a list of PacketParserEngine objects.
                    case CommandType.FileTransfer:
                        this.ProcessFileTransfer(header, message);
                        break;

                    case CommandType.VCPCodeAndValues:
                        this.ProcessVcpCodeAndValues(header, message);
                        break;

                    case CommandType.TheftDeterrent:
                        this.ProcessTheftDeterrent(header, message);
                        break;

                    // Any type without a case, including Initialize and Ack, is only logged, and
                    // nothing is sent back.
                    default:
                        this.logger.WriteLog(EventLevel.Warning,
                            $"ClientDataHandler::ProcessData - Invalid command Type received : {header?.CommandType}");
                        break;
                }
            }
            catch (Exception e)
            {
                this.logger.LogException(e);
            }

            // This End entry is written even after an exception, because the catch above does not
            // rethrow.
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessData - End");
        }

        #endregion Process data

        #region Send initialize message

        /// <summary>
        /// Sends the initialize message.
        /// </summary>
        public bool SendInitializeMessage()
        {
            this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::SendInitializeMessage - Sending Initialize message");
            // CreateInitializeMessage builds the frame with this machine's host name and IP
            // address under CommandType.Initialize.
            client.Send(CreateInitializeMessage());

            // The method returns true whenever building and sending finish without throwing. It
            // has no catch, so any exception from serialization or Send propagates to the caller
            // instead of returning false.
            return true;
        }


        #endregion  Send initialize message

        #region Send monitor update to web server

        /// <summary>
        /// Sends the monitor update to web server.
        /// </summary>
        /// <param name="updatedMonitors">The updated monitors.</param>
        /// <param name="header">The header.</param>
        public void SendMonitorUpdateToWeb(List<MonitorDto> updatedMonitors, HeaderPacket header = null)
        {
            // This public method is not reached through ProcessData, so it needs its own catch;
            // any failure in serialization or sending is logged here and swallowed.
            try
            {
                this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::SendMonitorUpdateToWeb - Start");
                var message = new List<byte>();
                // The payload is a DataResult of type MonitorPartialUpdate holding the given list
                // as passed. updatedMonitors is not checked before serializing, so a null or empty
                // list goes to the serializer unchanged.
                var packetParserEngine = new PacketParserEngine
                {
                    DataResult = new DataResult()
                    {
                        RequestType = DataRequestType.MonitorPartialUpdate,
                        Monitors = updatedMonitors
                    }
                };
                // Without a header, a fresh one is created with PacketId 1 and Version 1. With
                // one, the new header is built from it through new HeaderPacket(header). Either
                // way, CommandType and DataLength are overwritten below.
                var headerPacket = header == null ? new HeaderPacket { PacketId = 1, Version = 1 } : new HeaderPacket(header);

                var data = Utilities.SerializeToStream(packetParserEngine)?.ToArray();
                // If serialization yields null, nothing is sent and only a warning is logged.
                if (data != null)
                {
                    // DataLength must equal the byte count of the payload that follows the header.
                    // For example, a 512-byte payload gives DataLength 512. It is set before
                    // GetBytes so that the encoded header carries it, and every frame built in
                    // this class follows the same order.
                    headerPacket.DataLength = (uint)data.Length;
                    headerPacket.CommandType = CommandType.DataResult;
                    message.AddRange(headerPacket.GetBytes());
                    message.AddRange(data);
                    client.Send(message.ToArray());
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::SendMonitorUpdateToWeb - data packet length is null");
                }
                this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::SendMonitorUpdateToWeb - End");

            }
            catch (Exception e)
            {
                this.logger.LogException(e);
            }
        }

        #endregion Send monitor update to web server

        #region Process data Commands

        /// <summary>
        /// Processes the commands.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The message.</param>
        private void ProcessCommands(HeaderPacket header, byte[] message)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessCommands - Start");
            // The payload must deserialize to a List<PacketParserEngine>. Any other object type
            // throws InvalidCastException, which ProcessData catches, so no packet from the
            // message is relayed. A null result passes the cast but then throws at the foreach.
            var packets = (List<PacketParserEngine>)Utilities.DeserializeFromStream(message);

            // Each packet is serialized again on its own, so a list addressed to three hosts
            // becomes three separate frames, each carrying only the packet meant for its host.
            foreach (var packet in packets)
            {
                this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessCommands - Command Received for the Host: " + packet?.CommandPacket?.HostName);
                var dataPacket = new List<byte>();
                var data = Utilities.SerializeToStream(packet)?.ToArray();
                if (data != null)
                {
                    // Each frame gets a new header built from the incoming one, with DataLength
                    // replaced by this packet's own serialized size. CommandType is not set, so it
                    // is whatever the HeaderPacket(header) constructor gives.
                    var headerPacket = new HeaderPacket(header)
                    {
                        DataLength = (uint)data.Length
                    };
                    dataPacket.AddRange(headerPacket.GetBytes());
                    dataPacket.AddRange(data);
                    // The target socket is looked up by CommandPacket.HostName. A packet without a
                    // CommandPacket passes a null name to GetClientSocket, and what happens then
                    // is decided by the server.
                    this.server.Send(this.server.GetClientSocket(packet?.CommandPacket?.HostName), dataPacket.ToArray());
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessCommands - dataPacket is null");
                }
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessCommands - End");
        }

        #endregion Process data Commands

        #region Process data request

        /// <summary>
        /// Processes the data request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The message.</param>
        private void ProcessDataRequest(HeaderPacket header, byte[] message)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDataRequest - Start");
            // The payload must be a single PacketParserEngine. A null DataRequest makes the switch
            // below throw NullReferenceException, which ProcessData logs without sending any
            // reply.
            var deserializeData = (PacketParserEngine)Utilities.DeserializeFromStream(message);
            // Request types without a case here fall through silently: nothing is sent, and only
            // the Start and End entries are logged. Most cases pass the whole deserialized object
            // on so that the handler can read DataRequest.Criteria.
            switch (deserializeData.DataRequest.RequestType)
            {
                case DataRequestType.MonitorInfo:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - monitor Info request received from web");
                    this.ProcessMonitorInfoRequest(header, deserializeData);
                    break;

                case DataRequestType.DashBoardStatus:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Dashboard status request received from web");
                    this.ProcessDashBoardStatusRequest(header);
                    break;

                case DataRequestType.FeatureValues:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - FeatureValues request received from web");
                    this.ProcessFeatureValuesRequest(header, deserializeData);
                    break;
                case DataRequestType.LoginValidate:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - ValidateLogin request received from web");
                    this.ProcessValidateLoginRequest(header, deserializeData);
                    break;

                case DataRequestType.UserPreference:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - UserPreference request received from web");
                    this.ProcessUserPreferenceRequest(header, deserializeData);
                    break;

                case DataRequestType.UserAdGroup:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - User ADGroup request received from web");
                    this.ProcessUsersAdGroupRequest(header);
                    break;

                case DataRequestType.ProfileData:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Profile data request received from web");
                    this.ProcessProfileDataRequest(header);
                    break;

                case DataRequestType.DeleteProfile:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Delete Profile request received from web");
                    this.ProcessProfileDeleteRequest(header, deserializeData);
                    break;

                // This case answers with a series of frames, one per batch of monitors, instead of
                // a single reply.
                case DataRequestType.MonitorPartialInfo:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - monitor partial request received from web");
                    this.ProcessMonitorPartialRequest(header);
                    break;

                case DataRequestType.TagData:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Tag data request received from web");
                    this.ProcessTagDataRequest(header);
                    break;

                case DataRequestType.DeleteTag:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Delete Tag request received from web");
                    this.ProcessTagDeleteRequest(header, deserializeData);
                    break;

                case DataRequestType.SchedulerData:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Scheduler data request received from web");
                    this.ProcessSchedulerRequest(header, deserializeData);
                    break;

                case DataRequestType.DeleteScheduler:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Delete scheduler request received from web");
                    this.ProcessDeleteSchedulerRequest(header, deserializeData);
                    break;

                case DataRequestType.DeleteWebUser:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Delete user request received from web");
                    this.ProcessDeleteWebUserRequest(header, deserializeData);
                    break;

                case DataRequestType.WebUser:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Web User data request received from web");
                    this.ProcessWebUserRequest(header, deserializeData);
                    break;

                case DataRequestType.DeleteMonitor:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Delete monitors request received from web");
                    this.ProcessDeleteMonitorsRequest(header, deserializeData);
                    break;

                case DataRequestType.DeleteOnBoardMonitor:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Delete On board monitors request received from web");
                    this.ProcessDeleteOnBoardMonitorsRequest(header, deserializeData);
                    break;

                case DataRequestType.InactiveMonitorData:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Inactive monitor data request received from web");
                    this.ProcessInactiveMonitorDataRequest(header);
                    break;
                case DataRequestType.TagDataByMonitors:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Tag data by monitor request received from web");
                    this.ProcessTagDataRequestByMonitor(header, deserializeData);
                    break;
                case DataRequestType.FeatureValueByFeature:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - FeatureValue by Feature request received from web");
                    this.ProcessFeatureValueByFeatureRequest(header, deserializeData);
                    break;
                case DataRequestType.TransferStatus:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataRequest - Transfer status request received from web");
                    this.ProcessGetTransferStatus(header, deserializeData);
                    break;
            }

            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDataRequest - End");
        }

        #endregion Process data request

        #region Process data result

        /// <summary>
        /// Processes the data result.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The message.</param>
        private void ProcessDataResult(HeaderPacket header, byte[] message)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDataResult - Start");
            // The payload is the same single object as in ProcessDataRequest, but here the switch
            // reads DataResult.RequestType. A packet that carries only a DataRequest therefore
            // throws here, and the exception is logged by ProcessData.
            var deserializeData = (PacketParserEngine)Utilities.DeserializeFromStream(message);
            switch (deserializeData.DataResult.RequestType)
            {
                // The three inline save cases (profiles, tags and preferences) share one pattern.
                // The status starts at Fail and becomes Success only when the database call
                // returns true, and exactly one Ack is sent either way. An exception thrown by the
                // save skips the Ack entirely.
                case DataRequestType.SaveProfile:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataResult - Profile data received for save or update");
                    var ackStatus = AckStatus.Fail;
                    // Profiles and their feature values are saved in one call, so the single
                    // Profile Ack reports both together.
                    if (this.databaseHandler.SaveProfileAndFeature(deserializeData.DataResult.ProfileDtOs, deserializeData.DataResult.FeatureValues))
                    {
                        ackStatus = AckStatus.Success;
                    }
                    else
                    {
                        this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessDataResult - Profile data save or update failed");
                    }
                    SendAckToWebServer(header, AckType.Profile, ackStatus);

                    break;

                case DataRequestType.ProfileMonitorInfo:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataResult - Profile and Monitor data received for Apply profile in Host");
                    this.ApplyProfileToHosts(header, deserializeData);
                    break;

                case DataRequestType.SaveTag:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataResult - Tag data received for save or update");
                    var tagAckStatus = AckStatus.Fail;
                    if (this.databaseHandler.SaveOrUpdateTag(deserializeData.DataResult.TagDtOs))
                    {
                        tagAckStatus = AckStatus.Success;
                    }
                    else
                    {
                        this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessDataResult - Tag data save or update failed");
                    }
                    SendAckToWebServer(header, AckType.Tag, tagAckStatus);
                    break;

                case DataRequestType.ApplyTag:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataResult - Apply tag to monitor data received");
                    this.ApplyTagToMonitor(header, deserializeData);
                    break;

                case DataRequestType.RemoveTag:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataResult - Remove tag from monitor data received");
                    this.RemoveTagFromMonitor(header, deserializeData);
                    break;

                case DataRequestType.SaveScheduler:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataResult - Scheduler data received for save or update");
                    this.ProcessSchedulerSaveOrUpdate(header, deserializeData);
                    break;

                case DataRequestType.SaveWebUser:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataResult - Web User data received for save or update");
                    this.ProcessWebUserSaveOrUpdate(header, deserializeData);
                    break;
                case DataRequestType.PreferenceData:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataResult - User Preference data received for save or update");
                    var preferenceAckStatus = AckStatus.Fail;
                    if (this.databaseHandler.SaveOrUpdateUserPreference(deserializeData.DataResult.UserPreferencesDtOs))
                    {
                        preferenceAckStatus = AckStatus.Success;
                    }
                    else
                    {
                        this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessDataResult - User Preference save or update failed");
                    }
                    SendAckToWebServer(header, AckType.UserPreference, preferenceAckStatus);
                    break;

                case DataRequestType.OnBoardMonitor:
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessDataResult - On Board monitor data received for save or update");
                    this.ProcessOnBoardMonitorSaveOrUpdate(header, deserializeData);
                    break;
            }

            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDataResult - End");
        }

        #endregion Process data result

        #region Process theft detection data

        /// <summary>
        /// Processes the theft detection command.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The message.</param>
        private void ProcessTheftDetectionCommand(HeaderPacket header, byte[] message)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTheftDetectionCommand - Start");
            // Same relay as ProcessCommands: each listed packet is framed alone and sent to the
            // socket found by its CommandPacket.HostName.
            var packets = (List<PacketParserEngine>)Utilities.DeserializeFromStream(message);

            foreach (var packet in packets)
            {
                this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessTheftDetectionCommand - Command Received for the Host: " + packet?.CommandPacket?.HostName);
                var dataPacket = new List<byte>();
                var data = Utilities.SerializeToStream(packet)?.ToArray();
                if (data != null)
                {
                    var headerPacket = new HeaderPacket(header)
                    {
                        DataLength = (uint)data.Length
                    };
                    dataPacket.AddRange(headerPacket.GetBytes());
                    dataPacket.AddRange(data);
                    this.server.Send(this.server.GetClientSocket(packet?.CommandPacket?.HostName), dataPacket.ToArray());
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessTheftDetectionCommand - dataPacket is null");
                }
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTheftDetectionCommand - End");
        }

        /// <summary>
        /// Processes the theft deterrent.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The message.</param>
        private void ProcessTheftDeterrent(HeaderPacket header, byte[] message)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTheftDeterrent - Start");
            // Same relay again, except that the destination host name is read from the packet's
            // TheftDeterrent part instead of its CommandPacket.
            var packets = (List<PacketParserEngine>)Utilities.DeserializeFromStream(message);

            foreach (var packet in packets)
            {
                this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessTheftDeterrent - Command Received for the Host: " + packet?.TheftDeterrent?.HostName);
                var dataPacket = new List<byte>();
                var data = Utilities.SerializeToStream(packet)?.ToArray();
                if (data != null)
                {
                    var headerPacket = new HeaderPacket(header)
                    {
                        DataLength = (uint)data.Length
                    };
                    dataPacket.AddRange(headerPacket.GetBytes());
                    dataPacket.AddRange(data);
                    this.server.Send(this.server.GetClientSocket(packet?.TheftDeterrent?.HostName), dataPacket.ToArray());
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessTheftDeterrent - dataPacket is null");
                }
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTheftDeterrent - End");
        }
        /// <summary>
        /// Creates the settings full data initialize message.
        /// </summary>
        private byte[] CreateInitializeMessage()
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::CreateInitializeMessage - Start");

            var message = new List<byte>();
            // The payload is a new PacketParserEngine whose InitializePacket holds the host name
            // and IP address read from ServiceController. ToArray is called without a null check,
            // so a null stream from SerializeToStream throws to the caller of
            // SendInitializeMessage.
            var data = Utilities.SerializeToStream(new PacketParserEngine
            {
                InitializePacket = new InitializePacket
                {
                    HostName = ServiceController.MachineHostName,
                    IpAddress = ServiceController.MachineIpAddress
                }
            }).ToArray();
            // Unlike the replies, this header is built from scratch rather than from a received
            // one: CommandType Initialize, PacketId 1 and Version 1.
            var headerPacket = new HeaderPacket
            {
                CommandType = CommandType.Initialize,
                PacketId = 1,
                Version = 1,
                DataLength = (uint)data.Length
            };
            message.AddRange(headerPacket.GetBytes());
            message.AddRange(data);

            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::CreateInitializeMessage - End");
            return message.ToArray();
        }

        #endregion Process theft detection data


        #region Process monitor data

        /// <summary>
        /// Processes the monitor information.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packetParserEngine.</param>
        private void ProcessMonitorInfoRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessMonitorInfo - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.MonitorInfo;
            // The request's Criteria dictionary goes straight to GetAllMonitors, and all filtering
            // is left to the database handler. A missing DataRequest or Criteria passes null.
            packetDataParserEngine.DataResult.Monitors = this.databaseHandler.GetAllMonitors(packetParserEngine?.DataRequest?.Criteria);

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                // Reply framing used by most request handlers: the header is built from the
                // request's header, then CommandType is set to DataResult and DataLength to the
                // payload size, and the frame is sent back through the client connection.
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessMonitorInfo - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessMonitorInfo - End");
        }

        /// <summary>
        /// Processes the monitor partial request.
        /// </summary>
        /// <param name="header">The header.</param>
        private void ProcessMonitorPartialRequest(HeaderPacket header)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessMonitorPartialRequest - Start");
            var messages = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine()
            {
                DataResult = new DataResult()
            };

            // One result object and one header object are reused for every batch; only Monitors
            // and DataLength change between sends.
            packetDataParserEngine.DataResult.RequestType = DataRequestType.MonitorPartialInfo;
            var headerData = new HeaderPacket(header)
            {
                CommandType = CommandType.DataResult
            };
            // The window bounds advance in steps of PartialMonitorFetchCount. For example, with a
            // count of 100 the criteria values run "0#100", "101#200", "201#300" and so on, each
            // window starting one past the previous end.
            var startRecord = 0;
            var endRecord = Constants.PartialMonitorFetchCount;
            // The criteria key is the integer value of MonitorSearchKey.MonitorYear written as
            // text, and the value is the "start#end" window. How GetAllMonitors interprets them is
            // up to the database handler.
            var key = Convert.ToString(Convert.ToInt32(MonitorSearchKey.MonitorYear));
            var partialMonitorCriteria = new Dictionary<string, string>();

            // The loop stops only after a fetch returns an empty list, and that empty batch is
            // itself serialized and sent. So when serialization succeeds, the last frame of every
            // run carries no monitors.
            do
            {
                var value = $"{startRecord}#{endRecord}";
                // Add succeeds on every pass only because the dictionary is cleared at the end of
                // each pass. Without that Clear, the second Add of the same key would throw
                // ArgumentException.
                partialMonitorCriteria.Add(key, value);

                // Each pass overwrites Monitors with the next batch, and that same list's Count
                // decides whether the loop runs again.
                packetDataParserEngine.DataResult.Monitors = this.databaseHandler.GetAllMonitors(partialMonitorCriteria);
                var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
                if (data != null)
                {
                    headerData.DataLength = (uint)data.Length;
                    messages.AddRange(headerData.GetBytes());
                    messages.AddRange(data);
                    // Each batch is sent as its own frame as soon as it is fetched, so the peer
                    // receives a stream of partial results rather than one large reply.
                    this.client.Send(messages.ToArray());
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessMonitorPartialRequest - dataPacket is null");
                }

                startRecord = endRecord + 1;
                endRecord += Constants.PartialMonitorFetchCount;
                // The byte buffer is emptied so that the next frame does not start with the
                // previous batch's header and data.
                messages.Clear();
                partialMonitorCriteria.Clear();

            } while (packetDataParserEngine.DataResult.Monitors.Count > 0);

            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessMonitorPartialRequest - End");
        }

        /// <summary>
        /// Processes the dash board status request.
        /// </summary>
        /// <param name="header">The header.</param>
        private void ProcessDashBoardStatusRequest(HeaderPacket header)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDashBoardStatus - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.DashBoardStatus;
            // GetDashBoardStatus takes no input, so nothing from the request beyond its header is
            // used; the reply framing matches ProcessMonitorInfoRequest.
            packetDataParserEngine.DataResult.DashBoardStatus = this.databaseHandler.GetDashBoardStatus();

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessDashBoardStatus - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDashBoardStatus - End");
        }

        #endregion Process monitor data

        #region Process profile data

        /// <summary>
        /// Processes the feature values request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessFeatureValuesRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessFeatureValues - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.FeatureValues;
            // Criteria must hold the "Type" and "TypeId" keys, or the dictionary indexer throws
            // KeyNotFoundException. The values are parsed with Convert.ToInt32, so non-numeric
            // text throws FormatException. The Type number is cast to FeatureValueType without
            // checking that it names a defined member.
            var valueType = (FeatureValueType)Convert.ToInt32(packetParserEngine.DataRequest.Criteria["Type"]);
            var valueId = Convert.ToInt32(packetParserEngine.DataRequest.Criteria["TypeId"]);
            packetDataParserEngine.DataResult.FeatureValues = this.databaseHandler.GetFeatureValues(valueType, valueId);

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessFeatureValues - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessFeatureValues - End");
        }

        /// <summary>
        /// Processes the validate login request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessValidateLoginRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessValidateLogin - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.LoginValidate;
            // The login outcome comes from GetLoginStatus and travels inside the DataResult. The
            // reply is sent whether the credentials are valid or not, and only the status fields
            // tell the two apart.
            packetDataParserEngine.DataResult.LoginStatus = this.GetLoginStatus(packetParserEngine.DataRequest.Criteria);

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessValidateLogin - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessValidateLogin - End");
        }

        /// <summary>
        /// Gets the login status.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        private LoginStatusDto GetLoginStatus(Dictionary<string, string> criteria)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::GetLoginStatus - Start");
            var loginStatus = new LoginStatusDto();
            // Both the "UserName" and "Password" keys must be present. If either is missing,
            // KeyNotFoundException reaches ProcessData and no login reply is sent at all.
            var userName = criteria["UserName"];
            var password = criteria["Password"];

            // The user record is placed on the result before any check, so whatever
            // GetWebUserByUserName returns is sent back in every outcome, including a wrong
            // password.
            loginStatus.User = this.databaseHandler.GetWebUserByUserName(userName);
            // A user that is not found and a user whose IsWebUser is false get the same "Invalid
            // User Name" status, and in both cases the password is never checked.
            if (loginStatus.User == null || !loginStatus.User.IsWebUser)
            {
                loginStatus.IsValidCredentials = false;
                loginStatus.StatusMessage = "Invalid User Name";
            }
            else
            {
                // The password check is done by the database handler from the user name and the
                // given password; this method only turns its boolean into IsValidCredentials and
                // the status text.
                if (!this.databaseHandler.ValidateWebUserPassword(userName, password))
                {
                    loginStatus.IsValidCredentials = false;
                    loginStatus.StatusMessage = "Invalid Password";
                }
                else
                {
                    loginStatus.IsValidCredentials = true;
                    loginStatus.StatusMessage = "Valid Credentials";
                }
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::GetLoginStatus - End");
            return loginStatus;
        }

        /// <summary>
        /// Processes the user preference request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessUserPreferenceRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessUserPreferenceRequest - Start");
            // The null-conditional chain guards only a null engine or DataRequest, which makes
            // userName null. A null Criteria, or one without the UserKeys.UserName name as key,
            // throws at the indexer.
            var userName = packetParserEngine?.DataRequest?.Criteria[nameof(UserKeys.UserName)];
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.UserPreference;
            packetDataParserEngine.DataResult.UserPreferencesDtOs = this.databaseHandler.GetUserPreferenceByUsername(userName);

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessUserPreferenceRequest - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessUserPreferenceRequest - End");
        }

        /// <summary>
        /// Processes the user ad group request.
        /// </summary>
        /// <param name="header">The header.</param>
        private void ProcessUsersAdGroupRequest(HeaderPacket header)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessUsersAdGroupRequest - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.UserAdGroup;
            // Every user from GetAllActiveDirectoryUsers is returned, because the request carries
            // no filter for this type.
            packetDataParserEngine.DataResult.UsersAdGroup = this.databaseHandler.GetAllActiveDirectoryUsers();


            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessUsersAdGroupRequest - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessUsersAdGroupRequest - End");
        }


        /// <summary>
        /// Applies the profile to hosts.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ApplyProfileToHosts(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ApplyProfileToHosts - Start");
            // The flag starts true, so a result with no monitors, no profiles or no host groups
            // sends a Success Ack without contacting any host or saving anything.
            var isMonitorProfileSaveSuccess = true;

            if (packetParserEngine?.DataResult?.Monitors != null)
            {
                // Monitors are grouped by HostPc.MachineName, and a monitor with a null HostPc
                // throws NullReferenceException here. For example, monitors M1 and M2 on host A
                // and M3 on host B give two groups: A with M1 and M2, and B with M3.
                var hosts = packetParserEngine.DataResult.Monitors.GroupBy(monitor => monitor.HostPc.MachineName).ToList();

                if (hosts.Any() && packetParserEngine.DataResult.ProfileDtOs != null)
                {
                    // Each profile gets one Set command packet built from its stored feature
                    // values, which is then sent to every host group. With two profiles and the
                    // two hosts above, four frames are sent and SaveMonitorProfile is called four
                    // times.
                    foreach (var profile in packetParserEngine.DataResult.ProfileDtOs)
                    {
                        var packetData = new PacketParserEngine { CommandPacket = new CommandPacket() };
                        packetData.CommandPacket.GetSet = GetSet.Set;

                        // Feature values are read back from the database by profile id rather than
                        // taken from the incoming result. Each one becomes a command whose id is
                        // the feature enum cast to ushort and whose value is cast to uint.
                        foreach (var featureValueDto in this.databaseHandler.GetFeatureValues(FeatureValueType.Profile, profile.ProfileId))
                        {
                            var command = new Command
                            {
                                CommandId = (ushort)featureValueDto.Feature.FeatureEnum,
                                Value = (uint)featureValueDto.Value
                            };
                            packetData.CommandPacket.Commands.Add(command);
                        }
                        
                        foreach (var host in hosts)
                        {
                            // The same packet object is reused for every host of this profile:
                            // HostName is overwritten, and ClearMonitors runs before this host's
                            // serial numbers are added. The Commands list stays as built for the
                            // profile.
                            packetData.CommandPacket.HostName = host.Key;
                            packetData.CommandPacket.ClearMonitors();

                            foreach (var monitor in host)
                            {
                                packetData.CommandPacket.MonitorSerialNumbers.Add(monitor.SerialNumber);
                            }
                            
                            this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ApplyProfileToHosts - Command sending to the Host: " + packetData.CommandPacket?.HostName);
                            var dataPacket = new List<byte>();
                            var data = Utilities.SerializeToStream(packetData)?.ToArray();
                            if (data != null)
                            {
                                // The relayed header is built from the incoming one but marked
                                // CommandType.Command, because the host receives a command packet
                                // rather than a data result.
                                var headerPacket = new HeaderPacket(header)
                                {
                                    CommandType = CommandType.Command,
                                    DataLength = (uint)data.Length
                                };
                                dataPacket.AddRange(headerPacket.GetBytes());
                                dataPacket.AddRange(data);
                                this.server.Send(this.server.GetClientSocket(host.Key), dataPacket.ToArray());
                            }
                            else
                            {
                                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ApplyProfileToHosts - dataPacket is null");
                            }

                            // The profile link is saved for this host's serial numbers whether or
                            // not the frame was sent, so the Ack reflects the database step, not
                            // the send.
                            isMonitorProfileSaveSuccess = 
                                this.databaseHandler.SaveMonitorProfile(packetData.CommandPacket.MonitorSerialNumbers,
                                    profile.ProfileId);

                            // The first failed save ends both loops, leaving any later hosts and
                            // profiles neither sent nor saved, and the Ack then reports Fail.
                            if (!isMonitorProfileSaveSuccess)
                            {
                                break;
                            }
                        }
                        if (!isMonitorProfileSaveSuccess)
                        {
                            break;
                        }
                    }
                }
            }

            var ackStatus = AckStatus.Fail;
            if (isMonitorProfileSaveSuccess)
            {
                ackStatus = AckStatus.Success;
            }
            // Exactly one ApplyProfile Ack is sent for the whole request, after the loops finish
            // or stop.
            SendAckToWebServer(header, AckType.ApplyProfile, ackStatus);
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ApplyProfileToHosts - End");
        }

        /// <summary>
        /// Processes the profile data request.
        /// </summary>
        /// <param name="header">The header.</param>
        private void ProcessProfileDataRequest(HeaderPacket header)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessProfileDataRequest - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.ProfileData;
            // All profiles are returned; the request's criteria are not read for this type.
            packetDataParserEngine.DataResult.ProfileDtOs = this.databaseHandler.GetAllProfiles();

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessProfileDataRequest - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessProfileDataRequest - End");
        }

        /// <summary>
        /// Processes the profile delete request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessProfileDeleteRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessProfileDeleteRequest - Start");
            // The name is read from the ProfileKeys.ProfileUniqueName key. When the engine or
            // DataRequest is null, the whole expression evaluates to null.
            var profileUniqueName = packetParserEngine?.DataRequest?.Criteria[nameof(ProfileKeys.ProfileUniqueName)];
            // Only an exactly empty name skips the delete, and in that case no Ack is sent at all.
            // Any other value, including null, is passed to DeleteProfile.
            if (profileUniqueName != string.Empty)
            {
                var deleteProfile = this.databaseHandler.DeleteProfile(profileUniqueName);
                var profileDeleteStatus = AckStatus.Fail;
                if (deleteProfile)
                {
                    profileDeleteStatus = AckStatus.Success;
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessProfileDeleteRequest - Profile delete was failed");
                }
                SendAckToWebServer(header, AckType.ProfileDelete, profileDeleteStatus);
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessProfileDeleteRequest - End");
        }

        #endregion Process profile data

        #region Process Ack Response

        /// <summary>
        /// Sends the Acknowledgement to web.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="ackType">Type of the ack.</param>
        /// <param name="ackStatus">The ack status.</param>
        private void SendAckToWebServer(HeaderPacket header, AckType ackType, AckStatus ackStatus)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::SendAckToWebServer - Start");
            var message = new List<byte>();
            // Ack frames carry only an AckResponse holding the ack type and status, with no
            // DataResult.
            var packetDataParserEngine = new PacketParserEngine()
            {
                AckResponse = new AckResponse()
            };
            packetDataParserEngine.AckResponse.AckType = ackType;
            packetDataParserEngine.AckResponse.AckStatus = ackStatus;

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                // The header is built from the request header given by the caller and marked
                // CommandType.Ack, with DataLength set to the AckResponse payload size.
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.Ack
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                // Acks go only to the client connection; no code in this class sends an Ack to a
                // host socket.
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::SendAckToWebServer - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::SendAckToWebServer - End");
        }

        #endregion Process Ack Response

        #region Process tag data

        /// <summary>
        /// Processes the tag data request.
        /// </summary>
        /// <param name="header">The header.</param>
        private void ProcessTagDataRequest(HeaderPacket header)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTagDataRequest - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.TagData;
            // All tags are returned; the request's criteria are not read for this type.
            packetDataParserEngine.DataResult.TagDtOs = this.databaseHandler.GetAllTags();

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTagDataRequest - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTagDataRequest - End");
        }

        /// <summary>
        /// Processes the tag data request by monitor.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessTagDataRequestByMonitor(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTagDataRequestByMonitor - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.TagDataByMonitors;
            // The "SerialNumber" value is a comma-separated list, for example "S1,S2" becomes S1
            // and S2. Parts are not trimmed, so "S1, S2" yields " S2". A missing key leaves
            // TagDtOs unset, and the reply is still sent without tags.
            if (packetParserEngine.DataRequest.Criteria.ContainsKey("SerialNumber"))
            {
                var serialNumbers = packetParserEngine.DataRequest.Criteria["SerialNumber"].Split(',');
                packetDataParserEngine.DataResult.TagDtOs = this.databaseHandler.GetAllTagsByMonitor(serialNumbers.ToList());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessTagDataRequestByMonitor - Serial number not available in criteria");
            }

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessTagDataRequestByMonitor - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTagDataRequestByMonitor - End");
        }

        /// <summary>
        /// Processes the tag delete request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessTagDeleteRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTagDeleteRequest - Start");
            // The name is read from the TagKeys.TagUniqueName key. A null engine or DataRequest
            // gives null, while a null Criteria or a missing key throws.
            var tagUniqueName = packetParserEngine?.DataRequest?.Criteria[nameof(TagKeys.TagUniqueName)];
            var deleteStatus = AckStatus.Fail;

            // A null, empty or whitespace-only name skips the database entirely and sends a Fail
            // Ack.
            if (!String.IsNullOrWhiteSpace(tagUniqueName))
            {
                // Several tags are joined with '~'. For "a~b~c", tags a, b and c are deleted in
                // turn. The status starts at Success and any failed delete turns it to Fail, but
                // later tags are still attempted, so if only b fails, a and c are still deleted
                // and the Ack says Fail.
                if (tagUniqueName.Contains('~'))
                {
                    var tags = tagUniqueName.Split('~');
                    deleteStatus = AckStatus.Success;
                    foreach (var tag in tags)
                    {

                        var deleteTag = this.databaseHandler.DeleteTag(tag);
                        if (!deleteTag)
                        {
                            deleteStatus = AckStatus.Fail;
                        }
                    }
                }
                else
                {
                    // A single name follows the same rule: Success unless DeleteTag returns false.
                    deleteStatus = AckStatus.Success;
                    var deleteTag = this.databaseHandler.DeleteTag(tagUniqueName);
                    if (!deleteTag)
                    {
                        deleteStatus = AckStatus.Fail;
                    }
                }
            }
            SendAckToWebServer(header, AckType.TagDelete, deleteStatus);
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessTagDeleteRequest - End");
        }

        /// <summary>
        /// Applies the tag to monitor.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ApplyTagToMonitor(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ApplyTagToMonitor - Start");
            // Only the first tag in TagDtOs is applied, to every monitor in the result. An empty
            // tag list makes First throw InvalidOperationException, while a null list or
            // DataResult passes null to the database handler.
            var isApplyTagSuccess = this.databaseHandler.ApplyTagToMonitor(packetParserEngine?.DataResult?.TagDtOs?.First(),
                 packetParserEngine?.DataResult?.Monitors);

            var ackStatus = AckStatus.Fail;
            if (isApplyTagSuccess)
            {
                ackStatus = AckStatus.Success;
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ApplyTagToMonitor - Apply tag was failed");
            }
            // One ApplyTag Ack reports the single database result.
            SendAckToWebServer(header, AckType.ApplyTag, ackStatus);
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ApplyTagToMonitor - End");
        }

        /// <summary>
        /// Removes the tag from monitor.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void RemoveTagFromMonitor(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::RemoveTagFromMonitor - Start");
            // Mirrors ApplyTagToMonitor: only the first tag is removed from the listed monitors,
            // with the same behaviour for empty and null inputs.
            var isRemoveTagSuccess = this.databaseHandler.RemoveTagFromMonitor(packetParserEngine?.DataResult?.TagDtOs?.First(),
                 packetParserEngine?.DataResult?.Monitors);

            var ackStatus = AckStatus.Fail;
            if (isRemoveTagSuccess)
            {
                ackStatus = AckStatus.Success;
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::RemoveTagFromMonitor - Remove tag from monitor failed");
            }
            SendAckToWebServer(header, AckType.RemoveTag, ackStatus);
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::RemoveTagFromMonitor - End");
        }

        #endregion Process data tag data

        #region Scheduler Data

        /// <summary>
        /// Processes the scheduler request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessSchedulerRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessSchedulerRequest - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.SchedulerData;
            // A null DataRequest or Criteria makes the lifted comparison false, as does an empty
            // dictionary, and then all schedulers are returned. Criteria with entries but no
            // MonitorId key leave SchedulerDtOs unset, and the reply is still sent.
            if (packetParserEngine?.DataRequest?.Criteria?.Count > 0)
            {
                if (packetParserEngine.DataRequest.Criteria.ContainsKey(nameof(MonitorKeys.MonitorId)))
                {
                    // The MonitorId text must parse as Int64, or Convert throws FormatException,
                    // which ProcessData logs.
                    var monitorId = Convert.ToInt64(packetParserEngine.DataRequest.Criteria[nameof(MonitorKeys.MonitorId)]);
                    packetDataParserEngine.DataResult.SchedulerDtOs = this.databaseHandler.GetSchedulerByMonitor(monitorId);
                }
            }
            else
            {
                packetDataParserEngine.DataResult.SchedulerDtOs = this.databaseHandler.GetAllScheduler();
            }

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessSchedulerRequest - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessSchedulerRequest - End");
        }

        /// <summary>
        /// Processes the scheduler save or update.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessSchedulerSaveOrUpdate(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessSchedulerSaveOrUpdate - Start");
            var ackStatus = AckStatus.Fail;
            
            // The out list savedSchedulers is read only after a true result, and it alone decides
            // which hosts are notified below.
            if (this.databaseHandler.SaveOrUpdateScheduler(packetParserEngine.DataResult.SchedulerDtOs, out var savedSchedulers))
            {
                ackStatus = AckStatus.Success;
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessSchedulerSaveOrUpdate - Scheduler save or update failed");
            }

            // The Ack goes to the client before any host is told, so the peer receives the outcome
            // even if relaying later throws.
            SendAckToWebServer(header, AckType.Scheduler, ackStatus);
            if (ackStatus == AckStatus.Success)
            {
                // Schedulers without a Monitor or HostPc are dropped, and the rest are grouped by
                // machine name. For example, S1 and S2 on host A, S3 on host B and S4 with no
                // monitor give two AddScheduler frames: A gets S1 and S2, and B gets S3.
                var hosts = savedSchedulers.Where(scheduler => scheduler.Monitor?.HostPc != null).GroupBy(scheduler => scheduler.Monitor.HostPc.MachineName).ToList();
                if (hosts.Any())
                {
                    foreach (var host in hosts)
                    {
                        var dataPacket = new List<byte>();
                        var packetData = new PacketParserEngine();
                        packetData.DataResult = new DataResult()
                        {
                            RequestType = DataRequestType.AddScheduler,
                            SchedulerDtOs = host.ToList()
                        };
                        
                        var data = Utilities.SerializeToStream(packetData)?.ToArray();
                        if (data != null)
                        {
                            // CommandType is not set here, unlike the delete path below, so the
                            // frame carries whatever the header built from the request has.
                            var headerPacket = new HeaderPacket(header)
                            {
                                DataLength = (uint)data.Length
                            };
                            dataPacket.AddRange(headerPacket.GetBytes());
                            dataPacket.AddRange(data);
                            this.server.Send(this.server.GetClientSocket(host.Key), dataPacket.ToArray());
                        }
                        else
                        {
                            this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessSchedulerSaveOrUpdate - dataPacket is null");
                        }
                    }
                }
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessSchedulerSaveOrUpdate - End");
        }

        /// <summary>
        /// Processes the delete scheduler request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessDeleteSchedulerRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDeleteSchedulerRequest - Start");
            var schedulerUniqueName = packetParserEngine?.DataRequest?.Criteria[nameof(SchedulerKeys.SchedulerUniqueName)];
            // As with profiles, only an exactly empty name skips the request and sends no Ack;
            // null and every other value go to the database handler.
            if (schedulerUniqueName != string.Empty)
            {
                var deleteStatus = AckStatus.Fail;
                // The database handler receives a one-element list holding just the unique name.
                // It returns deleteSchedulers through the out parameter, and that list drives the
                // per-host notifications below.
                if (this.databaseHandler.ProcessDeleteSchedulerRequest(new List<SchedulerDto>
                {
                    new SchedulerDto
                    {
                        SchedulerUniqueName = schedulerUniqueName
                    }
                }, out var deleteSchedulers))
                {
                    deleteStatus = AckStatus.Success;
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessDeleteSchedulerRequest - Delete scheduler request failed");
                }
                SendAckToWebServer(header, AckType.SchedulerDelete, deleteStatus);

                if (deleteStatus == AckStatus.Success)
                {
                    // The notifications use the same host grouping as the save path, but each host
                    // receives a DeleteScheduler result with CommandType explicitly set to
                    // DataResult.
                    var hosts = deleteSchedulers.Where(scheduler => scheduler.Monitor?.HostPc != null).GroupBy(scheduler => scheduler.Monitor.HostPc.MachineName).ToList();
                    if (hosts.Any())
                    {
                        foreach (var host in hosts)
                        {
                            var dataPacket = new List<byte>();
                            var packetData = new PacketParserEngine()
                            {
                                DataResult = new DataResult()
                                {
                                    RequestType = DataRequestType.DeleteScheduler,
                                    SchedulerDtOs = host.ToList()
                                }
                            };

                            var data = Utilities.SerializeToStream(packetData)?.ToArray();
                            if (data != null)
                            {
                                var headerPacket = new HeaderPacket(header)
                                {
                                    CommandType = CommandType.DataResult,
                                    DataLength = (uint)data.Length
                                };
                                dataPacket.AddRange(headerPacket.GetBytes());
                                dataPacket.AddRange(data);
                                this.server.Send(this.server.GetClientSocket(host.Key), dataPacket.ToArray());
                            }
                            else
                            {
                                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessDeleteSchedulerRequest - dataPacket is null");
                            }
                        }
                    }
                }
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDeleteSchedulerRequest - End");
        }

        #endregion Scheduler Data
        
        #region Web User Data

        /// <summary>
        /// Processes the web user save or update.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessWebUserSaveOrUpdate(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessWebUserSaveOrUpdate - Start");
            var ackStatus = AckStatus.Fail;
            // Users are taken directly from DataResult.Users. A null DataResult throws here, and
            // ProcessData logs it without any Ack being sent.
            if (this.databaseHandler.SaveOrUpdateWebUser(packetParserEngine.DataResult.Users))
            {
                ackStatus = AckStatus.Success;
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessWebUserSaveOrUpdate - Web user save or update failed");
            }
            SendAckToWebServer(header, AckType.WebUser, ackStatus);
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessWebUserSaveOrUpdate - End");
        }

        /// <summary>
        /// Processes the delete web user request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessDeleteWebUserRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDeleteWebUserRequest - Start");
            var userName = packetParserEngine?.DataRequest?.Criteria["UserName"];
            // Only an exactly empty user name skips the delete and sends no Ack. The database
            // handler receives a single UserDto carrying only UserName.
            if (userName != string.Empty)
            {
                var deleteStatus = AckStatus.Fail;
                if (this.databaseHandler.ProcessDeleteWebUserRequest(new List<UserDto>
                {
                    new UserDto
                    {
                        UserName = userName
                    }
                }))
                {
                    deleteStatus = AckStatus.Success;
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessDeleteWebUserRequest - Delete web user failed");
                }
                SendAckToWebServer(header, AckType.DeleteWebUser, deleteStatus);
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDeleteSchedulerRequest - End");
        }

        /// <summary>
        /// Processes the web user request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessWebUserRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessWebUserRequest - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.WebUser;
            // Same criteria rule as ProcessSchedulerRequest: null or empty criteria return every
            // web user, while criteria without the UserName key leave Users unset and the reply is
            // still sent.
            if (packetParserEngine?.DataRequest?.Criteria?.Count > 0)
            {
                if (packetParserEngine.DataRequest.Criteria.ContainsKey(nameof(UserKeys.UserName)))
                {
                    var userName = packetParserEngine.DataRequest.Criteria[nameof(UserKeys.UserName)];
                    packetDataParserEngine.DataResult.Users = this.databaseHandler.GetWebUserByUsername(userName);
                }
            }
            else
            {
                packetDataParserEngine.DataResult.Users = this.databaseHandler.GetAllWebUser();
            }

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessWebUserRequest - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessWebUserRequest - End");
        }

        #endregion Web User Data

        #region Delete monitor data

        /// <summary>
        /// Processes the delete monitors request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessDeleteMonitorsRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDeleteMonitorsRequest - Start");
            
            var ackStatus = AckStatus.Fail;
            // A missing "SerialNumber" key sends a Fail Ack without calling the database.
            // Otherwise the comma-separated value, for example "S1,S2", becomes two MonitorDto
            // objects that carry only their serial numbers.
            if (packetParserEngine.DataRequest.Criteria.ContainsKey("SerialNumber"))
            {
                var serialNumbers = packetParserEngine.DataRequest.Criteria["SerialNumber"].Split(',');
                var monitors = new List<MonitorDto>();

                foreach (var serialNumber in serialNumbers)
                {
                    monitors.Add(new MonitorDto() { SerialNumber = serialNumber });
                }

                if (this.databaseHandler.ProcessDeleteMonitorRequest(monitors))
                {
                    ackStatus = AckStatus.Success;
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessDeleteMonitorsRequest - Delete monitors failed");
                }
            }
            SendAckToWebServer(header, AckType.DeleteMonitors, ackStatus);
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDeleteMonitorsRequest - End");
        }

        /// <summary>
        /// Processes the delete on board monitors request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessDeleteOnBoardMonitorsRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDeleteOnBoardMonitorsRequest - Start");

            var ackStatus = AckStatus.Fail;
            // Same parsing and Ack rule as ProcessDeleteMonitorsRequest, building
            // OnBoardMonitorDto objects instead.
            if (packetParserEngine.DataRequest.Criteria.ContainsKey("SerialNumber"))
            {
                var serialNumbers = packetParserEngine.DataRequest.Criteria["SerialNumber"].Split(',');
                var onBoardMonitors = new List<OnBoardMonitorDto>();

                foreach (var serialNumber in serialNumbers)
                {
                    onBoardMonitors.Add(new OnBoardMonitorDto() { SerialNumber = serialNumber });
                }

                if (this.databaseHandler.ProcessDeleteOnBoardMonitorRequest(onBoardMonitors))
                {
                    ackStatus = AckStatus.Success;
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessDeleteOnBoardMonitorsRequest - Delete on board monitor failed");
                }
            }
            SendAckToWebServer(header, AckType.DeleteOnBoardMonitors, ackStatus);
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessDeleteOnBoardMonitorsRequest - End");
        }


        #endregion Delete monitor data


        #region Process message

        /// <summary>
        /// Processes the message.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The message.</param>
        private void ProcessMessage(HeaderPacket header, byte[] message)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessMessage - Start");
            // Same per-packet relay as ProcessCommands, routing each frame by
            // MessagePacket.HostName.
            var packets = (List<PacketParserEngine>)Utilities.DeserializeFromStream(message);

            foreach (var packet in packets)
            {
                this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessCommands - Command Received for the Host: " + packet?.MessagePacket?.HostName);
                var dataPacket = new List<byte>();
                var data = Utilities.SerializeToStream(packet)?.ToArray();
                if (data != null)
                {
                    var headerPacket = new HeaderPacket(header)
                    {
                        DataLength = (uint)data.Length
                    };
                    dataPacket.AddRange(headerPacket.GetBytes());
                    dataPacket.AddRange(data);
                    this.server.Send(this.server.GetClientSocket(packet?.MessagePacket?.HostName), dataPacket.ToArray());
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessCommands - dataPacket is null");
                }
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessCommands - End");
        }

        #endregion Process message


        #region Process On Board monitor data

        /// <summary>
        /// Processes the on board monitor save or update.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessOnBoardMonitorSaveOrUpdate(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessOnBoardMonitorSaveOrUpdate - Start");
            var ackStatus = AckStatus.Fail;
            // On-board monitors are taken directly from DataResult.OnBoardMonitorDtOs, and one
            // OnBoardMonitor Ack reports the database result.
            if (this.databaseHandler.SaveOrUpdateOnBoardMonitor(packetParserEngine.DataResult.OnBoardMonitorDtOs))
            {
                ackStatus = AckStatus.Success;
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessOnBoardMonitorSaveOrUpdate - On board monitor save or update failed");
            }
            SendAckToWebServer(header, AckType.OnBoardMonitor, ackStatus);
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessOnBoardMonitorSaveOrUpdate - End");
        }

        /// <summary>
        /// Processes the inactive monitor data request.
        /// </summary>
        /// <param name="header">The header.</param>
        private void ProcessInactiveMonitorDataRequest(HeaderPacket header)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessInactiveMonitorDataRequest - Start");

            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.InactiveMonitorData;
            // The reply carries two lists: every on-board monitor, and the monitors matched by an
            // offline connection-mode criterion.
            packetDataParserEngine.DataResult.OnBoardMonitorDtOs = this.databaseHandler.GetAllOnBoardMonitors();

            // The criterion's key and value are both enum integers written as text, in the same
            // style as the MonitorYear key used for partial monitor fetches.
            var key = Convert.ToString((int)MonitorSearchKey.MonitorConnectionMode);
            var value = (int)MonitorConnectionMode.Offline;
            var offlineMonitorCriteria = new Dictionary<string, string>() { { key, Convert.ToString(value) } };
            packetDataParserEngine.DataResult.Monitors = this.databaseHandler.GetAllMonitors(offlineMonitorCriteria);
            
            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessInactiveMonitorDataRequest - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessInactiveMonitorDataRequest - End");
        }

        #endregion Process On Board monitor data

        #region Process file transfer

        /// <summary>
        /// Processes the file transfer.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The message.</param>
        private void ProcessFileTransfer(HeaderPacket header, byte[] message)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessFileTransfer - Start");
            // The payload must be a single FileParser. A null result still reaches the status
            // thread, which records nothing, and the relay loop is skipped.
            var fileParser = (FileParser)Utilities.DeserializeFromStream(message);
            // Status recording runs on its own thread alongside the relaying below, and neither
            // waits for the other. The thread has its own catch, because ProcessData's try does
            // not cover exceptions thrown on another thread.
            var transferStatusThread = new Thread(() =>
            {
                try
                {
                    ProcessFileParserTransferStatus(fileParser);
                }
                catch (Exception e)
                {
                    this.logger.LogException(e);
                }
            });
            transferStatusThread.Start();
            
            if(fileParser?.Hosts!=null)
            {
                foreach (var host in fileParser.Hosts)
                {
                    this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessFileTransfer - File transfer Received for the Host: " + host.HostName);
                    // Each host gets a FileParser built from the original with that single host
                    // added to Hosts. A transfer for hosts A and B therefore becomes two frames,
                    // each sent to the socket found by that host's HostName.
                    var filePacket = new FileParser(fileParser);
                    filePacket.Hosts.Add(host);
                    var dataPacket = new List<byte>();
                    var data = Utilities.SerializeToStream(filePacket)?.ToArray();
                    if (data != null)
                    {
                        var headerPacket = new HeaderPacket(header)
                        {
                            DataLength = (uint)data.Length
                        };
                        dataPacket.AddRange(headerPacket.GetBytes());
                        dataPacket.AddRange(data);
                        this.server.Send(this.server.GetClientSocket(host.HostName), dataPacket.ToArray());
                    }
                    else
                    {
                        this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessFileTransfer - dataPacket is null");
                    }
                }
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessFileTransfer - End");
        }

        #endregion Process file transfer

        #region Process VcpCodeAndValues transfer

        /// <summary>
        /// Processes the VCP codes and values.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The message.</param>
        private void ProcessVcpCodeAndValues(HeaderPacket header, byte[] message)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessVcpCodeAndValues - Start");
            // Same per-packet relay as ProcessCommands, routing each frame by
            // VcpCommandPacket.HostName.
            var packets = (List<PacketParserEngine>)Utilities.DeserializeFromStream(message);

            foreach (var packet in packets)
            {
                this.logger.WriteLog(EventLevel.Informational, $"ClientDataHandler::ProcessVcpCodeAndValues - Command Received for the Host: " + packet?.VcpCommandPacket?.HostName);
                var dataPacket = new List<byte>();
                var data = Utilities.SerializeToStream(packet)?.ToArray();
                if (data != null)
                {
                    var headerPacket = new HeaderPacket(header)
                    {
                        DataLength = (uint)data.Length
                    };
                    dataPacket.AddRange(headerPacket.GetBytes());
                    dataPacket.AddRange(data);
                    this.server.Send(this.server.GetClientSocket(packet?.VcpCommandPacket?.HostName), dataPacket.ToArray());
                }
                else
                {
                    this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessVcpCodeAndValues - dataPacket is null");
                }
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessVcpCodeAndValues - End");
        }

        #endregion


        #region Process feature value by feature

        /// <summary>
        /// Processes the feature value by feature request.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessFeatureValueByFeatureRequest(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessFeatureValueByFeatureRequest - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.FeatureValueByFeature;
            // The "Type", "TypeId" and "FeatureEnum" keys are all required, and each is parsed
            // with Convert.ToInt32, which follows the same parsing rules as
            // ProcessFeatureValuesRequest. FeatureEnum is passed on as a plain integer.
            var valueType = (FeatureValueType)Convert.ToInt32(packetParserEngine.DataRequest.Criteria["Type"]);
            var valueId = Convert.ToInt32(packetParserEngine.DataRequest.Criteria["TypeId"]);
            var featureId = Convert.ToInt32(packetParserEngine.DataRequest.Criteria["FeatureEnum"]);
            packetDataParserEngine.DataResult.FeatureValues = this.databaseHandler.GetFeatureValueByFeature(valueType, valueId, featureId);

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessFeatureValueByFeatureRequest - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessFeatureValueByFeatureRequest - End");
        }

        #endregion


        /// <summary>
        /// Processes the file parser transfer status.
        /// </summary>
        /// <param name="fileParser">The file parser.</param>
        /// <returns>true if success</returns>
        private bool ProcessFileParserTransferStatus(FileParser fileParser)
        {
            bool hasSuccess = false;
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessFileParserTransferStatus - Start");
            if (fileParser != null)
            {
                var transferStatus = new List<TransferStatusDto>();
                // Only VCP code-and-value transfers produce records: one Applying entry per
                // monitor serial per host, with AckStatus NotApplicable. For example, host A with
                // three serials and host B with one give four records.
                if (fileParser.FileContent == FileContent.VcpCodeAndValues)
                {
                    foreach (var host in fileParser.Hosts)
                    {
                        foreach (var monitorSerialNumber in host.MonitorSerialNumbers)
                        {
                            var fileTransfer = new TransferStatusDto()
                            {
                                TransferType = TransferType.Applying,
                                MonitorSerialNumber = monitorSerialNumber,
                                HostName = host.HostName,
                                AckStatus = AckStatus.NotApplicable
                            };
                            transferStatus.Add(fileTransfer);
                        }
                    }
                }

                // This is called even when the list is empty, which happens for any other file
                // content.
                this.databaseHandler.AddOrUpdateFileTransferStatus(transferStatus);
                // The result is true whenever fileParser is not null and the database call returns
                // without throwing.
                hasSuccess = true;
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessFileParserTransferStatus - End");
            return hasSuccess;
        }


        /// <summary>
        /// Processes the transfer status.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="packetParserEngine">The packet parser engine.</param>
        private void ProcessGetTransferStatus(HeaderPacket header, PacketParserEngine packetParserEngine)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessGetTransferStatus - Start");
            var message = new List<byte>();
            var packetDataParserEngine = new PacketParserEngine { DataResult = new DataResult() };
            packetDataParserEngine.DataResult.RequestType = DataRequestType.TransferStatus;
            // The criteria go straight to GetTransferStatus. No null-conditional is used here, so
            // a null DataRequest throws NullReferenceException, which ProcessData logs.
            packetDataParserEngine.DataResult.TransferStatusDtOs = this.databaseHandler.GetTransferStatus(packetParserEngine.DataRequest.Criteria);

            var data = Utilities.SerializeToStream(packetDataParserEngine)?.ToArray();
            if (data != null)
            {
                var headerData = new HeaderPacket(header)
                {
                    DataLength = (uint)data.Length,
                    CommandType = CommandType.DataResult
                };
                message.AddRange(headerData.GetBytes());
                message.AddRange(data);
                this.client.Send(message.ToArray());
            }
            else
            {
                this.logger.WriteLog(EventLevel.Warning, $"ClientDataHandler::ProcessGetTransferStatus - dataPacket is null");
            }
            this.logger.WriteLog(EventLevel.Verbose, $"ClientDataHandler::ProcessGetTransferStatus - End");
        }
    }
}
