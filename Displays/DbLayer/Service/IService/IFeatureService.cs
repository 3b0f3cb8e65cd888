using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Displays.DbLayer.Service.IService
{
    public interface IFeatureService
    {
        /// <summary>
        /// Returns null when no feature has that VCP code.
        /// </summary>
        Feature GetByFeatureEnum(int featureEnum);
    }
}
