/*
 * Keeps one WebSocket connection to a server and hands each complete framed binary message it
 * receives to the client data handler on a thread of its own. Connect builds a fresh socket,
 * starts a dedicated receive thread on it and sends the initialize message. It records the address
 * even when connecting fails, which gives ConnectionPoll something to retry. ConnectionPoll loops
 * while the service is started; whenever the socket isn't open and an address is recorded, it
 * stops the old receive thread and calls Connect again. Send writes under a lock, so concurrent
 * callers take turns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.Log;

namespace IXVEVO.Landarex.Server.Agent.Client
{
    public class WebSocketClient : IClient
    {
        private readonly ILogger logger;

        /// <summary>
        /// Replaced on every Connect; Send and ConnectionPoll read whichever socket is current,
        /// while each receive loop keeps the instance it was handed.
        /// </summary>
        private ClientWebSocket webSocket;
        /// <summary>
        /// Most recent receive thread; ConnectionPoll checks whether it is still running before
        /// reconnecting.
        /// </summary>
        private Thread receiveThread;
        /// <summary>
        /// Serializes SendAsync calls, as a ClientWebSocket allows only one outstanding send at a
        /// time.
        /// </summary>
        private readonly object sendLockObj;

        /// <summary>
        /// Stays empty until the first Connect call, and while empty ConnectionPoll never
        /// reconnects.
        /// </summary>
        private string connectedServerAddress = string.Empty;

        public WebSocketClient(ILogger logger)
        {
            this.logger = logger;
            sendLockObj = new object();
            // The callback is static and process-wide, so each constructed client adds one more
            // registration of its handler.
            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
        }

        /// <summary>
        /// Connects the specified server address.
        /// </summary>
        /// <param name="serverAddress">The server address.</param>
        /// <returns></returns>
        public async Task<bool> Connect(string serverAddress)
        {
            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "WebsocketClient::Connect - Start");

            var isConnected = false;
            try
            {
                // A new socket on every call means a reconnect never reuses a closed or aborted
                // instance.
                webSocket = new ClientWebSocket();
                await webSocket.ConnectAsync(new Uri(serverAddress), CancellationToken.None);
                // Receive works on the socket it is given and disposes it when its loop ends; the
                // field may later point to a newer socket.
                receiveThread = new Thread(() => { Receive(webSocket); });
                receiveThread.Start();
                isConnected = true;

                logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational,
                    "WebsocketClient::Connect - Connected with the Server: " + serverAddress);

                // Sent only after the receive thread is running, so replies can be read; its
                // return value is ignored and isConnected is already true.
                SendInitMessage();
            }
            catch (Exception e)
            {
                logger.LogException(e);
            }

            // Set after the try/catch, so even a failed first attempt leaves ConnectionPoll an
            // address to retry.
            connectedServerAddress = serverAddress;
            // false when URI parsing, connecting or starting the thread threw; those exceptions
            // are logged, not rethrown.
            return isConnected;
        }

        /// <summary>
        ///     Sends the specified byte array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Send(byte[] data)
        {
            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "WebsocketClient::Send - Start");
            var isSent = false;
            try
            {
                // Before the first Connect the field is null, the comparison is false, and the
                // call logs a lost connection and returns false.
                if (webSocket?.State == WebSocketState.Open)
                {
                    lock (sendLockObj)
                    {
                        var sendTask = webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, false,
                            CancellationToken.None);
                        // Blocks the caller while holding the lock until the send ends; a failed
                        // send surfaces here as an exception, so isSent stays false.
                        sendTask.Wait();
                        if (sendTask.IsCompleted) isSent = true;
                    }

                    logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational,
                        $"WebsocketClient::Send - Sent data length: {data.Length}");
                }
                else
                {
                    logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Critical,
                        "WebsocketClient::Send - Connection was lost, Unable to send the data");
                }
            }

            catch (Exception e)
            {
                logger.LogException(e);
            }

            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "WebsocketClient::Send - End");
            // true only when the socket was open and the send finished without throwing.
            return isSent;
        }

        /// <summary>
        ///     Polls the connection and reconnects when it was lost.
        /// </summary>
        public async void ConnectionPoll()
        {
            // The flag is read once per pass, after the sleep and check, so stopping can take up
            // to one poll interval plus any reconnect delay.
            while (ServiceController.ApplicationStarted)
                try
                {
                    // The first check happens one ConnectionPollInterval after polling starts, not
                    // at once.
                    Thread.Sleep(Properties.Settings.Default.ConnectionPollInterval);

                    // A null socket also counts as not open, but reconnecting needs an address
                    // stored by an earlier Connect.
                    if (webSocket?.State != WebSocketState.Open && connectedServerAddress != string.Empty)
                    {
                        if (receiveThread != null && receiveThread.ThreadState == ThreadState.Running)
                        {
                            receiveThread.Abort();
                            // Waits ConnectionPollNormalTimeDelay, 10000 ms, after stopping a
                            // running receive thread before opening a new socket.
                            Thread.Sleep(Constants.ConnectionPollNormalTimeDelay);
                        }

                        logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational,
                            "WebsocketClient::ConnectionPoll - Connection was lost and trying to reconnect: ");

                        // Connect catches its own exceptions, so a failed reconnect just leads to
                        // another attempt on the next pass.
                        await Connect(connectedServerAddress);
                    }
                }

                catch (Exception e)
                {
                    logger.LogException(e);
                    // After an exception the loop sleeps an extra
                    // ConnectionPollExceptionTimeDelay, 100000 ms, on top of the regular interval.
                    Thread.Sleep(Constants.ConnectionPollExceptionTimeDelay);
                }
        }

        /// <summary>
        /// Receives the specified client web socket.
        /// </summary>
        /// <param name="clientWebSocket">The client web socket.</param>
        private async void Receive(ClientWebSocket clientWebSocket)
        {
            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "WebsocketClient::Receive - Start");
            try
            {
                // The configured size caps what one ReceiveAsync returns, so a larger message
                // arrives over several passes of the loop.
                var buffer = new byte[Properties.Settings.Default.ReceiveBufferSize];
                var receivedBuffer = new List<byte>();
                // dataLength drives the reassembly: -1 means the next chunk starts a message, a
                // positive value is payload bytes still owed, and 0 means complete.
                long dataLength = -1;
                HeaderPacket header = null;

                while (clientWebSocket.State == WebSocketState.Open)
                {
                    try
                    {
                        var result =
                            await clientWebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);

                        // Replying to the close frame moves State off Open, so the continue ends
                        // the loop and the finally block disposes the socket.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational,
                                "WebsocketClient::Receive - Connection Closed: ");

                            await clientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty,
                                CancellationToken.None);
                            continue;
                        }

                        // In a message's first chunk the first 10 bytes are read as the header and
                        // the rest is payload; e.g. DataLength 5000 and Count 4096 give 5000 -
                        // 4086 = 914 still owed.
                        if (dataLength < 0)
                        {
                            header = new HeaderPacket();
                            header.Create(buffer);
                            dataLength = header.DataLength - (result.Count - 10);

                            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                                "WebsocketClient::Receive - Initial data received with Total Data length : " +
                                $"{header.DataLength}, Remain Data length: {dataLength}");
                            var byteArray = new byte[result.Count - 10];
                            Array.Copy(buffer, 10, byteArray, 0, byteArray.Length);
                            receivedBuffer.AddRange(byteArray);
                        }
                        else if (dataLength > 0)
                        {
                            // Take(result.Count) is needed because the reused buffer still holds
                            // stale bytes past Count from earlier reads; continuing the example, a
                            // 914-byte chunk brings dataLength to 0.
                            receivedBuffer.AddRange(buffer.Take(result.Count).ToArray());
                            dataLength -= result.Count;
                            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                                $"WebsocketClient::Receive - Partial data received length : {result.Count}, " +
                                $"Remaining data length: {dataLength}");
                        }

                        // Also true right after the first chunk when the whole payload fit in it.
                        if (dataLength == 0)
                        {
                            // Header and payload are copied before the reset below, so the
                            // processing thread keeps its own data while this loop reuses its
                            // variables.
                            var localHeader = new HeaderPacket(header);
                            var localBytes = receivedBuffer.ToArray();
                            // One thread per message keeps slow processing from blocking receives,
                            // but messages may then be processed out of arrival order.
                            var thread = new Thread(() =>
                            {
                                IoCContainer.ClientDataHandlerInstance.ProcessData(localHeader, localBytes);
                            });
                            thread.Start();

                            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational,
                                "WebsocketClient::Receive - Full data received");

                            // Back to the waiting state, so the next chunk is parsed as a new
                            // header.
                            header = null;
                            dataLength = -1;
                            receivedBuffer = new List<byte>();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one chunk is logged and the loop goes on while the socket
                        // is open, keeping any partial reassembly state.
                        logger.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogException(e);
            }
            finally
            {
                // The loop only ends once State isn't Open, which is the condition ConnectionPoll
                // watches to reconnect.
                clientWebSocket?.Dispose();
            }

            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "WebsocketClient::Receive - End");
        }

        /// <summary>
        /// Sends the init message.
        /// </summary>
        private bool SendInitMessage()
        {
            // Returns true unless the data handler's SendInitializeMessage throws; Connect ignores
            // the result.
            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "WebsocketClient::SendInitMessage - Start");
            bool isSent = false;
            try
            {
                IoCContainer.ClientDataHandlerInstance.SendInitializeMessage();
                isSent = true;
            }
            catch (Exception e)
            {
                logger.LogException(e);
            }

            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "WebsocketClient::SendInitMessage - End");
            return isSent;
        }

        /// <summary>
        /// Validate the Remote Server certificate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors.</param>
        /// <returns></returns>
        private bool ValidateRemoteCertificate(object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // Returning false here makes the TLS handshake fail, and the connection attempt fails
            // with it.
            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "WebsocketClient::ValidateRemoteCertificate - Start");
            // Defaults to rejection, so any policy error, or an exception before the assignment
            // below, returns false.
            bool isValid = false;
            try
            {
                // Only certificates that pass the normal chain and name checks are accepted. Each
                // accepted certificate is also written to the machine's TrustedPeople store, which
                // needs write access to LocalMachine; failing to write it does not reject it.
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    isValid = true;
                    // Wrapped as X509Certificate2 because X509Store.Add takes that type.
                    var remoteCertificate = new X509Certificate2(certificate);
                    var trustedCertificateStore = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
                    trustedCertificateStore.Open(OpenFlags.ReadWrite);
                    trustedCertificateStore.Add(remoteCertificate);
                    trustedCertificateStore.Close();
                    logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational,
                        "WebsocketClient::ValidateRemoteCertificate - Server certificate validation success: ");
                }
                else
                {
                    logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational,
                        "WebsocketClient::ValidateRemoteCertificate - Server certificate validation failed: ");
                }
            }
            catch (Exception e)
            {
                logger.LogException(e);
                logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Informational,
                    "WebsocketClient::ValidateRemoteCertificate - Server certificate could not be stored: ");
            }

            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "WebsocketClient::ValidateRemoteCertificate - End");
            return isValid;
        }
    }
}
