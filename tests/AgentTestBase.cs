/*
 * Builds the agent's real ClientDataHandler, ServerDataHandler and DatabaseHandler for each test,
 * with both socket links swapped for recorders that decode every outgoing packet into a header and
 * a payload. Tests drive the handlers through helpers that wrap a payload in a header with
 * PacketId 7. They then read the last packet recorded for the web and check its type and echoed
 * id. The constructor also overwrites IoCContainer's static handler instances, so these tests
 * share one collection and run one at a time. Unique serials and host names keep rows from
 * different tests and runs apart in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.CommandEngine.ParserModel;
using IXVEVO.Displays.CommandEngine.Util;
using IXVEVO.Displays.Enum;
using IXVEVO.Displays.Log;
using IXVEVO.Landarex.Server.Agent;
using IXVEVO.Landarex.Server.Agent.ActiveDirectory;
using IXVEVO.Landarex.Server.Agent.Client;
using IXVEVO.Landarex.Server.Agent.Database;
using IXVEVO.Landarex.Server.Agent.Server;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The tests that use the database run one at a time.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection
    {
    }

    /// <summary>
    /// A packet as it went out: its header and its payload decoded.
    /// </summary>
    public record SentPacket(string Host, HeaderPacket Header, object Payload)
    {
        /// <summary>
        /// Throws InvalidCastException when the payload was of another type, such as a list.
        /// </summary>
        public PacketParserEngine Engine => (PacketParserEngine)Payload;

        public static SentPacket Decode(string host, byte[] data)
        {
            var header = new HeaderPacket();
            header.Create(data);
            // A packet is a 10-byte header followed by the payload, so a 110-byte packet must
            // declare DataLength 100 or the test fails here.
            Assert.Equal(header.DataLength, (uint)(data.Length - 10));
            return new SentPacket(host, header, Utilities.DeserializeFromStream(data.Skip(10).ToArray()));
        }
    }

    /// <summary>
    /// The web server's link: records what the agent sends.
    /// </summary>
    public class RecordingClient : IClient
    {
        public List<SentPacket> Sent { get; } = new List<SentPacket>();

        public Task<bool> Connect(string serverAddress) => Task.FromResult(true);

        public bool Send(byte[] data)
        {
            // The lock serializes additions, so concurrent Send calls cannot corrupt the list.
            lock (Sent)
            {
                // Web packets have no host, so Host stays null.
                Sent.Add(SentPacket.Decode(null, data));
            }

            return true;
        }

        public void ConnectionPoll()
        {
        }
    }

    /// <summary>
    /// The hosts' listener: one socket per host name, and a record of what goes to each.
    /// </summary>
    public class RecordingServer : IServer
    {
        private readonly Dictionary<string, WebSocket> sockets = new Dictionary<string, WebSocket>();

        public List<SentPacket> Sent { get; } = new List<SentPacket>();
        public Dictionary<string, WebSocket> Added { get; } = new Dictionary<string, WebSocket>();

        public Task<bool> StartServer(string address) => Task.FromResult(true);

        public Task<bool> Send(WebSocket client, byte[] data)
        {
            // Finds the host by a reverse lookup of the socket; a socket that GetClientSocket did
            // not create, or one held under two names, makes Single throw.
            Sent.Add(SentPacket.Decode(sockets.Single(x => x.Value == client).Key, data));
            return Task.FromResult(true);
        }

        public WebSocket GetClientSocket(string clientHostAddress)
        {
            if (!sockets.TryGetValue(clientHostAddress, out var socket))
            {
                // A socket over Stream.Null carries no data; it exists so that each host name maps
                // to one stable instance that Send can identify.
                sockets[clientHostAddress] = socket = WebSocket.CreateFromStream(Stream.Null, false, null, Timeout.InfiniteTimeSpan);
            }

            return socket;
        }

        /// <summary>
        /// When a host name repeats, only the latest socket is kept.
        /// </summary>
        public void AddClients(string hostName, WebSocket webSocket) => Added[hostName] = webSocket;

        public void ClientBufferPoll()
        {
        }
    }

    /// <summary>
    /// The agent's handlers joined as IoCContainer joins them, over the test database, with
    /// recording links in place of the sockets.
    /// </summary>
    [Collection("Database")]
    public abstract class AgentTestBase
    {
        /// <summary>
        /// Shared by all tests; only Warning and higher reach the temp log file.
        /// </summary>
        protected static readonly ILogger Logger = new Logger(Path.Combine(Path.GetTempPath(), "backend-tests.log"), EventLevel.Warning, true);

        protected readonly RecordingClient Web = new RecordingClient();
        protected readonly RecordingServer Hosts = new RecordingServer();
        protected readonly DatabaseHandler Database = new DatabaseHandler(Logger);
        protected readonly ClientDataHandler ClientHandler;
        protected readonly ServerDataHandler ServerHandler;

        /// <summary>
        /// Replacing IoCContainer's static handlers routes ServerDataHandler's web updates into
        /// this test's recorder; it is also why the tests cannot run in parallel.
        /// </summary>
        protected AgentTestBase()
        {
            ClientHandler = new ClientDataHandler(Logger, Hosts, Web, Database);
            ServerHandler = new ServerDataHandler(Logger, Hosts, Database, new ActiveDirectoryHandler(Logger));
            IoCContainer.ClientDataHandlerInstance = ClientHandler;
            IoCContainer.ServerDataHandlerInstance = ServerHandler;
        }

        /// <summary>
        /// Takes 12 hex digits of a new GUID, so Unique("host") gives a 17-character name: host, a
        /// dash and 12 digits.
        /// </summary>
        protected static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        protected static byte[] Payload(object data) => Utilities.SerializeToStream(data).ToArray();

        /// <summary>
        /// DataLength stays 0 because the handlers receive the payload as a separate array;
        /// PacketId 7 is the id LastToWeb expects to be echoed back.
        /// </summary>
        protected static HeaderPacket Header(CommandType commandType) => new HeaderPacket { Version = 1, PacketId = 7, CommandType = commandType };

        protected void FromWeb(CommandType commandType, object payload) => ClientHandler.ProcessData(Header(commandType), Payload(payload));

        /// <summary>
        /// Sends a request and returns the reply's DataResult; the assertion fails unless the last
        /// web packet is a DataResult.
        /// </summary>
        protected DataResult Request(DataRequestType requestType, Dictionary<string, string> criteria = null)
        {
            FromWeb(CommandType.DataRequest, new PacketParserEngine { DataRequest = new DataRequest { RequestType = requestType, Criteria = criteria } });
            return LastToWeb(CommandType.DataResult).DataResult;
        }

        protected AckResponse Result(DataResult dataResult)
        {
            FromWeb(CommandType.DataResult, new PacketParserEngine { DataResult = dataResult });
            return LastToWeb(CommandType.Ack).AckResponse;
        }

        /// <summary>
        /// Builds a one-entry criteria map for requests that are answered with an Ack instead of
        /// data.
        /// </summary>
        protected AckResponse RequestAck(DataRequestType requestType, string key, string value)
        {
            FromWeb(CommandType.DataRequest, new PacketParserEngine { DataRequest = new DataRequest { RequestType = requestType, Criteria = new Dictionary<string, string> { { key, value } } } });
            return LastToWeb(CommandType.Ack).AckResponse;
        }

        /// <summary>
        /// Looks only at the most recent packet, so an earlier reply of the expected type does not
        /// count.
        /// </summary>
        protected PacketParserEngine LastToWeb(CommandType commandType)
        {
            var packet = Web.Sent.Last();
            Assert.Equal(commandType, packet.Header.CommandType);
            Assert.Equal(7, packet.Header.PacketId);
            return packet.Engine;
        }

        /// <summary>
        /// The socket defaults to null, and only Initialize uses it.
        /// </summary>
        protected void FromHost(CommandType commandType, PacketParserEngine packet, WebSocket socket = null) =>
            ServerHandler.ProcessData(Header(commandType), Payload(packet), socket);

        protected static MonitorDto NewMonitor(string hostName, string manufacturer = "HWP", MonitorConnectionMode mode = MonitorConnectionMode.Online) =>
            new MonitorDto { SerialNumber = Unique("SN"), ManufacturerName = manufacturer, ConnectionMode = mode, HostPc = new HostPcDto { MachineName = hostName } };

        protected List<MonitorDto> SaveMonitors(params MonitorDto[] monitors) => Database.SaveMonitors(monitors.ToList());

        /// <summary>
        /// Type and TypeId default to a monitor with id 0. Set typeId when saving values directly;
        /// ProcessDataResult overwrites both for reported monitors.
        /// </summary>
        protected static FeatureValueDto Value(VcpFunction feature, int value, FeatureValueType type = FeatureValueType.Monitor, long typeId = 0) =>
            new FeatureValueDto { Type = type, TypeId = typeId, Feature = new FeatureDto { FeatureEnum = (int)feature }, Value = value, IsValid = true };

        /// <summary>
        /// Single makes the test fail when the monitor has no value, or more than one, for the
        /// feature.
        /// </summary>
        protected int StoredValue(long monitorId, VcpFunction feature) =>
            Database.GetFeatureValueByFeature(FeatureValueType.Monitor, monitorId, (int)feature).Single().Value;
    }
}
