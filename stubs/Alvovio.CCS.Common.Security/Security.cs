// Stand-in for the maker's impersonation helpers (Alvovio.CCS.Common.Security). Signing in as
// another Windows account is a host this machine lacks: this plain stand-in logs the scope and
// runs its body as the current user.
using System;
using System.Diagnostics;
using System.Security;

namespace Alvovio.CCS.Common.Security
{
    public sealed class ImpersonateUserScope : IDisposable
    {
        public ImpersonateUserScope(string userName, SecureString password)
        {
            Trace.WriteLine("Impersonation of " + userName + " is not available here; running as the current user.");
        }

        public void Dispose()
        {
        }
    }

    public static class SecurityHelper
    {
        public static SecureString CreateSecureString(string text)
        {
            var secure = new SecureString();
            foreach (char c in text ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }
    }
}
