/*
 * Defines the WCF contract for user accounts keyed by SAM account name. It can check that an
 * account exists, add a user from an ADAccountInfo and return its GUID, or look up a user's GUID
 * by name.
 */
using System;
using System.ServiceModel;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using Alvovio.CSM.IntegrationServices.Support;

namespace RAM.IntegrationServices.Interfaces
{
    /// <summary>
    /// The implementation is named by an assembly-qualified string, so this must change if that
    /// class is renamed.
    /// </summary>
    [IntegrationBridge("UserService" /* Name of the protocol */,
     /* Implementation class */ "RAM.IntegrationServices.Services.RAMUserService, RAM.IntegrationServices",
     /* Is Public? */ IsPublic = true,
     Customizer = "Alvovio.CSM.Business.Shared.CustomizeHttpBinding,Alvovio.CSM.Business.Shared",
     /* Service contract namespace */
     Namespace = "http://www.vendor.example/RAMServices/Infrastructure/RAMUserService")]
    [ServiceContract(Namespace = "http://www.vendor.example/RAMServices/Infrastructure/RAMUserService")]
    public interface IRAMUserService
    {
        [FaultContract(typeof(InvalidArgument))]
        [OperationContract]
        [FaultContract(typeof(UnhandledException))]
        Boolean DoesUserExist(string SAMAccountName);

        /// <summary>
        /// Only AddUser declares InvalidEmail, which matches the EmailAddress carried in
        /// ADAccountInfo.
        /// </summary>
        [FaultContract(typeof(UnhandledException))]
        [FaultContract(typeof(InvalidArgument))]
        [FaultContract(typeof(InvalidSAMAccountName))]
        [FaultContract(typeof(InvalidEmail))]
        [OperationContract]
        Guid AddUser(ADAccountInfo accountInfo);


        /// <summary>
        /// DoesUserExist does not declare InvalidSAMAccountName, but this operation does, so an
        /// unusable name can come back as that typed fault.
        /// </summary>
        [FaultContract(typeof(UnhandledException))]
        [FaultContract(typeof(InvalidSAMAccountName))]
        [OperationContract]
        [FaultContract(typeof(InvalidArgument))]
        Guid GetUserID(string SAMAccountName);
    }
}
