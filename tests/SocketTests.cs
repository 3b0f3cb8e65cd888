/*
 * Tests the agent's WebSocket links over loopback. LinkAsync opens an HttpListener on a free port
 * and has a WebSocketClient connect to it. It then returns the listener's end of the socket, so
 * the test plays the web server: it writes bytes built by Packet and reads whole packets with
 * ReceiveAsync. Each link test first receives the Initialize packet sent on connecting, and stops
 * its listener at the end. The host-listener test instead starts WebSocketServer on its configured
 * prefix and reaches it with a raw TCP request and a ClientWebSocket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.CommandEngine.ParserModel;
using IXVEVO.Displays.Enum;
using IXVEVO.Landarex.Server.Agent;
using IXVEVO.Landarex.Server.Agent.ActiveDirectory;
using IXVEVO.Landarex.Server.Agent.Client;
using IXVEVO.Landarex.Server.Agent.Server;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The agent's links on loopback: to the web server through WebSocketClient, and from hosts through WebSocketServer.
    /// </summary>
    public class SocketTests : AgentTestBase
    {
        [Fact]
        public async Task ConnectSendsTheInitializePacket()
        {
            // LinkAsync returns only after Connect has reported success, so the first packet read
            // here is the one sent on connecting.
            var (web, listener) = await LinkAsync();

            var packet = await ReceiveAsync(web);

            Assert.Equal(CommandType.Initialize, packet.Header.CommandType);
            Assert.Equal(ServiceController.MachineHostName, packet.Engine.InitializePacket.HostName);
            listener.Stop();
        }

        [Fact]
        public async Task APacketSplitOverSeveralFramesIsReassembled()
        {
            var (web, listener) = await LinkAsync();
            // The Initialize packet is read and dropped, so the next receive gets the reply to the
            // request below.
            await ReceiveAsync(web);
            var request = new PacketParserEngine
            {
                DataRequest = new DataRequest { RequestType = DataRequestType.DashBoardStatus, Criteria = new Dictionary<string, string> { { "Padding", new string('x', 1500) } } }
            };
            var bytes = Packet(CommandType.DataRequest, request);

            // Frames end at byte 15, byte 60 and the end. With the 10-byte header, the first frame
            // holds the header and 5 payload bytes, so the agent must join frames before it can
            // read the payload.
            foreach (var (start, end) in new[] { (0, 15), (15, 60), (60, bytes.Length) })
            {
                // endOfMessage is set only on the last frame, which makes the three frames one
                // WebSocket message.
                await web.SendAsync(bytes.AsMemory(start, end - start), WebSocketMessageType.Binary, end == bytes.Length, CancellationToken.None);
            }

            var reply = await ReceiveAsync(web);
            Assert.Equal((CommandType.DataResult, (ushort)7), (reply.Header.CommandType, reply.Header.PacketId));
            Assert.Equal(DataRequestType.DashBoardStatus, reply.Engine.DataResult.RequestType);
            Assert.NotNull(reply.Engine.DataResult.DashBoardStatus);
            listener.Stop();
        }

        /// <summary>
        /// Building a WebSocketClient is what sets
        /// ServicePointManager.ServerCertificateValidationCallback; the test then calls that
        /// callback directly with a self-signed certificate and no chain.
        /// </summary>
        [Fact]
        public void TheServerCertificateCheckAcceptsACertificateWithoutErrorsEvenWhenTheStoreCannotBeWritten()
        {
            // The test runs without write rights to the machine's TrustedPeople store.
            _ = new WebSocketClient(Logger);
            using var key = RSA.Create(2048);
            // Valid from a day ago to a day ahead, so the certificate's dates do not decide the
            // outcome.
            using var certificate = new CertificateRequest("CN=web", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));

            Assert.True(ServicePointManager.ServerCertificateValidationCallback(this, certificate, null, SslPolicyErrors.None));
            // The same certificate is refused once chain errors are reported, so the result
            // follows the reported errors.
            Assert.False(ServicePointManager.ServerCertificateValidationCallback(this, certificate, null, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public async Task TheHostListenerAnswersAFailedHandshakeWith400AndGoesOnRegisteringHosts()
        {
            // The listener is started on the configured address, as the agent starts it: its http
            // and https prefixes then take ports 80 and 443.
            ServiceController.ApplicationStarted = true;
            var server = new WebSocketServer(Logger);
            // Set before StartServer so the host connecting below is handled by a
            // ServerDataHandler tied to this server and the test database.
            IoCContainer.ServerDataHandlerInstance = new ServerDataHandler(Logger, server, Database, new ActiveDirectoryHandler(Logger));
            Assert.True(await server.StartServer("http://localhost/HPLandarexHostListener/"));

            using (var tcp = new TcpClient())
            {
                await tcp.ConnectAsync("localhost", 80);
                var stream = tcp.GetStream();
                // A hand-written upgrade request with no Sec-WebSocket-Key and version 8 instead
                // of 13, which the listener must reject at the handshake.
                await stream.WriteAsync(Encoding.ASCII.GetBytes("GET /HPLandarexHostListener/ HTTP/1.1\r\nHost: localhost\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Version: 8\r\n\r\n"));
                Assert.StartsWith("HTTP/1.1 400", await new StreamReader(stream).ReadLineAsync());
            }

            // A proper client connects after the rejected one, showing the listener still accepts
            // hosts.
            using var host = new ClientWebSocket();
            await host.ConnectAsync(new Uri("ws://localhost/HPLandarexHostListener/"), CancellationToken.None);
            var initialize = Packet(CommandType.Initialize, new PacketParserEngine { InitializePacket = new InitializePacket { HostName = "host-listened" } });
            await host.SendAsync(initialize, WebSocketMessageType.Binary, true, CancellationToken.None);
            // Registration follows the Initialize packet, so the test polls up to 50 times at 100
            // ms, about five seconds, for the host name.
            for (var i = 0; i < 50 && server.GetClientSocket("host-listened") == null; i++)
            {
                await Task.Delay(100);
            }

            Assert.NotNull(server.GetClientSocket("host-listened"));
        }

        /// <summary>
        /// One packet as it goes over a socket: the header, then the payload.
        /// </summary>
        private static byte[] Packet(CommandType commandType, object payload)
        {
            var data = Payload(payload);
            var header = Header(commandType);
            // DataLength must hold the payload's byte count before the header is serialized, since
            // a reader such as ReceiveAsync uses it to find where the packet ends.
            header.DataLength = (uint)data.Length;
            return header.GetBytes().Concat(data).ToArray();
        }

        private static int FreePort()
        {
            // Port 0 makes the system choose an unused loopback port; the finder is stopped again
            // so HttpListener can bind that port.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            var port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            return port;
        }

        /// <summary>
        /// Connects a WebSocketClient, made the agent's web link, to a listener of the test's own.
        /// </summary>
        private async Task<(WebSocket, HttpListener)> LinkAsync()
        {
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/web/");
            listener.Start();
            var client = new WebSocketClient(Logger);
            IoCContainer.ClientDataHandlerInstance = new ClientDataHandler(Logger, Hosts, client, Database);

            // The accept is started before Connect and awaited after it, so both sides of the
            // handshake run at once.
            var accepted = listener.GetContextAsync();
            var connected = client.Connect($"ws://127.0.0.1:{port}/web/");
            var socket = (await (await accepted).AcceptWebSocketAsync(null)).WebSocket;
            Assert.True(await connected);
            return (socket, listener);
        }

        private static async Task<SentPacket> ReceiveAsync(WebSocket socket)
        {
            var received = new List<byte>();
            var buffer = new byte[4096];
            // Cancels the read after 20 seconds, so a packet that never comes fails the test
            // instead of hanging it.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            // Bytes 6 to 9 hold the payload length; the loop reads until the 10 header bytes plus
            // that length are in. Example: a length of 200 stops it at 210 bytes or more.
            while (received.Count < 10 || received.Count < 10 + BitConverter.ToUInt32(received.Skip(6).Take(4).ToArray()))
            {
                var result = await socket.ReceiveAsync(buffer, timeout.Token);
                received.AddRange(buffer.Take(result.Count));
            }

            return SentPacket.Decode(null, received.ToArray());
        }
    }
}
