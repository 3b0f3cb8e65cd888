/*
 * Carries a host PC's stored id, its machine name, and the server name and IP stored with it.
 */
namespace IXVEVO.Displays.CommandEngine.DTO
{
    public class HostPcDto
    {
        public long HostPcId { get; set; }
        public string MachineName { get; set; }
        public string ServerName { get; set; }
        public string ServerIp { get; set; }
    }
}
