// Stand-in for System.DirectoryServices.AccountManagement: no domain is reachable here (and the
// package works only on Windows), so group memberships are read from DirectoryMemberships.txt
// beside this assembly, one line per membership: user;group distinguished name;group name;description.
// Only what the agent's ActiveDirectoryHandler calls is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
        {
            ContextType = contextType;
        }

        public ContextType ContextType { get; }

        /// <summary>
        /// Holds no connection here, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class Principal : IDisposable
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string DistinguishedName { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The principals a search found; it holds no searcher here.
    /// </summary>
    public class PrincipalSearchResult<T> : List<T>, IDisposable
    {
        public PrincipalSearchResult(IEnumerable<T> principals) : base(principals)
        {
        }

        public void Dispose()
        {
        }
    }

    public class GroupPrincipal : Principal
    {
    }

    public class UserPrincipal : Principal
    {
        private List<Principal> groups;

        /// <summary>
        /// Returns null for a user with no membership in the data file.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            var groups = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "DirectoryMemberships.txt"))
                .Where(line => !line.StartsWith("#") && line.Contains(';'))
                .Select(line => line.Split(';'))
                .Where(fields => string.Equals(fields[0], identityValue, StringComparison.OrdinalIgnoreCase))
                .Select(fields => (Principal)new GroupPrincipal { DistinguishedName = fields[1], Name = fields[2], Description = fields[3] })
                .ToList();
            return groups.Any() ? new UserPrincipal { Name = identityValue, groups = groups } : null;
        }

        public PrincipalSearchResult<Principal> GetGroups()
        {
            return new PrincipalSearchResult<Principal>(groups);
        }
    }
}
