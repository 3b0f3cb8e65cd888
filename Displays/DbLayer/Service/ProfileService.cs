/*
 * Creates, finds and deletes profiles, with the unique name as the business key. Save returns the
 * stored profile for that name or adds a new one holding only the name. Reads go straight to the
 * Profiles set, and GetAll orders by ProfileId.
 */
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class ProfileService
    {
        private readonly DbLayerContext context;

        public ProfileService(DbLayerContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Upserts by unique name; the incoming ProfileId may be a client-side id and is not used.
        /// </summary>
        public bool Save(ProfileDto profileDto, out Profile savedProfile)
        {
            savedProfile = GetByProfileUniqueName(profileDto.ProfileUniqueName);
            if (savedProfile == null)
            {
                savedProfile = new Profile { ProfileUniqueName = profileDto.ProfileUniqueName };
                context.Profiles.Add(savedProfile);
            }

            // When the name already exists, nothing is changed, but the save still runs and its
            // result is returned with the stored profile.
            return context.TrySaveChanges();
        }

        public List<Profile> GetAll()
        {
            return context.Profiles.OrderBy(x => x.ProfileId).ToList();
        }

        public Profile GetById(long profileId)
        {
            // Find can return an entity the context already tracks without querying the database.
            return context.Profiles.Find(profileId);
        }

        public Profile GetByProfileUniqueName(string profileUniqueName)
        {
            return context.Profiles.FirstOrDefault(x => x.ProfileUniqueName == profileUniqueName);
        }

        public bool Delete(long profileId)
        {
            var profile = GetById(profileId);
            if (profile == null)
            {
                return false;
            }

            context.Profiles.Remove(profile);
            return context.TrySaveChanges();
        }
    }
}
