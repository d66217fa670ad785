/*
 * WCF service contract that several other contracts here extend. It exposes logging,
 * authentication and expiry checks, a service health check, group member lookup and token requests
 * as operations. The token, identity, settings and user properties stay outside the contract.
 * Because it inherits IDisposable, every implementation must also provide Dispose.
 */
using System;
using System.ServiceModel;
using System.Security.Principal;
using System.ServiceModel.Security;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IBaseService: IDisposable
    {
        [OperationContract()]
        bool AppendLog(string Category, string LogEvent, string Comments);

        [OperationContract()]
        bool IsUserAuthenicated();

        [OperationContract()]
        bool IsCurrentUserExpired();

        [OperationContract()]
        bool IsServiceWorking();

        [OperationContract()]
        string[] GetEffectiveMembers(string DomainGroupName);

        [OperationContract()]
        SecureRAMServiceToken RequestToken(string OptionalIPAddress);

        /// <summary>
        /// These properties have no OperationContract, so WCF does not expose them; only code that
        /// holds the implementing object can use them.
        /// </summary>
        SecureRAMServiceToken Token { get; set; }
        WindowsIdentity Identity { get; set; }
        SettingsType Settings { get; set; }
        WindowsPrincipal User { get; }
       
    }
}
