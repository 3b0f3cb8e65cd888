using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.DbLayer.Service.IService
{
    public interface IFeatureValueService
    {
        /// <summary>
        /// Sets the owner's value of the feature, adding it when missing.
        /// </summary>
        bool UpdateFeatureValue(FeatureValueType type, long typeId, long featureId, int value);
        bool UpdateFeatureValue(FeatureValueType type, long typeId, long featureId, string value);
    }
}
