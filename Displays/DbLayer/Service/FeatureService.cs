/*
 * Looks up a Feature by its integer code in the context it is given, and returns the first match
 * or null when no row has that code.
 */
using System.Linq;
using IXVEVO.Displays.DbLayer.ModelClasses;
using IXVEVO.Displays.DbLayer.Service.IService;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class FeatureService : IFeatureService
    {
        private readonly DbLayerContext context;

        public FeatureService(DbLayerContext context)
        {
            this.context = context;
        }

        public Feature GetByFeatureEnum(int featureEnum)
        {
            return context.Features.FirstOrDefault(feature => feature.FeatureEnum == featureEnum);
        }
    }
}
