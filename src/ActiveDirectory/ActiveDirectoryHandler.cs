/*
 * Looks up a user in the current domain and returns that user's groups as AdGroup records, each
 * holding the group's distinguished name, name and description. It never throws to the caller: an
 * unknown user gives an empty list and a warning log. Any directory exception is logged, and
 * whatever groups were gathered before the failure are still returned.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using IXVEVO.Displays.DbLayer.ModelClasses;
using IXVEVO.Displays.Log;

namespace IXVEVO.Landarex.Server.Agent.ActiveDirectory
{
    public class ActiveDirectoryHandler: IActiveDirectoryHandler
    {
        private readonly ILogger logger;

        public ActiveDirectoryHandler(ILogger logger)
        {
            this.logger = logger;
        }

        public List<AdGroup> GetGroupPrincipals(string userName)
        {
            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "ActiveDirectoryHandler::GetGroupPrincipals - Start");

            var adGroupList = new List<AdGroup>();
            try
            {
                using PrincipalContext principalContext = new PrincipalContext(ContextType.Domain);
                using UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(principalContext, userName);
                // FindByIdentity returns null when no principal matches; that path skips straight
                // to the end with an empty list.
                if (userPrincipal != null)
                {
                    using var groups = userPrincipal.GetGroups();
                    foreach (var group in groups)
                    {
                        // Each principal yielded by GetGroups is disposed at the end of its
                        // iteration, including any that fail the GroupPrincipal test below.
                        using var groupToRelease = group;
                        if (group is GroupPrincipal principal)
                        {
                            var adGroup = new AdGroup
                            {
                                GroupUniqueName = principal.DistinguishedName,
                                GroupFriendlyName = principal.Name,
                                GroupDescription = principal.Description
                            };
                            adGroupList.Add(adGroup);
                        }
                    }

                }
                else
                {
                    logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Warning,
                        "ActiveDirectoryHandler::GetGroupPrincipals - User not found in Active Directory, User Name : " +
                        userName);
                }
            }
            catch (Exception e)
            {
                // A failure partway through the enumeration leaves earlier groups in adGroupList,
                // so the result can be partial, not only empty.
                logger.LogException(e);
            }

            logger.WriteLog(System.Diagnostics.Tracing.EventLevel.Verbose,
                "ActiveDirectoryHandler::GetGroupPrincipals - End");
            return adGroupList;
        }
    }
}
