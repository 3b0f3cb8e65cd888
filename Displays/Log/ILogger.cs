using System;
using System.Diagnostics.Tracing;

namespace IXVEVO.Displays.Log
{
    /// <summary>
    /// Writes the service's log lines.
    /// </summary>
    public interface ILogger
    {
        void WriteLog(EventLevel level, string message);
        void LogException(Exception e);
    }
}
