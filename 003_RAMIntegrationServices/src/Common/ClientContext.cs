/*
 * Impersonates the WCF caller's Windows identity for the lifetime of a ClientContext and reverts
 * it on Dispose, so it is meant to wrap work in a using block. When there is no security context
 * or no Windows identity, it throws by default. With a non-throwing DefaultErrorBehavior it
 * instead does nothing, and Dispose then has nothing to undo.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;

namespace RAM.IntegrationServices.Common
{
    public class ClientContext : IDisposable
    {
        /// <summary>
        /// Stays null when no impersonation was started; Dispose checks for that.
        /// </summary>
        private WindowsImpersonationContext _impersonationContext;

        public ClientContext(ServiceSecurityContext currentContext, DefaultErrorBehavior behavior = DefaultErrorBehavior.ThrowErrorIfNoContext)
        {
            if (currentContext == null)
            {
                if (behavior == DefaultErrorBehavior.ThrowErrorIfNoContext)
                {
                    throw new ApplicationException("No context available");
                }
                else
                {
                    return;
                }
            }
            try
            {
                WindowsIdentity windowsIdentity = currentContext.WindowsIdentity;
                if (windowsIdentity == null)
                {
                    if (behavior == DefaultErrorBehavior.ThrowErrorIfNoContext)
                    {
                        throw new ApplicationException("Windows identity is not specified");
                    }
                    else
                    {
                        return;
                    }
                }
                _impersonationContext = windowsIdentity.Impersonate();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public void Dispose()
        {
            if (_impersonationContext != null)
            {
                _impersonationContext.Undo();
            }
        }
    }
}
