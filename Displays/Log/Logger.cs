using System;
using System.Diagnostics.Tracing;
using System.IO;

namespace IXVEVO.Displays.Log
{
    /// <summary>
    /// Appends "time level message" lines to one file. A lower EventLevel number is more severe,
    /// so a line is written when its level is at or below the configured number.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly object writeLock = new object();
        private readonly string logFilePath;
        private readonly EventLevel logLevel;
        private readonly bool isEnabled;

        public Logger(string logFilePath, EventLevel logLevel, bool isEnabled)
        {
            this.logFilePath = logFilePath;
            this.logLevel = logLevel;
            this.isEnabled = isEnabled;
        }

        public void WriteLog(EventLevel level, string message)
        {
            if (!isEnabled || level > logLevel)
            {
                return;
            }

            lock (writeLock)
            {
                var folder = Path.GetDirectoryName(logFilePath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                File.AppendAllText(logFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }

        public void LogException(Exception e)
        {
            WriteLog(EventLevel.Error, e.ToString());
        }
    }
}
