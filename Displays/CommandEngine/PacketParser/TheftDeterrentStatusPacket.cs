/*
 * Reports the theft-deterrent action for one monitor, which is named by both its stored id and its
 * serial number.
 */
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.PacketParser
{
    public class TheftDeterrentStatusPacket
    {
        public long MonitorId { get; set; }
        public string MonitorSerialNumber { get; set; }
        public TheftDeterrentAction TheftDeterrentAction { get; set; }
    }
}
