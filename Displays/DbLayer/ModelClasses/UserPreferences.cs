/*
 * Stores one named preference of a user. The dto names the user by UserName, which is taken only
 * when User was loaded and is null otherwise.
 */
using IXVEVO.Displays.CommandEngine.DTO;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    public class UserPreferences
    {
        public long UserPreferencesId { get; set; }
        public User User { get; set; }
        public string PreferenceName { get; set; }
        public string PreferenceValue { get; set; }

        public UserPreferencesDto GetDtoInstance()
        {
            return new UserPreferencesDto { UserName = User?.UserName, PreferenceName = PreferenceName, PreferenceValue = PreferenceValue };
        }
    }
}
