/*
 * Runs a WebSocket listener that accepts upgrade requests, rebuilds length-prefixed binary
 * messages per connection and hands each complete message to the server data handler on its own
 * thread. StartServer starts the listener and ListenRequest, which passes each upgrade to
 * ProcessRequest, which queues ReceiveData on the thread pool. Sockets are registered by host name
 * through AddClients, looked up by GetClientSocket for Send, and pruned by ClientBufferPoll. The
 * clients dictionary is shared by these methods and locked while it is changed.
 */
namespace IXVEVO.Landarex.Server.Agent.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.WebSockets;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Displays.CommandEngine.PacketParser;
    using IXVEVO.Displays.Log;

    public class WebSocketServer : IServer
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// Connected Host information
        /// </summary>
        private Dictionary<string, WebSocket> clients;

        #region Constructor
        /// <summary>
        /// Only stores the logger; clients stays null until StartServer succeeds, so
        /// GetClientSocket returns null and ClientBufferPoll idles until then.
        /// </summary>
        public WebSocketServer(ILogger logger)
        {
            this.logger = logger;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns true once the listener has started and the accept thread is running; any
        /// failure, such as a prefix HttpListener rejects (it requires a trailing slash), is logged
        /// and gives false.
        /// </summary>
        public async Task<bool> StartServer(string address)
        {
            bool isSuccess = false;
            try
            {
                this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::StartServer - Start");
                // Synchronous five-second wait on the caller's thread before the first await, so
                // every call is delayed by at least that long.
                Thread.Sleep(5 * 1000);
                var httpListener = new HttpListener { UnsafeConnectionNtlmAuthentication = false };
                httpListener.Prefixes.Add(address);

                // Registers the same address under the other scheme too, so the listener answers
                // both; a count of 1 makes Replace swap only the first occurrence, and an address
                // starting with neither scheme yields a single prefix.
                if (address.StartsWith(Constants.Https))
                {
                    Regex regex = new Regex(Regex.Escape(Constants.Https));
                    httpListener.Prefixes.Add(regex.Replace(address, Constants.Http, 1));
                }
                else if (address.StartsWith(Constants.Http))
                {
                    Regex regex = new Regex(Regex.Escape(Constants.Http));
                    httpListener.Prefixes.Add(regex.Replace(address, Constants.Https, 1));
                }

                // Awaiting Start means a bind failure throws here and is caught below before the
                // accept thread exists.
                await Task.Run(() => httpListener.Start());
                this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational, "WebSocketServer::StartServer - Listening...");
                new Thread(() => this.ListenRequest(httpListener)).Start();
                this.clients = new Dictionary<string, WebSocket>();
                this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::StartServer - End");
                isSuccess = true;
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }

            return isSuccess;
        }

        /// <summary>
        /// Method to send binary data to destination socket client
        /// </summary>
        /// <param name="data">raw data</param>
        /// <param name="client">client instance</param>
        public async Task<bool> Send(WebSocket client, byte[] data)
        {
            this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::Send - Start");
            var isSucceeded = false;
            try
            {
                // Sends only while the socket is Open; a null or closing socket is logged and
                // gives false. data must not be null, since its Length is read in both branches.
                if (client?.State == WebSocketState.Open)
                {
                    await client.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, false, System.Threading.CancellationToken.None);
                    isSucceeded = true;
                    this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational, $"WebSocketServer::Send - Send: {data.Length}");
                }
                else
                {
                    this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational, $"WebSocketServer::Send - Unable to send, Client connection lost: {data.Length}");
                }
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }

            this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::Send - End");
            return isSucceeded;
        }

        /// <summary>
        /// Gets the Connected client socket instance
        /// </summary>
        /// <param name="clientHostAddress">Client host address</param>
        /// <returns>Client socket</returns>
        public WebSocket GetClientSocket(string clientHostAddress)
        {
            this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::GetClientSocket - Start");
            WebSocket client = null;
            try
            {
                // A null dictionary, before StartServer, or an unknown host both make the result
                // differ from true, so the miss is logged and null is returned.
                if (this.clients?.TryGetValue(clientHostAddress, out client) != true)
                {
                    this.logger.WriteLog(
                        System.Diagnostics.Tracing.EventLevel.Informational,
                        "WebSocketServer::GetClientSocket - Unable to find the Host from the Connected client, Host Name: " + clientHostAddress);
                }
            }
            catch (Exception ex)
            {
                this.logger.LogException(ex);
            }

            this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::GetClientSocket - End");
            return client;
        }

        /// <summary>
        /// Checks for the client buffer collection for the closed connection
        /// </summary>
        public void ClientBufferPoll()
        {
            // Blocks for as long as ServiceController.ApplicationStarted is true, so it needs its
            // own thread; each pass first sleeps ClientBufferPollInterval milliseconds, 5000 by
            // default.
            while (ServiceController.ApplicationStarted)
            {
                try
                {
                    Thread.Sleep(Properties.Settings.Default.ClientBufferPollInterval);
                    if (clients != null && clients.Count > 0)
                    {
                        // This check outside the lock skips locking when every socket is Open; the
                        // query is repeated under the lock because AddClients may change the
                        // dictionary in between.
                        if (clients.Any(x => x.Value == null || x.Value.State != WebSocketState.Open))
                        {
                            string clientKeyToRemove = string.Empty;
                            lock (clients)
                            {
                                var deadClients = clients.Where(r => r.Value == null || r.Value.State != WebSocketState.Open).ToList();
                                if (deadClients.Any())
                                {
                                    // Only the first dead entry goes per pass: with three dead
                                    // sockets and the default 5000 ms interval, the last is
                                    // removed after about 15 seconds.
                                    clientKeyToRemove = deadClients.First().Key;
                                    clients.Remove(clientKeyToRemove);
                                    this.logger.WriteLog(
                                        System.Diagnostics.Tracing.EventLevel.Informational,
                                        "WebSocketServer::ClientBufferPoll - Removed host: " + clientKeyToRemove + " from the buffer");
                                }
                            }

                            // Called after the lock is released, so the data handler runs without
                            // holding clients and does not block AddClients.
                            if (clientKeyToRemove != string.Empty)
                            {
                                IoCContainer.ServerDataHandlerInstance.UpdateDisconnectedStatus(clientKeyToRemove);
                            }
                        }
                    }
                }
                catch (Exception er)
                {
                    this.logger.LogException(er);
                    // An error adds this delay on top of the normal interval before the next pass.
                    Thread.Sleep(Constants.ConnectionPollExceptionTimeDelay);
                }
            }
        }
        #endregion

        #region Handling Request
        /// <summary>
        /// Accept loop: each upgrade goes to ProcessRequest without being awaited, so a slow
        /// handshake does not hold up the next GetContextAsync; any other request gets
        /// Constants.ErrorCode400 and is closed. The flag is checked only between requests, so once
        /// ApplicationStarted turns false the loop ends after the next request arrives.
        /// </summary>
        private async void ListenRequest(HttpListener httpListener)
        {
            this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::ListenRequest - Start");

            while (ServiceController.ApplicationStarted)
            {
                try
                {
                    var context = await httpListener.GetContextAsync();
                    if (context.Request.IsWebSocketRequest)
                    {
                        this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational, "WebSocketServer::ListenRequest - WebRequest received");
                        this.ProcessRequest(context);
                        continue;
                    }

                    context.Response.StatusCode = Constants.ErrorCode400;
                    context.Response.Close();
                    this.logger.WriteLog(
                        System.Diagnostics.Tracing.EventLevel.Critical,
                        "WebSocketServer::ListenRequest - Connection was not accepted, Connection received one is not a WebRequest, Please check the Proxy");
                }
                catch (Exception er)
                {
                    this.logger.LogException(er);
                }
            }

            this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::ListenRequest - End");
        }

        /// <summary>
        /// Completes the handshake and starts ReceiveData for the new socket; it does not register
        /// the socket, since only AddClients adds to clients.
        /// </summary>
        private async void ProcessRequest(HttpListenerContext httpListenerContext)
        {
            this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::ProcessRequest - Start");
            WebSocketContext webSocketContext = null;
            try
            {
                webSocketContext = await httpListenerContext.AcceptWebSocketAsync(subProtocol: null);
                var ipAddress = httpListenerContext.Request?.RemoteEndPoint?.Address?.ToString();
                this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational, "WebSocketServer::ProcessRequest - Connected: IPAddress " + ipAddress);
            }
            catch (WebSocketException wse)
            {
                // A failed handshake leaves webSocketContext null, so after the 400 response the
                // method falls through without starting a receive loop.
                httpListenerContext.Response.StatusCode = Constants.ErrorCode400;
                httpListenerContext.Response.Close();
                this.logger.LogException(wse);
                this.logger.WriteLog(
                    System.Diagnostics.Tracing.EventLevel.Error,
                    $"WebSocketServer::ProcessRequest - HTTP Error Code :{wse.ErrorCode} Socket Error {wse.WebSocketErrorCode}");
            }
            catch (Exception er)
            {
                httpListenerContext.Response.Close();
                this.logger.LogException(er);
                return;
            }

            if (webSocketContext != null)
            {
                WebSocket webSocket = webSocketContext.WebSocket;
                // ReceiveData gets the socket as its state object and disposes it when its loop
                // ends.
                ThreadPool.QueueUserWorkItem(this.ReceiveData, webSocket);
            }

            this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::ProcessRequest - End");
        }

        /// <summary>
        /// Rebuilds messages from frames. The first 10 bytes of a message's first frame go to
        /// HeaderPacket.Create and are left out of the payload; dataLength holds the bytes still
        /// missing, with -1 meaning a header is expected. With DataLength 3000 and 1024-byte
        /// frames: 3000 - 1014 = 1986, then 962, then a 962-byte frame reaches 0 and dispatches.
        /// </summary>
        private async void ReceiveData(object webSocketInstance)
        {
            WebSocket webSocket = null;
            try
            {
                this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::ReceiveData - Start");
                webSocket = webSocketInstance as WebSocket;

                if (webSocket != null)
                {
                    List<byte> receivedBuffer = new List<byte>();
                    long dataLength = -1;
                    HeaderPacket header = null;
                    // One buffer is reused for every frame, so each frame's bytes are copied out
                    // before the next ReceiveAsync; a single receive returns at most
                    // ReceiveBufferSize bytes, 1024 by default.
                    var buffer = new byte[Properties.Settings.Default.ReceiveBufferSize];
                    while (webSocket.State == WebSocketState.Open)
                    {
                        try
                        {
                            var result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), System.Threading.CancellationToken.None);
                            // The close handshake is answered, and State no longer reads Open,
                            // which ends the loop.
                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                this.logger.WriteLog(
                                    System.Diagnostics.Tracing.EventLevel.Informational,
                                    "WebSocketServer::ReceiveData - Connection close received");
                                await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, System.Threading.CancellationToken.None);
                                continue;
                            }

                            if (dataLength < 0)
                            {
                                header = new HeaderPacket();
                                header.Create(buffer);
                                dataLength = header.DataLength - (result.Count - 10);
                                this.logger.WriteLog(
                                    System.Diagnostics.Tracing.EventLevel.Verbose,
                                    "WebSocketServer::ReceiveData - Initial data received with Total Data length : " +
                                    $"{header.DataLength}, Remain Data length: {dataLength}");
                                var byteArray = new byte[result.Count - 10];
                                Array.Copy(buffer, 10, byteArray, 0, byteArray.Length);
                                receivedBuffer.AddRange(byteArray);
                            }
                            else if (dataLength > 0)
                            {
                                receivedBuffer.AddRange(buffer.Take(result.Count).ToArray());
                                dataLength -= result.Count;
                                this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, $"WebSocketServer::ReceiveData - Partial data received length : {result.Count}, Remaining data length: {dataLength}");
                            }

                            if (dataLength == 0)
                            {
                                // The header and bytes are copied into locals before the reset
                                // below, so the new thread keeps its own message while this loop
                                // collects the next; a slow ProcessData does not stop reception.
                                var localHeader = new HeaderPacket(header);
                                var localBytes = receivedBuffer.ToArray();
                                Thread thread = new Thread(() => IoCContainer.ServerDataHandlerInstance.ProcessData(localHeader, localBytes, webSocket));
                                thread.Start();

                                this.logger.WriteLog(
                                    System.Diagnostics.Tracing.EventLevel.Informational,
                                    "WebsocketClient::Receive - Full data received");
                                header = null;
                                dataLength = -1;
                                receivedBuffer = new List<byte>();
                            }
                        }
                        catch (Exception er)
                        {
                            // A failing frame is logged and the loop goes on while the socket is
                            // Open, keeping dataLength and the partial buffer.
                            this.logger.LogException(er);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                this.logger.LogException(er);
            }
            finally
            {
                // Disposed on every exit; any clients entry for this socket is left for
                // ClientBufferPoll, which removes entries that are null or not Open.
                webSocket?.Dispose();
            }

            this.logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose, "WebSocketServer::ReceiveData - End");
        }
        #endregion

        /// <summary>
        /// Adds or replaces the socket for a host name under the lock ClientBufferPoll uses, so a
        /// reconnecting host overwrites its old socket instead of failing on a duplicate key.
        /// StartServer must run first, because locking a null dictionary throws.
        /// </summary>
        public void AddClients(string hostName, WebSocket webSocket)
        {
            lock (this.clients)
            {
                if (!this.clients.ContainsKey(hostName))
                {
                    this.clients.Add(hostName, webSocket);
                    this.logger.WriteLog(
                        System.Diagnostics.Tracing.EventLevel.Informational,
                        "WebSocketServer::ReceiveData - Added Host Name: " + hostName + " to the collection");
                }
                else
                {
                    this.clients[hostName] = webSocket;
                    this.logger.WriteLog(
                        System.Diagnostics.Tracing.EventLevel.Informational,
                        "WebSocketServer::ReceiveData - Set Host Name: " + hostName + " to the existing collection");
                }
            }
        }
    }
}
