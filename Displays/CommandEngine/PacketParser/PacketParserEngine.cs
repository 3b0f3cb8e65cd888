/*
 * Gathers every payload kind a packet can carry into one object: data requests and results,
 * commands and their per-monitor status, initialization, acknowledgements, messages, VCP command
 * notices, and theft-deterrent requests and their status.
 */
using IXVEVO.Displays.CommandEngine.ParserModel;

namespace IXVEVO.Displays.CommandEngine.PacketParser
{
    /// <summary>
    /// The payload of most packets: one of its members is set.
    /// </summary>
    public class PacketParserEngine
    {
        public DataRequest DataRequest { get; set; }
        public DataResult DataResult { get; set; }
        public CommandPacket CommandPacket { get; set; }
        public InitializePacket InitializePacket { get; set; }
        public AckResponse AckResponse { get; set; }
        public TheftDeterrentPacket TheftDeterrent { get; set; }
        public MessagePacket MessagePacket { get; set; }
        public VcpCommandPacket VcpCommandPacket { get; set; }
        public CommandStatusPacket CommandStatus { get; set; }
        public TheftDeterrentStatusPacket TheftDeterrentStatus { get; set; }
    }
}
