/*
 * Carries a profile's stored id and its unique name.
 */
namespace IXVEVO.Displays.CommandEngine.DTO
{
    public class ProfileDto
    {
        public long ProfileId { get; set; }
        public string ProfileUniqueName { get; set; }
    }
}
