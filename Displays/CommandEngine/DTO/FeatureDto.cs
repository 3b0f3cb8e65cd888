/*
 * Carries a feature's stored id and its integer feature code.
 */
namespace IXVEVO.Displays.CommandEngine.DTO
{
    public class FeatureDto
    {
        public long FeatureId { get; set; }
        public int FeatureEnum { get; set; }
    }
}
