/*
 * Starts the agent's pieces in order. It builds the logger from settings, initializes IoCContainer
 * with that logger and prepares the database. It then launches two threads: one starts the host
 * listener and polls its clients, and the other connects to the web server and polls that link.
 * The static ApplicationStarted flag is shared with the console loop and the polls, and stopping
 * the service only clears it.
 */
using System;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using IXVEVO.Displays.Log;
using IXVEVO.Landarex.Server.Agent.Properties;

namespace IXVEVO.Landarex.Server.Agent
{
    /// <summary>
    /// The agent as a service: starting it opens the log, creates the parts, prepares the
    /// database, starts the host listener and connects to the web server.
    /// </summary>
    public class ServiceController : ServiceBase
    {
        /// <summary>
        /// The socket loops run while this is true.
        /// </summary>
        public static bool ApplicationStarted { get; set; }

        /// <summary>
        /// Read once when the type is first used, so a later change of host name is not seen.
        /// </summary>
        public static string MachineHostName { get; } = Dns.GetHostName();

        /// <summary>
        /// The first IPv4 address of this host.
        /// </summary>
        public static string MachineIpAddress { get; } = Dns.GetHostAddresses(MachineHostName)
            .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork)?.ToString();

        public static void StartAgent()
        {
            ApplicationStarted = true;
            // An empty LogPath falls back to a folder under ProgramData; if that variable is
            // unset, the path becomes relative to the working directory.
            var logPath = string.IsNullOrEmpty(Settings.Default.LogPath)
                ? Path.Combine(Environment.GetEnvironmentVariable(Constants.ProgramData) ?? string.Empty, Constants.HpFolderName, Constants.LogPath)
                : Settings.Default.LogPath;
            // A level name that fails to parse leaves logLevel at default(EventLevel), which is
            // LogAlways.
            Enum.TryParse(Settings.Default.LogLevel, out EventLevel logLevel);
            var logger = new Logger(Path.Combine(logPath, Constants.LogFileName), logLevel, Settings.Default.EnableLogging);
            logger.WriteLog(EventLevel.Informational, "ServiceController::StartAgent - Starting".PadLeft(Constants.LogHeaderPadLeftValue, '-'));

            IoCContainer.Initialize(logger);
            // Runs before either thread starts, so no packet handler reaches an unprepared
            // database.
            IoCContainer.DatabaseHandlerInstance.InitDatabase();
            new Thread(() =>
            {
                // The listener address is the server address, a slash, the instance name and a
                // trailing slash: settings A and B give A/B/.
                IoCContainer.ServerInstance.StartServer(Settings.Default.ServerAddress + "/" + Settings.Default.HostListenerInstanceName + "/").Wait();
                IoCContainer.ServerInstance.ClientBufferPoll();
            }).Start();
            new Thread(() =>
            {
                IoCContainer.ClientInstance.Connect(Settings.Default.WebListenerInstanceName).Wait();
                IoCContainer.ClientInstance.ConnectionPoll();
            }).Start();
        }

        protected override void OnStart(string[] args)
        {
            StartAgent();
        }

        protected override void OnStop()
        {
            ApplicationStarted = false;
        }
    }
}
