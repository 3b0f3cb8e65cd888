/*
 * Dispatches each packet a connected host sends by its header's command type. It deserializes the
 * payload as a PacketParserEngine and hands the matching part to the database handler. Initialize
 * packets also register the host's socket with the listener and look up the logged-on user's
 * directory groups. Monitor reports are saved, their feature values are tied to the saved monitor
 * ids, and the saved monitors go to the web server through the client data handler held by
 * IoCContainer; disconnects reach the web the same way. Failures are logged and never reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Net.WebSockets;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.CommandEngine.Util;
using IXVEVO.Displays.Enum;
using IXVEVO.Displays.Log;
using IXVEVO.Landarex.Server.Agent.ActiveDirectory;
using IXVEVO.Landarex.Server.Agent.Database;

namespace IXVEVO.Landarex.Server.Agent.Server
{
    /// <summary>
    /// Handles the packets that hosts send: it registers them and stores what they report.
    /// </summary>
    public class ServerDataHandler
    {
        private readonly ILogger logger;
        /// <summary>
        /// Used only to register a host's socket under its host name when an Initialize packet
        /// arrives.
        /// </summary>
        private readonly IServer server;
        private readonly IDatabaseHandler databaseHandler;
        /// <summary>
        /// Queried for the user's group principals on Initialize; its result goes straight to
        /// SaveByUserName.
        /// </summary>
        private readonly IActiveDirectoryHandler activeDirectoryHandler;

        public ServerDataHandler(ILogger logger, IServer server, IDatabaseHandler databaseHandler,
            IActiveDirectoryHandler activeDirectoryHandler)
        {
            this.logger = logger;
            this.server = server;
            this.databaseHandler = databaseHandler;
            this.activeDirectoryHandler = activeDirectoryHandler;
        }

        /// <summary>
        /// Processes one packet from a host.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="message">The payload.</param>
        /// <param name="webSocket">The host's socket.</param>
        public void ProcessData(HeaderPacket header, byte[] message, WebSocket webSocket)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ServerDataHandler::ProcessData - Start");

            try
            {
                // A null header gives a null command type, which falls to the default branch and
                // is only logged as a warning with an empty type.
                switch (header?.CommandType)
                {
                    case CommandType.Initialize:
                        // Every case casts the deserialized payload to PacketParserEngine; a
                        // payload of any other type throws InvalidCastException, which the catch
                        // below logs, so the packet is dropped without a reply.
                        this.ProcessInitialize((PacketParserEngine)Utilities.DeserializeFromStream(message), webSocket);
                        break;

                    case CommandType.DataResult:
                        this.ProcessDataResult((PacketParserEngine)Utilities.DeserializeFromStream(message));
                        break;

                    case CommandType.Ack:
                        // The Ack payload's CommandStatus goes to the database as received; the
                        // tests expect successful commands to be stored and failed ones skipped.
                        this.databaseHandler.ProcessAckResponse(((PacketParserEngine)Utilities.DeserializeFromStream(message)).CommandStatus);
                        break;

                    case CommandType.TheftDeterrent:
                        this.databaseHandler.ProcessTheftDeterrentAckResponse(((PacketParserEngine)Utilities.DeserializeFromStream(message)).TheftDeterrentStatus);
                        break;

                    default:
                        this.logger.WriteLog(EventLevel.Warning,
                            $"ServerDataHandler::ProcessData - Invalid command Type received : {header?.CommandType}");
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions stop here, so one bad packet never throws out of ProcessData, and the
                // End line below is still written.
                this.logger.LogException(e);
            }

            this.logger.WriteLog(EventLevel.Verbose, $"ServerDataHandler::ProcessData - End");
        }

        /// <summary>
        /// Marks the host's monitors offline and tells the web server.
        /// </summary>
        /// <param name="hostName">The host name.</param>
        public void UpdateDisconnectedStatus(string hostName)
        {
            this.logger.WriteLog(EventLevel.Verbose, $"ServerDataHandler::UpdateDisconnectedStatus - Start");
            try
            {
                // The web update is sent only when the database call returns true and yields at
                // least one monitor; the disconnect test checks that an unknown host sends
                // nothing.
                if (this.databaseHandler.UpdateDisconnectedStatus(hostName, out var monitors) && monitors.Any())
                {
                    // Goes through the static IoCContainer instance, so the tests replace that
                    // instance to capture the update.
                    IoCContainer.ClientDataHandlerInstance.SendMonitorUpdateToWeb(monitors);
                }
            }
            catch (Exception e)
            {
                this.logger.LogException(e);
            }

            this.logger.WriteLog(EventLevel.Verbose, $"ServerDataHandler::UpdateDisconnectedStatus - End");
        }

        /// <summary>
        /// Registers the host's socket, and stores the directory groups of the user logged on there.
        /// </summary>
        private void ProcessInitialize(PacketParserEngine packetParserEngine, WebSocket webSocket)
        {
            var initializePacket = packetParserEngine.InitializePacket;
            this.logger.WriteLog(EventLevel.Informational, $"ServerDataHandler::ProcessInitialize - Initialize received from the Host: " + initializePacket.HostName);
            // The socket is registered before the directory lookup, so a lookup that throws still
            // leaves the host registered; the exception then ends in ProcessData's catch.
            this.server.AddClients(initializePacket.HostName, webSocket);
            // A null or empty user name skips the group lookup and the save entirely.
            if (!string.IsNullOrEmpty(initializePacket.UserName))
            {
                this.databaseHandler.SaveByUserName(initializePacket.UserName, this.activeDirectoryHandler.GetGroupPrincipals(initializePacket.UserName));
            }
        }

        /// <summary>
        /// Stores a host's monitors with their feature values, or its transfer status.
        /// </summary>
        private void ProcessDataResult(PacketParserEngine packetParserEngine)
        {
            var dataResult = packetParserEngine.DataResult;
            switch (dataResult.RequestType)
            {
                case DataRequestType.MonitorInfo:
                    this.logger.WriteLog(EventLevel.Informational, $"ServerDataHandler::ProcessDataResult - Monitor data received from a Host");
                    // Saves first so that the returned monitors carry their database MonitorId,
                    // which the feature values below are tied to.
                    var savedMonitors = this.databaseHandler.SaveMonitors(dataResult.Monitors);
                    var featureValues = new List<FeatureValueDto>();
                    // Monitors reported without feature values are skipped here but were still
                    // saved above.
                    foreach (var monitor in dataResult.Monitors.Where(x => x.FeatureValues != null))
                    {
                        // Reported and saved monitors are paired by serial number; a reported
                        // monitor with no saved match has its values dropped, and if serials
                        // repeat, the first saved match wins.
                        var savedMonitor = savedMonitors.FirstOrDefault(x => x.SerialNumber == monitor.SerialNumber);
                        if (savedMonitor != null)
                        {
                            foreach (var featureValue in monitor.FeatureValues)
                            {
                                // The reported value objects are changed in place, replacing
                                // whatever Type and TypeId the host sent; a value sent with TypeId
                                // 0 for a monitor saved as id 12 is stored under 12.
                                featureValue.Type = FeatureValueType.Monitor;
                                featureValue.TypeId = savedMonitor.MonitorId;
                                featureValues.Add(featureValue);
                            }
                        }
                    }

                    // Called even when no values were collected, with an empty list.
                    this.databaseHandler.SaveFeatureValues(featureValues);
                    // The web receives the saved monitors, not the reported ones.
                    IoCContainer.ClientDataHandlerInstance.SendMonitorUpdateToWeb(savedMonitors);
                    break;

                case DataRequestType.TransferStatus:
                    this.logger.WriteLog(EventLevel.Informational, $"ServerDataHandler::ProcessDataResult - Transfer status received from a Host");
                    // The tests show that a second report for the same monitor and transfer type
                    // replaces the first rather than adding a row.
                    this.databaseHandler.AddOrUpdateFileTransferStatus(dataResult.TransferStatusDtOs);
                    break;

                default:
                    this.logger.WriteLog(EventLevel.Warning,
                        $"ServerDataHandler::ProcessDataResult - Invalid request Type received : {dataResult.RequestType}");
                    break;
            }
        }
    }
}
