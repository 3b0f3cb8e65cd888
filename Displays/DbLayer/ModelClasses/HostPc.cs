using System.Collections.Generic;
using IXVEVO.Displays.CommandEngine.DTO;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// A host PC, known by its machine name, and the agent (ServerName, ServerIp) that saw it.
    /// </summary>
    public class HostPc
    {
        public long HostPcId { get; set; }
        public string MachineName { get; set; }
        public string ServerName { get; set; }
        public string ServerIp { get; set; }
        public List<Monitor> Monitors { get; set; }

        public HostPcDto GetDtoInstance()
        {
            return new HostPcDto { HostPcId = HostPcId, MachineName = MachineName, ServerName = ServerName, ServerIp = ServerIp };
        }
    }
}
