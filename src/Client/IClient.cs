/*
 * Contract for the outbound connection: async connect, synchronous byte send reporting success,
 * and reconnection polling.
 */
using System.Threading.Tasks;
using IXVEVO.Landarex.Server.Agent.Server;

namespace IXVEVO.Landarex.Server.Agent.Client
{
    public interface IClient
    {
        Task<bool> Connect(string serverAddress);
        bool Send(byte[] data);
        void ConnectionPoll();
    }
}
