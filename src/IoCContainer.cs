/*
 * Builds the agent's objects once and exposes each through a static property. Initialize must run
 * before any property is read, since each property is null until then. It creates the database,
 * socket server, socket client and Active Directory handlers first, because the two data handlers
 * take them as constructor arguments.
 */
using IXVEVO.Displays.Log;
using IXVEVO.Landarex.Server.Agent.ActiveDirectory;
using IXVEVO.Landarex.Server.Agent.Client;
using IXVEVO.Landarex.Server.Agent.Database;
using IXVEVO.Landarex.Server.Agent.Server;

namespace IXVEVO.Landarex.Server.Agent
{
    /// <summary>
    /// Creates the agent's parts once and holds them, so the socket threads reach the handlers.
    /// </summary>
    public static class IoCContainer
    {
        public static ILogger Logger { get; private set; }
        public static IDatabaseHandler DatabaseHandlerInstance { get; private set; }
        public static IServer ServerInstance { get; private set; }
        public static IClient ClientInstance { get; private set; }
        public static IActiveDirectoryHandler ActiveDirectoryHandlerInstance { get; private set; }
        /// <summary>
        /// Unlike the other properties, these two have public setters, so code elsewhere can
        /// replace a handler after Initialize.
        /// </summary>
        public static ClientDataHandler ClientDataHandlerInstance { get; set; }
        public static ServerDataHandler ServerDataHandlerInstance { get; set; }

        public static void Initialize(ILogger logger)
        {
            Logger = logger;
            DatabaseHandlerInstance = new DatabaseHandler(logger);
            ServerInstance = new WebSocketServer(logger);
            ClientInstance = new WebSocketClient(logger);
            ActiveDirectoryHandlerInstance = new ActiveDirectoryHandler(logger);
            ClientDataHandlerInstance = new ClientDataHandler(logger, ServerInstance, ClientInstance, DatabaseHandlerInstance);
            ServerDataHandlerInstance = new ServerDataHandler(logger, ServerInstance, DatabaseHandlerInstance, ActiveDirectoryHandlerInstance);
        }
    }
}
