/*
 * Carries only the name of a host, for a message packet.
 */
namespace IXVEVO.Displays.CommandEngine.ParserModel
{
    public class MessagePacket
    {
        public string HostName { get; set; }
    }
}
