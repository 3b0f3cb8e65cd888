/*
 * Keeps two kinds of users in one Users set, told apart by IsWebUser. Web users are stored with a
 * password hash and checked against it; host users have their AD group links replaced on each
 * save. Read methods go through Users(), which loads preferences and AD groups and orders by
 * UserId, while write lookups use the plain set. Groups are shared rows, found or created by
 * unique name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class UserService
    {
        private readonly DbLayerContext context;

        public UserService(DbLayerContext context)
        {
            this.context = context;
        }

        public User GetWebUserByUserName(string userName)
        {
            return Users().FirstOrDefault(x => x.IsWebUser && x.UserName == userName);
        }

        /// <summary>
        /// Makes the given groups the user's groups, adding the user (not a web user) and any
        /// group that is missing; groups are known by their unique name.
        /// </summary>
        public bool SaveHostUserByUserName(string userName, List<AdGroup> adGroups)
        {
            // This lookup ignores IsWebUser, so a web user with the same name is reused and keeps
            // IsWebUser set.
            var user = Users().FirstOrDefault(x => x.UserName == userName);
            if (user == null)
            {
                user = new User { UserName = userName, IsWebUser = false };
                context.Users.Add(user);
            }

            // Starting from an empty list means a group left out of adGroups is dropped from the
            // user, and an empty adGroups leaves the user with none.
            user.AdGroups = new List<AdGroup>();
            foreach (var adGroup in adGroups)
            {
                var storedGroup = context.AdGroups.FirstOrDefault(x => x.GroupUniqueName == adGroup.GroupUniqueName);
                if (storedGroup == null)
                {
                    storedGroup = new AdGroup { GroupUniqueName = adGroup.GroupUniqueName };
                    context.AdGroups.Add(storedGroup);
                }

                // The friendly name and description of a stored group are overwritten with the
                // incoming values on every save.
                storedGroup.GroupFriendlyName = adGroup.GroupFriendlyName;
                storedGroup.GroupDescription = adGroup.GroupDescription;
                user.AdGroups.Add(storedGroup);
            }

            return context.TrySaveChanges();
        }

        public List<User> GetAllActiveDirectoryUsers()
        {
            return Users().Where(x => !x.IsWebUser).ToList();
        }

        /// <summary>
        /// Upserts the web user by name with its password hash.
        /// </summary>
        public bool SaveOrUpdateWebUser(User user)
        {
            var storedUser = context.Users.FirstOrDefault(x => x.UserName == user.UserName);
            if (storedUser == null)
            {
                storedUser = new User { UserName = user.UserName };
                context.Users.Add(storedUser);
            }

            // Setting this on a found row turns an existing host user of that name into a web
            // user.
            storedUser.IsWebUser = true;
            storedUser.Password = user.Password;
            return context.TrySaveChanges();
        }

        public bool DeleteWebUserByUsername(string userName)
        {
            var user = context.Users.FirstOrDefault(x => x.IsWebUser && x.UserName == userName);
            if (user == null)
            {
                return false;
            }

            context.Users.Remove(user);
            return context.TrySaveChanges();
        }

        public List<User> GetAllWebUser()
        {
            return Users().Where(x => x.IsWebUser).ToList();
        }

        /// <summary>
        /// True for a web user whose stored hash equals the given one.
        /// </summary>
        public bool ValidateWebUserCredential(string userName, string hashPassword)
        {
            // The comparison is on the stored hash, so the caller passes the password already
            // hashed; a non-web user with that name never validates.
            return context.Users.Any(x => x.IsWebUser && x.UserName == userName && x.Password == hashPassword);
        }

        private IQueryable<User> Users()
        {
            return context.Users.Include(x => x.UserPreference).Include(x => x.AdGroups).OrderBy(x => x.UserId);
        }
    }
}
