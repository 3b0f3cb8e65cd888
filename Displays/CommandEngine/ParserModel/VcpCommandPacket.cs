/*
 * Carries only a host name, for a VCP command packet.
 */
namespace IXVEVO.Displays.CommandEngine.ParserModel
{
    public class VcpCommandPacket
    {
        public string HostName { get; set; }
    }
}
