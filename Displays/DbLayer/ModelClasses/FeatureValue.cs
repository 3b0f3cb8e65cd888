using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// The value of one feature for a monitor or a profile: Type names the owner kind and TypeId
    /// its id.
    /// </summary>
    public class FeatureValue
    {
        public long FeatureValueId { get; set; }
        public FeatureValueType Type { get; set; }
        public long TypeId { get; set; }
        public Feature Feature { get; set; }
        public int Value { get; set; }
        public string StringValue { get; set; }

        public FeatureValueDto GetDtoInstance()
        {
            return new FeatureValueDto
            {
                FeatureValueId = FeatureValueId,
                Type = Type,
                TypeId = TypeId,
                Feature = Feature?.GetDtoInstance(),
                Value = Value,
                StringValue = StringValue,
                IsValid = true
            };
        }
    }
}
