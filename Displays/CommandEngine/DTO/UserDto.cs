using System.Collections.Generic;

namespace IXVEVO.Displays.CommandEngine.DTO
{
    /// <summary>
    /// A user; Password is a hash, stored and compared as given, and AdGroups holds the group names.
    /// </summary>
    public class UserDto
    {
        public long UserId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsWebUser { get; set; }
        public List<string> AdGroups { get; set; }
    }
}
