/*
 * Stores a user and converts it to and from UserDto. Building from a dto leaves AdGroups and
 * UserPreference unset. GetDtoInstance turns the loaded groups into their friendly names.
 */
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Displays.CommandEngine.DTO;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// A web user (IsWebUser, with a password hash) or a directory user seen at a host, with its
    /// directory groups.
    /// </summary>
    public class User
    {
        public long UserId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsWebUser { get; set; }
        public List<UserPreferences> UserPreference { get; set; }
        public List<AdGroup> AdGroups { get; set; }

        public User()
        {
        }

        public User(UserDto userDto)
        {
            UserId = userDto.UserId;
            UserName = userDto.UserName;
            Password = userDto.Password;
            IsWebUser = userDto.IsWebUser;
        }

        public UserDto GetDtoInstance()
        {
            // AdGroups is null in the dto when the groups were not loaded, and empty when they
            // were loaded with none; the password hash goes out unchanged.
            return new UserDto
            {
                UserId = UserId,
                UserName = UserName,
                Password = Password,
                IsWebUser = IsWebUser,
                AdGroups = AdGroups?.Select(adGroup => adGroup.GroupFriendlyName).ToList()
            };
        }
    }
}
