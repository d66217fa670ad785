/*
 * Wraps a storage service connection for creating invitations and reading back their details and
 * progress. The constructor opens the connection and requires a successful token, so an instance
 * that exists has passed that check, and callers release it by calling Dispose. Creating
 * invitations stores them under a fresh template GUID and then reads them back by that GUID.
 * Progress queries merge each invitation's own progress with its group's progress and drop
 * duplicate invitation IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAMServices.Definitions;
using RAM.IntegrationServices.Common;
using RAM.IntegrationServices.Interfaces.Exceptions;
using System.ServiceModel;
using RAM.IntegrationServices.Interfaces.Interfaces;

namespace RAM.IntegrationServices.Buisness
{
    public class RAMStorageInvitationBizObject
    {
        /// <summary>
        /// Storage connection shared by every method; set once in the constructor and released in
        /// Dispose.
        /// </summary>
        private IStorageService _storageObj;

        public RAMStorageInvitationBizObject()
        {
            _storageObj = GetStorageService();
        }

        /// <summary>
        /// Builds a storage client and asks it for a token, passing an empty string. If the token
        /// reports failure, the reason is logged and AccessDeniedException is thrown. Any
        /// exception, including that one, is logged as an error and rethrown, so the constructor
        /// fails instead of leaving _storageObj unset.
        /// </summary>
        private IStorageService GetStorageService()
        {
            try
            {
                RAMServices.storage storageObj = new RAMServices.storage();

                SecureRAMServiceToken token = storageObj.RequestToken(String.Empty);
                if (!token.IsSuccessful)
                {
                    Logger.Instance.Verbose(string.Format("RAMStorageInvitationBizObject - GetStorageService: Access is denied because: {0}", token.ErrorMessage));
                    throw new AccessDeniedException();
                }

                return storageObj;
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMStorageInvitationBizObject - GetStorageService: Exception - {0}", exp));
                throw;
            }
        }

        public void Dispose()
        {
            // Errors while releasing the connection are logged and swallowed, so Dispose does not
            // throw.
            try
            {
                // Closing Storage object
                if (_storageObj != null)
                {
                    _storageObj.Dispose();
                }
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMStorageInvitationBizObject - Dispose: Exception - {0}", exp));
            }
        }

        /// <summary>
        /// Each call generates its own template GUID, so invitations from separate calls never
        /// share one. The request is converted to storage records with the help of the user object
        /// and stored with the "Normal" argument. The stored invitations are then read back by that
        /// same GUID, so the result reflects what storage created.
        /// </summary>
        public InvitationInfo[] CreateInvitations(InvitationCreationRequest request, RAMUserBizObject userBizObject)
        {
            Guid invitationTemplateGUID = Guid.NewGuid();
            Logger.Instance.Verbose(string.Format("RAMStorageInvitationBizObject - CreateInvitations: Generated invitationTemplateGUID - {0}", invitationTemplateGUID));

            NewInvitationType[] invitationsToSend = request.GetInvitationsToSendFromCreationRequest(userBizObject);
            _storageObj.CreateNewInvitations(invitationTemplateGUID, invitationsToSend, "Normal");

            return GetInvitationsInfo(invitationTemplateGUID);
        }

        public InvitationInfo[] GetInvitationsInfo(Guid invitationTemplateGUID)
        {
            InvitationReturnInfo[] returnInfo = _storageObj.GetInvitationInfoByInvitationTemplateGUID(invitationTemplateGUID);
            return returnInfo.GetInvitationsInfo();
        }

        /// <summary>
        /// Only a zero NumberOfQuestionPerPage is replaced, with the constant 10; any other value
        /// passes through to the validator. Exceptions are logged and not rethrown.
        /// </summary>
        public void SetInvitationCreationRequestDefaultValues(ref InvitationCreationRequest request)
        {
            try
            {
                if (request.NumberOfQuestionPerPage == 0)
                {
                    request.NumberOfQuestionPerPage = Constants.NUMBER_OF_QUESTIONS_PER_PAGE;
                }
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMStorageInvitationBizObject - SetInvitationCreationRequestDefaultValues: Exception - {0}", exp));
            }
        }

        public InvitationProgress GetUserInvitationProgress(Guid invitationGuid)
        {
            XMLRType xmlrInfo = _storageObj.GetXMLRInfo(invitationGuid);
            return xmlrInfo.GetInvitationProgressFromXMLRType();
        }

        /// <summary>
        /// Same conversion as GetUserInvitationProgress, but the lookup is keyed by group and user
        /// instead of by one invitation GUID.
        /// </summary>
        public InvitationProgress GetInvitationProgress(Guid invitationGroupGuid, Guid userID)
        {
            XMLRType xmlrInfo = _storageObj.GetXMLRInfoForInvitationGroupUser(invitationGroupGuid, userID);
            return xmlrInfo.GetInvitationProgressFromXMLRType();
        }

        /// <summary>
        /// For each info, adds the invitation's own progress and then every progress in its group,
        /// all through AddProgressToList, so each invitation ID appears once in first-seen order.
        /// Example: infos for invitations A and B in one group G. A's progress adds A, G's list
        /// adds B and skips A, and the second info adds nothing, giving [A, B].
        /// </summary>
        public InvitationProgress[] GetAllInvitationProgress(InvitationInfo[] invitationInfos)
        {
            IList<InvitationProgress> invProgress = new List<InvitationProgress>();
            // Used only as a set of invitation IDs already added; the bool values are never read.
            Dictionary<Guid, bool> addedInvitations = new Dictionary<Guid, bool>();
            foreach (InvitationInfo invInfo in invitationInfos)
            {
                //Adding user-level progress
                InvitationProgress userProgress = GetAllInvitationUserProgress(invInfo.InvitationID);
                AddProgressToList(userProgress, ref invProgress, ref addedInvitations);

                InvitationProgress[] groupProgress = GetAllInvitationGroupProgress(invInfo.InvitationGroupID);
                foreach (InvitationProgress progress in groupProgress)
                {
                    AddProgressToList(progress, ref invProgress, ref addedInvitations);
                }
            }

            return invProgress.ToArray();
        }

        private InvitationProgress[] GetAllInvitationGroupProgress(Guid InvitationGroupID)
        {
            InvitationDetails[] details = _storageObj.GetInvitationDetailsByInvitationGroupGUID(InvitationGroupID);
            InvitationProgress[] invProgress = details.GetAllInvitationProgressFromInvitationDetails();
            return invProgress;
        }

        private InvitationProgress GetAllInvitationUserProgress(Guid invitationGuid)
        {
            InvitationDetails details = _storageObj.GetInvitationDetailsByInvitationGUID(invitationGuid);
            return details.GetAllInvitationProgressFromInvitationDetails();
        }

        /// <summary>
        /// Drops progress whose InvitationID is Guid.Empty or already recorded. Both collections
        /// are passed by ref but only added to, never replaced.
        /// </summary>
        private void AddProgressToList(InvitationProgress progress, ref IList<InvitationProgress> invProgress, ref Dictionary<Guid, bool> addedInvitations)
        {
            if (!progress.InvitationID.Equals(Guid.Empty) && !addedInvitations.ContainsKey(progress.InvitationID))
            {
                invProgress.Add(progress);
                addedInvitations.Add(progress.InvitationID, true);
            }
        }

        /// <summary>
        /// Source of the limits InvitationRequestValidater checks: maximum name length, maximum
        /// chances and maximum questions per page.
        /// </summary>
        public InvitationRequestDefaults GetInvitationDefaults()
        {
            return _storageObj.GetInvitationCreationRequestDefaults();
        }
    }
}
