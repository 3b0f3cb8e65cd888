/*
 * Names one host and the serial numbers of those of its monitors that a file goes to.
 */
using System.Collections.Generic;

namespace IXVEVO.Displays.CommandEngine.PacketParser
{
    public class FileHost
    {
        public string HostName { get; set; }
        public List<string> MonitorSerialNumbers { get; set; }
    }
}
