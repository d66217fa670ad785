/*
 * Extends the base service contract with operations that store and read DelegationInfo keyed by an
 * invitation Guid, and that update status for a batch of delegated invitations. Writes return
 * DelegateReturnType.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IDelegationService : RAMServices.Definitions.IBaseService
    {
        [OperationContract()]
        DelegateReturnType AddDelegationInfo(Guid InvitationGUID, DelegationInfo DelegationInfo);

        [OperationContract()]
        DelegationInfo GetDelegationInfo(Guid InvitationGUID);

        /// <summary>
        /// Takes the same key and returns the same type as GetDelegationInfo, but is a separate
        /// operation.
        /// </summary>
        [OperationContract()]
        DelegationInfo GetDelegationInfoMetaData(Guid InvitationGUID);

        [OperationContract()]
        DelegateReturnType UpdateDelegateInvitationsStatus(List<DelegateSentReqData> DelegateSentReqData);
    }
}
