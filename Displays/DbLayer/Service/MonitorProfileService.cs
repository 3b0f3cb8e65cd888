/*
 * Keeps a profile link for each monitor in the MonitorProfiles set. Saving reuses the monitor's
 * stored link and replaces its profile, or adds a new link. Deleting removes every link that
 * points at a profile. Both write paths return the context's save result.
 */
using System.Linq;
using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class MonitorProfileService
    {
        private readonly DbLayerContext context;

        public MonitorProfileService(DbLayerContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Makes the link's profile the monitor's profile; false when either end is missing.
        /// </summary>
        public bool Save(MonitorProfile monitorProfile)
        {
            if (monitorProfile.Monitor == null || monitorProfile.Profile == null)
            {
                return false;
            }

            // Matched on MonitorId only, so a monitor that already has a link gets its profile
            // swapped instead of a second link.
            var storedLink = context.MonitorProfiles.FirstOrDefault(x => x.Monitor.MonitorId == monitorProfile.Monitor.MonitorId);
            if (storedLink == null)
            {
                // The new link takes the incoming Monitor object, not the incoming link itself;
                // the shared step below sets its Profile.
                storedLink = new MonitorProfile { Monitor = monitorProfile.Monitor };
                context.MonitorProfiles.Add(storedLink);
            }

            storedLink.Profile = monitorProfile.Profile;
            return context.TrySaveChanges();
        }

        /// <summary>
        /// Deletes the profile's links; true when it had none.
        /// </summary>
        public bool DeleteByProfile(long profileId)
        {
            context.MonitorProfiles.RemoveRange(context.MonitorProfiles.Where(x => x.Profile.ProfileId == profileId));
            return context.TrySaveChanges();
        }
    }
}
