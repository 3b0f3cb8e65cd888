/*
 * Carries only a host name, for a theft-deterrent packet.
 */
namespace IXVEVO.Displays.CommandEngine.ParserModel
{
    public class TheftDeterrentPacket
    {
        public string HostName { get; set; }
    }
}
