using System.ServiceProcess;
using System.Threading;
using IXVEVO.Landarex.Server.Agent.Properties;

namespace IXVEVO.Landarex.Server.Agent
{
    public static class Program
    {
        /// <summary>
        /// Runs as a Windows service when IsServiceMode is set, else as a console program.
        /// </summary>
        public static void Main()
        {
            if (Settings.Default.IsServiceMode)
            {
                ServiceBase.Run(new ServiceController());
                return;
            }

            // ServiceBase can be created on Windows alone, so the console mode starts without one.
            ServiceController.StartAgent();
            while (ServiceController.ApplicationStarted)
            {
                Thread.Sleep(Constants.NonServiceAppLoopDelay);
            }
        }
    }
}
