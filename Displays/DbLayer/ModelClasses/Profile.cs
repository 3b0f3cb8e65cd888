/*
 * Stores a profile under its unique name and converts it to a ProfileDto with the same id and
 * name.
 */
using IXVEVO.Displays.CommandEngine.DTO;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    public class Profile
    {
        public long ProfileId { get; set; }
        public string ProfileUniqueName { get; set; }

        public ProfileDto GetDtoInstance()
        {
            return new ProfileDto { ProfileId = ProfileId, ProfileUniqueName = ProfileUniqueName };
        }
    }
}
