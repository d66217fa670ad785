/*
 * Declares two named choices, throwing an error or skipping impersonation when no context is
 * present.
 */
using RAM.IntegrationServices.Interfaces.Interfaces;
using Core;
using RAM.IntegrationServices.Interfaces.DataContracts;
using System.Security.Principal;
using RAM.IntegrationServices.Buisness;
using System.Net.NetworkInformation;
using System.DirectoryServices.AccountManagement;

namespace RAM.IntegrationServices.Common
{
    public enum DefaultErrorBehavior
    {
        ThrowErrorIfNoContext,
        DoNotImpersonateIfNoContext
    }
}
