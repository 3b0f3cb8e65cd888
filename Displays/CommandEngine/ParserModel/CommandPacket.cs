/*
 * Lists the serial numbers of the target monitors of one host and the commands for them; GetSet
 * gives the direction. The constructor starts both lists empty, so callers can add to them at
 * once. ClearMonitors empties only the serial numbers and keeps the commands.
 */
using System.Collections.Generic;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.ParserModel
{
    /// <summary>
    /// Commands for the given monitors of one host.
    /// </summary>
    public class CommandPacket
    {
        public CommandPacket()
        {
            MonitorSerialNumbers = new List<string>();
            Commands = new List<Command>();
        }

        public string HostName { get; set; }
        public GetSet GetSet { get; set; }
        public List<string> MonitorSerialNumbers { get; set; }
        public List<Command> Commands { get; set; }

        public void ClearMonitors()
        {
            MonitorSerialNumbers.Clear();
        }
    }
}
