/*
 * Carries a login result: the user, whether the credentials matched, and a status message.
 */
namespace IXVEVO.Displays.CommandEngine.DTO.Login
{
    public class LoginStatusDto
    {
        public UserDto User { get; set; }
        public bool IsValidCredentials { get; set; }
        public string StatusMessage { get; set; }
    }
}
