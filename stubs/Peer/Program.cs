// Stand-in for the two programs the agent talks to, neither part of this project: the management
// web server ("Peer web <http prefix>": listens for the agent's client link) and a host agent
// ("Peer host <ws url>": connects to the agent's host listener). Each stdin line
// "<CommandType name> <payload JSON>" is sent as one packet (header + UTF-8 payload); each packet
// received is printed the same way. It knows nothing of the payloads. Exits when stdin ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.Enum;

namespace Peer
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "web" && args[0] != "host"))
            {
                Console.Error.WriteLine("usage: Peer web <http prefix> | Peer host <ws url>");
                return 2;
            }

            var socket = args[0] == "web" ? await AcceptAsync(args[1]) : await ConnectAsync(args[1]);
            _ = Task.Run(() => ReceiveAsync(socket));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                var parts = line.Trim().Split(' ', 2);
                var payload = Encoding.UTF8.GetBytes(parts.Length > 1 ? parts[1] : string.Empty);
                var header = new HeaderPacket { Version = 1, PacketId = 1, CommandType = Enum.Parse<CommandType>(parts[0]), DataLength = (uint)payload.Length };
                await socket.SendAsync(header.GetBytes().Concat(payload).ToArray(), WebSocketMessageType.Binary, true, CancellationToken.None);
            }

            return 0;
        }

        private static async Task<WebSocket> AcceptAsync(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            while (true)
            {
                var context = await listener.GetContextAsync();
                if (context.Request.IsWebSocketRequest)
                {
                    return (await context.AcceptWebSocketAsync(null)).WebSocket;
                }

                context.Response.StatusCode = 400;
                context.Response.Close();
            }
        }

        private static async Task<WebSocket> ConnectAsync(string url)
        {
            var socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri(url), CancellationToken.None);
            return socket;
        }

        /// <summary>
        /// Prints each packet once its header's DataLength bytes have come, whatever the frames.
        /// </summary>
        private static async Task ReceiveAsync(WebSocket socket)
        {
            var buffer = new byte[4096];
            var received = new List<byte>();
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }

                received.AddRange(buffer.Take(result.Count));
                while (received.Count >= 10)
                {
                    var header = new HeaderPacket();
                    header.Create(received.Take(10).ToArray());
                    if (received.Count < 10 + header.DataLength)
                    {
                        break;
                    }

                    Console.WriteLine($"{header.CommandType} {Encoding.UTF8.GetString(received.Skip(10).Take((int)header.DataLength).ToArray())}");
                    received.RemoveRange(0, 10 + (int)header.DataLength);
                }
            }
        }
    }
}
