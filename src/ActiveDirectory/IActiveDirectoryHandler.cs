/*
 * Contract for fetching a user's directory groups by user name.
 */
using System.Collections.Generic;
using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Landarex.Server.Agent.ActiveDirectory
{
    public interface IActiveDirectoryHandler
    {
        List<AdGroup> GetGroupPrincipals(string userName);
    }
}
