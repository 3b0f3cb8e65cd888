using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.CommandEngine.DTO
{
    /// <summary>
    /// A feature value owned by a monitor or a profile: Type names the owner kind and TypeId its id.
    /// </summary>
    public class FeatureValueDto
    {
        public long FeatureValueId { get; set; }
        public FeatureValueType Type { get; set; }
        public long TypeId { get; set; }
        public FeatureDto Feature { get; set; }
        public int Value { get; set; }
        public string StringValue { get; set; }
        public bool IsValid { get; set; }
    }
}
