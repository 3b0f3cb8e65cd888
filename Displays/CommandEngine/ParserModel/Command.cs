using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.ParserModel
{
    /// <summary>
    /// One VCP command; a host returns it with its CommandStatus set.
    /// </summary>
    public class Command
    {
        public ushort CommandId { get; set; }
        public uint Value { get; set; }
        public string StringValue { get; set; }
        public FeatureType FeatureType { get; set; }
        public CommandStatus CommandStatus { get; set; }
    }
}
