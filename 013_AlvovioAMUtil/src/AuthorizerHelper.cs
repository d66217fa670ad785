using System.Security.Principal;
using System.ServiceModel;
using RAM.IntegrationServices.Interfaces.Exceptions;

namespace Alvovio.AM.Util
{
    /// <summary>
    /// Who the caller is and what role they have. Administrators and power users are the members
    /// of the Windows groups RAM_Administrators and RAM_PowerUsers, as the integration services
    /// decide it.
    /// </summary>
    public static class AuthorizerHelper
    {
        public const string AdministratorsGroup = "RAM_Administrators";
        public const string PowerUsersGroup = "RAM_PowerUsers";

        /// <summary>The Windows identity of the service call being served, else of this thread's user.</summary>
        public static WindowsIdentity GetCurrentUserIdentity()
        {
            ServiceSecurityContext context = ServiceSecurityContext.Current;
            if (context != null && context.WindowsIdentity != null)
            {
                return context.WindowsIdentity;
            }
            return WindowsIdentity.GetCurrent();
        }

        public static bool IsAdminOrPowerUser()
        {
            var principal = new WindowsPrincipal(GetCurrentUserIdentity());
            return principal.IsInRole(AdministratorsGroup) || principal.IsInRole(PowerUsersGroup);
        }

        public static void ValidateAdminOrPowerUser()
        {
            if (!IsAdminOrPowerUser())
            {
                Logger.Instance.Error("User {0} is neither an administrator nor a power user.", GetCurrentUserIdentity().Name);
                throw new AccessDeniedException();
            }
        }

        /// <summary>Refuses a caller whose SID is not the one given.</summary>
        public static void ValidateCurrentUser(string userSid)
        {
            if (GetCurrentUserIdentity().User.Value != userSid)
            {
                Logger.Instance.Error("The current user is not the user {0}.", userSid);
                throw new AccessDeniedException();
            }
        }
    }
}
