using System.DirectoryServices;
using RAMServices.Definitions;
using System.Security.Principal;
using Core;

namespace RAM.IntegrationServices.Common
{
    /// <summary>
    /// Role checks for a Windows identity. Each check asks the token for the current level again,
    /// and the levels are matched exactly, so an admin is not counted as a power user.
    /// </summary>
    public class Authorizer
    {
        private InternalToken _token;

        /// <summary>
        /// Constructor for Authorizer class
        /// </summary>
        /// <param name="identity"></param>
        public Authorizer(WindowsIdentity identity)
        {
            this._token = new InternalToken(identity);
        }

        /// <summary>
        /// verifies whether logged user is an admin user
        /// </summary>
        /// <returns></returns>
        public bool IsAdminUser()
        {
            UserPermissions usersRoleLevel = this._token.GetCurrentUsersLevel();
            return (usersRoleLevel == UserPermissions.Admin);
        }

        /// <summary>
        /// verifies whether logged user is an power user
        /// </summary>
        /// <returns></returns>
        public bool IsPowerUser()
        {
            UserPermissions usersRoleLevel = this._token.GetCurrentUsersLevel();
            return (usersRoleLevel == UserPermissions.PowerUser);
        }
    }
}
