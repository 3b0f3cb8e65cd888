/*
 * Reads, upserts and deletes feature values for an owner named by a FeatureValueType and an id.
 * Every write goes through one shared context and ends in TrySaveChanges, so a failed save returns
 * false and clears all tracked entities. Lookups of an existing value go through Find, and new
 * rows come from Add, which only stages a row until that save.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.DbLayer.ModelClasses;
using IXVEVO.Displays.DbLayer.Service.IService;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class FeatureValueService : IFeatureValueService
    {
        private readonly DbLayerContext context;

        public FeatureValueService(DbLayerContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Upserts by FeatureValueId, else by owner and feature (found by FeatureId, else by
        /// FeatureEnum); false for an unknown feature.
        /// </summary>
        public bool Save(FeatureValueDto featureValueDto)
        {
            var featureDto = featureValueDto.Feature;
            // The feature is found by FeatureId when that id is positive, else by FeatureEnum. For
            // example, FeatureId 0 with FeatureEnum 16 looks up the row whose code is 16. A null
            // Feature, or no matching row, returns false with nothing staged.
            var feature = featureDto == null ? null
                : featureDto.FeatureId > 0 ? context.Features.Find(featureDto.FeatureId)
                : context.Features.FirstOrDefault(x => x.FeatureEnum == featureDto.FeatureEnum);
            if (feature == null)
            {
                return false;
            }

            // A FeatureValueId that is zero, negative or unknown falls through to the lookup by
            // owner and feature, and then to a new row.
            var featureValue = featureValueDto.FeatureValueId > 0 ? context.FeatureValues.Find(featureValueDto.FeatureValueId) : null;
            featureValue ??= Find(featureValueDto.Type, featureValueDto.TypeId, feature.FeatureId) ?? Add(featureValueDto.Type, featureValueDto.TypeId, feature);
            // All fields are overwritten, so a value found by id can move to another owner or
            // feature.
            featureValue.Type = featureValueDto.Type;
            featureValue.TypeId = featureValueDto.TypeId;
            featureValue.Feature = feature;
            featureValue.Value = featureValueDto.Value;
            featureValue.StringValue = featureValueDto.StringValue;
            return context.TrySaveChanges();
        }

        public List<FeatureValue> GetFeatureValues(FeatureValueType type, long typeId)
        {
            // Results come ordered by id with Feature loaded; an owner with no values gives an
            // empty list.
            return OwnedBy(type, typeId).ToList();
        }

        public List<FeatureValue> GetFeatureValues(FeatureValueType type, long typeId, int featureEnum)
        {
            // Filters on the feature's code rather than its id, so callers need no FeatureId.
            return OwnedBy(type, typeId).Where(x => x.Feature.FeatureEnum == featureEnum).ToList();
        }

        public bool UpdateFeatureValue(FeatureValueType type, long typeId, long featureId, int value)
        {
            // An unknown featureId returns false before anything is staged; a missing value row is
            // created with this Value and with StringValue left null.
            var featureValue = FindOrAdd(type, typeId, featureId);
            if (featureValue == null)
            {
                return false;
            }

            featureValue.Value = value;
            return context.TrySaveChanges();
        }

        public bool UpdateFeatureValue(FeatureValueType type, long typeId, long featureId, string value)
        {
            // A new row gets this StringValue and keeps Value at 0.
            var featureValue = FindOrAdd(type, typeId, featureId);
            if (featureValue == null)
            {
                return false;
            }

            featureValue.StringValue = value;
            return context.TrySaveChanges();
        }

        public bool Delete(long featureValueId)
        {
            // An id with no row returns false; a failed save also returns false.
            var featureValue = context.FeatureValues.Find(featureValueId);
            if (featureValue == null)
            {
                return false;
            }

            context.FeatureValues.Remove(featureValue);
            return context.TrySaveChanges();
        }

        /// <summary>
        /// Deletes all values of one owner; true when it had none.
        /// </summary>
        public bool DeleteByType(FeatureValueType type, long typeId)
        {
            // The matching rows are loaded and marked one by one in the tracker, then removed by
            // the save.
            context.FeatureValues.RemoveRange(context.FeatureValues.Where(x => x.Type == type && x.TypeId == typeId));
            return context.TrySaveChanges();
        }

        private IQueryable<FeatureValue> OwnedBy(FeatureValueType type, long typeId)
        {
            // Include loads Feature so callers can read its code without another query; ordering
            // by id keeps the results stable between calls.
            return context.FeatureValues.Include(x => x.Feature).Where(x => x.Type == type && x.TypeId == typeId).OrderBy(x => x.FeatureValueId);
        }

        private FeatureValue Find(FeatureValueType type, long typeId, long featureId)
        {
            // Queries the database, not the tracker, so a row added but not yet saved is not seen
            // here.
            return context.FeatureValues.FirstOrDefault(x => x.Type == type && x.TypeId == typeId && x.Feature.FeatureId == featureId);
        }

        private FeatureValue Add(FeatureValueType type, long typeId, Feature feature)
        {
            var featureValue = new FeatureValue { Type = type, TypeId = typeId, Feature = feature };
            // Only stages the row; it reaches the database on the next save.
            context.FeatureValues.Add(featureValue);
            return featureValue;
        }

        private FeatureValue FindOrAdd(FeatureValueType type, long typeId, long featureId)
        {
            // Find checks tracked entities before it queries; a null feature makes both
            // UpdateFeatureValue overloads return false.
            var feature = context.Features.Find(featureId);
            return feature == null ? null : Find(type, typeId, featureId) ?? Add(type, typeId, feature);
        }
    }
}
