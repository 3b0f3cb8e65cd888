/*
 * Handles per-user name/value preferences. A new user gets a copy of the default list bound to
 * them, which Save adds in bulk. SaveOrUpdate changes one preference of a user found by user name.
 * GetByUsername lists a user's preferences with the user loaded, in UserPreferencesId order.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class UserPreferencesService
    {
        /// <summary>
        /// The preferences a user starts with.
        /// </summary>
        private static readonly Dictionary<string, string> DefaultPreferences = new Dictionary<string, string>
        {
            { "Language", "en-US" },
            { "PageSize", "100" }
        };

        private readonly DbLayerContext context;

        public UserPreferencesService(DbLayerContext context)
        {
            this.context = context;
        }

        public List<UserPreferences> GetDefaultUserPreferences(User user)
        {
            // Each call builds new, unsaved entities that callers can pass to Save; with the two
            // defaults, this gives a Language row and a PageSize row.
            return DefaultPreferences.Select(x => new UserPreferences { User = user, PreferenceName = x.Key, PreferenceValue = x.Value }).ToList();
        }

        public bool Save(List<UserPreferences> userPreferences)
        {
            // AddRange adds every entry as new, with no check for a stored preference with the
            // same user and name.
            context.UserPreferences.AddRange(userPreferences);
            return context.TrySaveChanges();
        }

        /// <summary>
        /// Upserts the preference by user and name; false for an unknown user.
        /// </summary>
        public bool SaveOrUpdate(UserPreferencesDto userPreferencesDto)
        {
            var user = context.Users.FirstOrDefault(x => x.UserName == userPreferencesDto.UserName);
            if (user == null)
            {
                return false;
            }

            // Matched on the user's id and the preference name, so an existing row for that name
            // is changed instead of a second row being added.
            var preference = context.UserPreferences.FirstOrDefault(x => x.User.UserId == user.UserId && x.PreferenceName == userPreferencesDto.PreferenceName);
            if (preference == null)
            {
                preference = new UserPreferences { User = user, PreferenceName = userPreferencesDto.PreferenceName };
                context.UserPreferences.Add(preference);
            }

            preference.PreferenceValue = userPreferencesDto.PreferenceValue;
            return context.TrySaveChanges();
        }

        public List<UserPreferences> GetByUsername(string userName)
        {
            return context.UserPreferences.Include(x => x.User).Where(x => x.User.UserName == userName).OrderBy(x => x.UserPreferencesId).ToList();
        }
    }
}
