/*
 * Exposes invitation operations by forwarding each call to an IInvitationServiceManager requested
 * from RAMObjectFactory and returning that manager's result unchanged. The class holds no fields,
 * so calls can come in any order.
 */
using System;
using RAM.IntegrationServices.Common;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces;
using RAM.IntegrationServices.Interfaces.Interfaces;

namespace RAM.IntegrationServices.Services
{
    public class InvitationService : IRAMInvitationService
    {
        #region IRAMInvitationManager Members

        public InvitationInfo[] CreateInvitations(InvitationCreationRequest request)
        {
            // The manager is requested again on each call rather than kept in a field.
            IInvitationServiceManager invitationMgr = RAMObjectFactory.GetInvitationManager();
            InvitationInfo[] result = invitationMgr.CreateInvitations(request);
            return result;
        }

        public InvitationProgress[] GetAllInvitationProgress(InvitationInfo[] invitationInfos)
        {
            IInvitationServiceManager invitationMgr = RAMObjectFactory.GetInvitationManager();
            InvitationProgress[] result = invitationMgr.GetAllInvitationProgress(invitationInfos);
            return result;
        }

        /// <summary>
        /// Progress is looked up by a single invitation GUID.
        /// </summary>
        public InvitationProgress GetUserInvitationProgress(Guid invitationGuid)
        {
            IInvitationServiceManager invitationMgr = RAMObjectFactory.GetInvitationManager();
            InvitationProgress result = invitationMgr.GetUserInvitationProgress(invitationGuid);
            return result;
        }

        /// <summary>
        /// Progress is looked up by the pair of invitation group and user, not by one invitation
        /// ID.
        /// </summary>
        public InvitationProgress GetInvitationProgress(Guid invitationGroupGuid, Guid userID)
        {
            IInvitationServiceManager invitationMgr = RAMObjectFactory.GetInvitationManager();
            InvitationProgress result = invitationMgr.GetInvitationProgress(invitationGroupGuid, userID);
            return result;
        }

        #endregion
    }
}
