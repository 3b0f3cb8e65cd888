using System.Collections.Generic;
using IXVEVO.Displays.CommandEngine.ParserModel;

namespace IXVEVO.Displays.CommandEngine.PacketParser
{
    /// <summary>
    /// A host's answer to a CommandPacket for one monitor.
    /// </summary>
    public class CommandStatusPacket
    {
        public long MonitorId { get; set; }
        public string MonitorSerialNumber { get; set; }
        public List<Command> Commands { get; set; }
    }
}
