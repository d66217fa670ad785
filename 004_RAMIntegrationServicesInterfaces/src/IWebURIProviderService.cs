/*
 * Defines the WCF contract for portal addresses and host trust. Two operations return the end-user
 * and admin web portal URIs, and one returns the admin base URL. A HostInfo can also be registered
 * as trusted or read back. Only RegisterTrustedHost and GetHostInfo declare
 * UnauthorizedAccessException as a fault.
 */
using System;
using System.ServiceModel;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using Alvovio.CSM.IntegrationServices.Support;

namespace RAM.IntegrationServices.Interfaces
{
    /// <summary>
    /// Same bridge layout as the other services: the implementation class string must track that
    /// type's name and assembly.
    /// </summary>
    [IntegrationBridge("WebURIProviderService" /* Name of the protocol */,
    /* Implementation class */ "RAM.IntegrationServices.Services.WebURIProviderService, RAM.IntegrationServices",
    /* Is Public? */ IsPublic = true,
    Customizer = "Alvovio.CSM.Business.Shared.CustomizeHttpBinding,Alvovio.CSM.Business.Shared",
    /* Service contract namespace */
    Namespace = "http://www.vendor.example/RAMServices/Infrastructure/RAMWebURIProviderService")]
    [ServiceContract(Namespace = "http://www.vendor.example/RAMServices/Infrastructure/RAMWebURIProviderService")]
    public interface IWebURIProviderService
    {
        [FaultContract(typeof(UnhandledException))]
        [OperationContract]
        String GetCCSAMEndUserWebPortalURI();


        [OperationContract]
        [FaultContract(typeof(UnhandledException))]
        String GetCCSAMAdminWebPortalURI();

        /// <summary>
        /// This is the only operation here that takes a parameter, and so the only one declaring
        /// InvalidArgument.
        /// </summary>
        [FaultContract(typeof(UnhandledException))]
        [FaultContract(typeof(UnauthorizedAccessException))]
        [FaultContract(typeof(InvalidArgument))]
        [OperationContract]
        void RegisterTrustedHost(HostInfo trustedHost);

        [FaultContract(typeof(UnauthorizedAccessException))]
        [FaultContract(typeof(UnhandledException))]
        [OperationContract]
        HostInfo GetHostInfo();

        [OperationContract]
        [FaultContract(typeof(UnhandledException))]
        String GetCCSAMAdminBaseUrl();

    }
}
