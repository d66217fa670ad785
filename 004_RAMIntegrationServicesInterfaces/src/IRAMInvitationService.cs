/*
 * Defines the WCF contract for creating questionnaire invitations and reading back their progress.
 * A caller sends an InvitationCreationRequest to CreateInvitations and keeps the returned
 * InvitationInfo array. Later the caller can pass that array whole to GetAllInvitationProgress, or
 * query single entries by group and user GUID or by invitation GUID. Each operation lists the
 * fault detail types it may return.
 */
using System;
using System.ServiceModel;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using Alvovio.CSM.IntegrationServices.Support;


namespace RAM.IntegrationServices.Interfaces
{
    /// <summary>
    /// The implementation type is given as an assembly-qualified string, so renaming or moving that
    /// class must be mirrored here. The namespace repeats the ServiceContract namespace below.
    /// </summary>
    [IntegrationBridge("InvitationService" /* Name of the protocol */,
     /* Implementation class */ "RAM.IntegrationServices.Services.InvitationService, RAM.IntegrationServices",
     /* Is Public? */ IsPublic = true,
     Customizer = "Alvovio.CSM.Business.Shared.CustomizeHttpBinding,Alvovio.CSM.Business.Shared",
     /* Service contract namespace */
     Namespace = "http://www.vendor.example/RAMServices/Infrastructure/RAMInvitationService")]
    [ServiceContract(Namespace = "http://www.vendor.example/RAMServices/Infrastructure/RAMInvitationService")]
    public interface IRAMInvitationService
    {
        [OperationContract]
        [FaultContract(typeof(InvalidArgument))]
        [FaultContract(typeof(InvalidSAMAccountName))]
        [FaultContract(typeof(UnhandledException))]
        InvitationInfo[] CreateInvitations(InvitationCreationRequest request);


        /// <summary>
        /// Attribute order has no effect, and the faults declared here are the same three as on
        /// CreateInvitations.
        /// </summary>
        [FaultContract(typeof(UnhandledException))]
        [FaultContract(typeof(InvalidArgument))]
        [OperationContract]
        [FaultContract(typeof(InvalidSAMAccountName))]
        InvitationProgress[] GetAllInvitationProgress(RAM.IntegrationServices.Interfaces.DataContracts.InvitationInfo[] invitationInfos);

        [FaultContract(typeof(UnhandledException))]
        [FaultContract(typeof(InvalidArgument))]
        [OperationContract]
        [FaultContract(typeof(InvalidSAMAccountName))]
        InvitationProgress GetInvitationProgress(Guid invitationGroupGuid, Guid userID);

        [OperationContract]
        [FaultContract(typeof(InvalidArgument))]
        [FaultContract(typeof(UnhandledException))]
        InvitationProgress GetUserInvitationProgress(Guid invitationGuid);
    }
}
