/*
 * Feeds packets to ServerDataHandler as a connected host would, then checks what lands in the test
 * database and what reaches the recorded web link. Each test makes its own unique host names or
 * serials, so rows left by other tests never match its queries.
 */
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.CommandEngine.ParserModel;
using IXVEVO.Displays.Enum;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// What hosts send to the agent.
    /// </summary>
    public class HostJobTests : AgentTestBase
    {
        [Fact]
        public void InitializeRegistersTheHostAndStoresItsUsersDirectoryGroups()
        {
            // Any socket instance serves here; the test checks only that Initialize registers this
            // same object under the packet's host name.
            var socket = Hosts.GetClientSocket("any");

            FromHost(CommandType.Initialize, new PacketParserEngine { InitializePacket = new InitializePacket { HostName = "host-init", UserName = "operator" } }, socket);

            Assert.Same(socket, Hosts.Added["host-init"]);
            var user = Database.GetAllActiveDirectoryUsers().Single(x => x.UserName == "operator");
            // The directory lookup for this user is expected to yield exactly these two groups;
            // sorting makes the check independent of their order.
            Assert.Equal(new[] { "Display Admins", "Display Operators" }, user.AdGroups.OrderBy(x => x));
        }

        [Fact]
        public void ReportedMonitorsAreStoredWithTheirValuesAndSentToTheWeb()
        {
            var host = Unique("host");
            var reported = NewMonitor(host);
            // The value carries TypeId 0; finding 40 under the saved monitor's id below shows that
            // the handler rebound it.
            reported.FeatureValues = new List<FeatureValueDto> { Value(VcpFunction.Red, 40) };

            FromHost(CommandType.DataResult, new PacketParserEngine { DataResult = new DataResult { RequestType = DataRequestType.MonitorInfo, Monitors = new List<MonitorDto> { reported } } });

            // Exactly one web packet is expected: the partial update built from the saved
            // monitors.
            var update = Assert.Single(Web.Sent).Engine.DataResult;
            Assert.Equal(DataRequestType.MonitorPartialUpdate, update.RequestType);
            var monitor = Assert.Single(update.Monitors);
            Assert.Equal((reported.SerialNumber, host), (monitor.SerialNumber, monitor.HostPc.MachineName));
            Assert.Equal(40, StoredValue(monitor.MonitorId, VcpFunction.Red));
        }

        [Fact]
        public void AckStoresSucceededValuesAndOnALegacyMonitorRedResetsGreenAndBlue()
        {
            var legacy = NewMonitor(Unique("host"));
            legacy.IsLegacy = true;
            var monitor = SaveMonitors(legacy)[0];
            // Green 5 and Blue 7 are stored first so that a reset to 0 is visible afterwards.
            Database.SaveFeatureValues(new List<FeatureValueDto> { Value(VcpFunction.Green, 5, typeId: monitor.MonitorId), Value(VcpFunction.Blue, 7, typeId: monitor.MonitorId) });
            // One successful Red command and one failed TheftDeterrent command, to check that only
            // successes are stored.
            var commands = new List<Command>
            {
                new Command { CommandId = (ushort)VcpFunction.Red, Value = 40, CommandStatus = CommandStatus.Success },
                new Command { CommandId = (ushort)VcpFunction.TheftDeterrent, Value = 1, CommandStatus = CommandStatus.Fail }
            };

            FromHost(CommandType.Ack, new PacketParserEngine { CommandStatus = new CommandStatusPacket { MonitorSerialNumber = monitor.SerialNumber, Commands = commands } });

            // Red takes the acknowledged 40, while Green and Blue drop from 5 and 7 to 0 because
            // the monitor is legacy.
            Assert.Equal((40, 0, 0), (StoredValue(monitor.MonitorId, VcpFunction.Red), StoredValue(monitor.MonitorId, VcpFunction.Green), StoredValue(monitor.MonitorId, VcpFunction.Blue)));
            Assert.Empty(Database.GetFeatureValueByFeature(FeatureValueType.Monitor, monitor.MonitorId, (int)VcpFunction.TheftDeterrent));
        }

        [Fact]
        public void TheftDeterrentAckStoresTheMode()
        {
            var monitor = SaveMonitors(NewMonitor(Unique("host")))[0];
            // The theft-deterrent ack names the monitor by its database id, not by its serial
            // number.
            void Ack(TheftDeterrentAction action) => FromHost(CommandType.TheftDeterrent,
                new PacketParserEngine { TheftDeterrentStatus = new TheftDeterrentStatusPacket { MonitorId = monitor.MonitorId, TheftDeterrentAction = action } });

            Ack(TheftDeterrentAction.On);
            Assert.Equal((int)SubVcpFunction.OSDTheftDeterrentModeEnhanced, StoredValue(monitor.MonitorId, VcpFunction.TheftDeterrent));
            // The second ack must replace the first value, since StoredValue fails when there is
            // more than one row.
            Ack(TheftDeterrentAction.Off);
            Assert.Equal((int)SubVcpFunction.OSDTheftDeterrentModeStandard, StoredValue(monitor.MonitorId, VcpFunction.TheftDeterrent));
        }

        [Fact]
        public void TransferStatusIsStoredPerMonitorAndTransferType()
        {
            var serial = Unique("SN");
            void Report(AckStatus status) => FromHost(CommandType.DataResult, new PacketParserEngine
            {
                DataResult = new DataResult
                {
                    RequestType = DataRequestType.TransferStatus,
                    TransferStatusDtOs = new List<TransferStatusDto> { new TransferStatusDto { TransferType = TransferType.MonitorMetaData, MonitorSerialNumber = serial, HostName = "host-a", AckStatus = status } }
                }
            });

            // NotApplicable followed by Success for the same monitor and transfer type must leave
            // one row that holds the later status.
            Report(AckStatus.NotApplicable);
            Report(AckStatus.Success);

            var stored = Assert.Single(Database.GetTransferStatus(new Dictionary<string, string> { { "TransferType", "1" }, { "SerialNumber", serial } }));
            Assert.Equal((AckStatus.Success, "host-a"), (stored.AckStatus, stored.HostName));
        }

        [Fact]
        public void DisconnectSetsTheHostsMonitorsOfflineAndTellsTheWeb()
        {
            var host = Unique("host");
            var monitors = SaveMonitors(NewMonitor(host), NewMonitor(host));

            ServerHandler.UpdateDisconnectedStatus(host);
            // An unknown host must not produce a web packet, so the single update below belongs to
            // the known host.
            ServerHandler.UpdateDisconnectedStatus(Unique("unknown"));

            var update = Assert.Single(Web.Sent).Engine.DataResult;
            Assert.Equal(monitors.Select(x => x.SerialNumber).OrderBy(x => x), update.Monitors.Select(x => x.SerialNumber).OrderBy(x => x));
            Assert.All(update.Monitors, x => Assert.Equal(MonitorConnectionMode.Offline, x.ConnectionMode));
            // Offline must also be stored in the database, not only sent in the update.
            Assert.All(Database.GetAllMonitors(null).Where(x => x.HostPc.MachineName == host), x => Assert.Equal(MonitorConnectionMode.Offline, x.ConnectionMode));
        }
    }
}
