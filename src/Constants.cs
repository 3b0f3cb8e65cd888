/*
 * Shared names and numbers for the agent. The two connection poll delays are Thread.Sleep
 * arguments in WebSocketClient.ConnectionPoll, so they are milliseconds: 10000 after stopping a
 * running receive thread and 100000 after an exception.
 */
namespace IXVEVO.Landarex.Server.Agent
{
    internal static class Constants
    {
        internal const string LogFileName = "IXVEVO Display Manager Service.log";
        internal const string LogPath = "IXVEVO Display Manager Service";
        internal const int PartialMonitorFetchCount = 100;
        internal const string Http = "http";
        internal const string Https = "https";

        internal const int ConnectionPollNormalTimeDelay = 10000;
        internal const int ConnectionPollExceptionTimeDelay = 100000;

        internal const int MinusOne = -1;
        internal const int Zero = 0;
        internal const int One = 1;
        internal const int NonServiceAppLoopDelay = 100;
        internal const int LogHeaderPadLeftValue = 80;

        internal const int ErrorCode400 = 400;
        internal const int ClientConnectionStatusPollInterval = 100000;

        internal const string ProgramData = "ProgramData";
        internal const string HpFolderName = "IXVEVO";
        public const string LogRegPath = @"SOFTWARE\IXVEVO";
        public const string Displays = "Displays";
        public const string LogLevel = "LogLevel";
    }
}
