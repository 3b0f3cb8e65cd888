/*
 * Contract for the server side: start at an address, track client sockets by host name, send to
 * one, and poll client buffers.
 */
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace IXVEVO.Landarex.Server.Agent.Server
{
    public interface IServer
    {
        Task<bool> StartServer(string address);
        Task<bool> Send(WebSocket client, byte[] data);
        WebSocket GetClientSocket(string clientHostAddress);
        void AddClients(string hostName, WebSocket webSocket);
        void ClientBufferPoll();

    }
}
