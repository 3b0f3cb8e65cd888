using IXVEVO.Displays.CommandEngine.DTO;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// A monitor feature; FeatureEnum is its VCP code.
    /// </summary>
    public class Feature
    {
        public long FeatureId { get; set; }
        public int FeatureEnum { get; set; }

        public FeatureDto GetDtoInstance()
        {
            return new FeatureDto { FeatureId = FeatureId, FeatureEnum = FeatureEnum };
        }
    }
}
