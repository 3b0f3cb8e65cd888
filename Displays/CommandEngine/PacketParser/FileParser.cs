using System.Collections.Generic;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.PacketParser
{
    /// <summary>
    /// A file sent to hosts; the agent relays one copy to each host with that host alone in Hosts.
    /// </summary>
    public class FileParser
    {
        public FileParser()
        {
            Hosts = new List<FileHost>();
        }

        public FileContent FileContent { get; set; }
        public List<FileHost> Hosts { get; set; }

        /// <summary>
        /// Copies everything but the hosts, and starts an empty host list.
        /// </summary>
        public FileParser(FileParser other) : this()
        {
            FileContent = other.FileContent;
        }
    }
}
