/*
 * Carries one named preference value of a user, keyed by user name rather than by id.
 */
namespace IXVEVO.Displays.CommandEngine.DTO
{
    public class UserPreferencesDto
    {
        public string UserName { get; set; }
        public string PreferenceName { get; set; }
        public string PreferenceValue { get; set; }
    }
}
