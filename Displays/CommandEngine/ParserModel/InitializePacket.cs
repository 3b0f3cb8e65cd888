namespace IXVEVO.Displays.CommandEngine.ParserModel
{
    /// <summary>
    /// Opens a link; UserName is the user logged on at a host, empty from the agent itself.
    /// </summary>
    public class InitializePacket
    {
        public string HostName { get; set; }
        public string IpAddress { get; set; }
        public string UserName { get; set; }
    }
}
