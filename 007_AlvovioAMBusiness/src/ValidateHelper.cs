/*
 * Guards access to invitations, results, assessments, documents and attachments for the current
 * user. Most Authorize methods let an admin or power user through first. They then read the
 * current user's SID and pass it, with the object id, to a check on invitations, Result,
 * Assessment, Document or AttachDocumentTemp. A false answer is logged and turned into an
 * AccessDeniedException, so callers get no return value and must let the exception stop the
 * request. The Is... methods differ: they return a bool and log and swallow any exception, so a
 * failing lookup reads as false.
 */
using System;
using System.Web;

using Alvovio.AM.Util;

using RAMServices.Definitions;
using RAM.IntegrationServices.Interfaces.Exceptions;

namespace Alvovio.AM.Business
{
    /// <remarks>ValidateHelper</remarks>
    public class ValidateHelper
    {
        /// <summary>
        /// Admins and power users pass only while exemptAdminCheck is true; passing false makes
        /// them go through the invitation check like anyone else. A null or unparsable id is denied
        /// before the user's SID is read.
        /// </summary>
        public static void AuthorizeQuestionnaireAndInvitationUsers(string strinvitationGuid, bool exemptAdminCheck = true)
        {
            if (exemptAdminCheck && AuthorizerHelper.IsAdminOrPowerUser())
            {
                Logger.Instance.Verbose("Current user is Admin user or Power User");
                return;
            }

            Guid invitationGuid = Guid.Empty;
            if (!Guid.TryParse(strinvitationGuid, out invitationGuid))
            {
                Logger.Instance.Error("Invitation guid is null or empty");
                throw new AccessDeniedException();
            }
            string strUseSID = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();
            if (!invitations.ValidateInvitationForUser(invitationGuid, strUseSID))
            {
                Logger.Instance.Error("User does not have access to current invitation.");
                throw new AccessDeniedException();
            }
        }

        /// <summary>
        /// Unlike the other guards, the recipient-or-delegator check runs first and the admin role
        /// is only a fallback. An admin or power user who is neither may still open the invitation,
        /// but only when an admin sent it and its status is Submitted or Completed. Every other
        /// path out of the failed check throws.
        /// </summary>
        public static void AuthorizeInvitationUsers(Guid invitationGuid)
        {

            string strUseSID = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();

            if (!invitations.ValidateAttesterAndDelegator(invitationGuid, strUseSID))
            {
                Logger.Instance.Verbose("User is not recepient of or delegator of current invitation.");
                
                if(AuthorizerHelper.IsAdminOrPowerUser())
                {
                    Logger.Instance.Verbose("Current user is Admin user or Power User");
                    bool isSenderAdmin = invitations.IsInvitationSentByAdmin(invitationGuid); 
                    if (isSenderAdmin)
                    {
                        QuestionnaireStatus status = invitations.GetInvitationStatus(invitationGuid);

                        // Example: status Submitted or Completed lets the admin through; any other
                        // status is denied here.
                        if ((status != QuestionnaireStatus.Submitted)
                                && (status != QuestionnaireStatus.Completed))
                        {
                            Logger.Instance.Error("Invitaiton is not in submitted or completed state, admin user cannot access it.");
                            throw new AccessDeniedException();
                        }
                    }
                    else
                    {
                        Logger.Instance.Error("Admin cannot access this invitation as admin is not sender.");
                        throw new AccessDeniedException();
                    }
                }
                else
                {
                    Logger.Instance.Error("User does not have access to current invitation.");
                    throw new AccessDeniedException();
                }
                
            }
        }
        /// <summary>
        /// No admin or power-user shortcut is taken here; the answer of
        /// invitations.ValidateInvitationRecipient alone decides.
        /// </summary>
        public static void AuthorizeInvitationRecipient(Guid invitationGuid)
        {
            string strUseSID = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();

            if (!invitations.ValidateInvitationRecipient(invitationGuid, strUseSID))
            {
                Logger.Instance.Error("User does not have access to current invitation.");
                throw new AccessDeniedException();
            }
        }

        /// <summary>
        /// String overload of the result guard; it parses the id and then follows the same steps as
        /// the Guid overload below.
        /// </summary>
        public static void AuthorizeQuestionnaireResultUsers(string strResultID)
        {
            if (AuthorizerHelper.IsAdminOrPowerUser())
            {
                Logger.Instance.Verbose("Current user is Admin user or Power User");
                return;
            }

            Guid resultID = Guid.Empty;
            if (!Guid.TryParse(strResultID, out resultID))
            {
                Logger.Instance.Error("Result ID is Null/Empty/Invalid.");
                throw new AccessDeniedException();
            }

            // TryParse accepts a well-formed id equal to Guid.Empty, so this second test is needed
            // to deny it rather than pass it on to the lookup.
            if (Guid.Empty == resultID)
            {
                Logger.Instance.Error("Empty id received for result access validation");
                Logger.Instance.Error("User does not have access to current assessment");
                throw new AccessDeniedException();
            }


            string strUseSID = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();

            if (!Result.ValidateResultForUser(resultID, strUseSID))
            {
                Logger.Instance.Error("User does not have access to current result");
                throw new AccessDeniedException();
            }

        }

        /// <summary>
        /// Admins and power users return before the id is checked, so Guid.Empty is denied only for
        /// other users.
        /// </summary>
        public static void AuthorizeQuestionnaireResultUsers(Guid resultGuid)
        {
            if (AuthorizerHelper.IsAdminOrPowerUser())
            {
                Logger.Instance.Verbose("Current user is Admin user or Power User");
                return;
            }

            if (Guid.Empty == resultGuid)
            {
                Logger.Instance.Error("Empty id received for result access validation");
                Logger.Instance.Error("User does not have access to current assessment");
                throw new AccessDeniedException();
            }


            string strUseSID = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();

            if (!Result.ValidateResultForUser(resultGuid, strUseSID))
            {
                Logger.Instance.Error("User does not have access to current result");
                throw new AccessDeniedException();
            }

        }
        /// <summary>
        /// Same pattern as the result guard: role bypass, Guid.Empty denied, then
        /// Assessment.ValidateAssessmentUser decides for the caller's SID.
        /// </summary>
        public static void AuthorizeAssessmentUsers(Guid assessmentID)
        {
            if (AuthorizerHelper.IsAdminOrPowerUser())
            {
                Logger.Instance.Verbose("Current user is Admin user or Power User");
                return;
            }

            if (Guid.Empty == assessmentID)
            {
                Logger.Instance.Error("Empty id received for assessment access validation");
                Logger.Instance.Error("User does not have access to current assessment");
                throw new AccessDeniedException();
            }
            string strUseSID = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();

            if (!Assessment.ValidateAssessmentUser(assessmentID, strUseSID))
            {
                Logger.Instance.Error("User does not have access to current assessment");
                throw new AccessDeniedException();
            }
        }

        /// <summary>
        /// Role bypass, then Document.ValidateDocumentUser decides; unlike the assessment and
        /// result guards there is no separate Guid.Empty test here.
        /// </summary>
        public static void AuthorizeDocumentUsers(Guid documentID)
        {
            if (AuthorizerHelper.IsAdminOrPowerUser())
            {
                Logger.Instance.Verbose("Current user is Admin user or Power User");
                return;
            }

            string strUseSID = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();

            if (!Document.ValidateDocumentUser(documentID, strUseSID))
            {
                Logger.Instance.Error("User does not have access to current document");
                throw new AccessDeniedException();
            }
        }

        /// <summary>
        /// Admins and power users return early; others are checked against the internal file name,
        /// which is also written to the error log on denial.
        /// </summary>
        public static void AuthorizeAttachmentUsers(string artifactInternalName)
        {
            if (AuthorizerHelper.IsAdminOrPowerUser())
            {
                Logger.Instance.Verbose("Current user is Admin user or Power User");
                return;
            }

            string strUseSID = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();

            if (!AttachDocumentTemp.ValidateAttachmentUser(strUseSID, artifactInternalName, AuthorizerHelper.IsAdminOrPowerUser()))
            {
                Logger.Instance.Error("User does not have access to current attachment. FileName: " + artifactInternalName);
                throw new AccessDeniedException();
            }
        }

        /// <summary>
        /// Ownership check with no early return for admins: the role flag is passed to
        /// AttachDocumentTemp.ValidateAttachmentOwner, which decides what it means.
        /// </summary>
        public static void AuthorizeAttachmentOwner(string artifactInternalName)
        {
            string strUseSID = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();

            if (!AttachDocumentTemp.ValidateAttachmentOwner(strUseSID, artifactInternalName, AuthorizerHelper.IsAdminOrPowerUser()))
            {
                Logger.Instance.Error("User does not own this attachment. FileName: " + artifactInternalName);
                throw new AccessDeniedException();
            }
        }


        /// <summary>
        /// Thin pass-through; what happens on a mismatch is decided by
        /// AuthorizerHelper.ValidateCurrentUser.
        /// </summary>
        public static void ValidateCurrentUser(string usersid)
        {
            AuthorizerHelper.ValidateCurrentUser(usersid);
        }
        /// <summary>
        /// Resolves the current user's SID and defers to IsInvitationIdValidForUser. It returns
        /// false and never throws: an empty SID returns false at once, and any exception from
        /// reading the identity or from the inner call is logged and yields false.
        /// </summary>
        public static bool IsInvitationIdValid(string invitationID)
        {
            try
            {
                string usersid = AuthorizerHelper.GetCurrentUserIdentity().User.ToString();
                if (string.IsNullOrEmpty(usersid))
                {
                    Logger.Instance.Message("Invalid invitationId {0}", invitationID);
                    return false;

                }
                return IsInvitationIdValidForUser(invitationID, usersid);
                
                
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e, string.Format("Failed to validate invitationid - {0}", invitationID));

            }

            return false;
        }
        /// <summary>
        /// Loads the user by SID and the invitation by id and user GUID, and returns true only when
        /// an invitation comes back and its UserGUID equals the user's. An invitationID that is not
        /// a valid Guid makes the Guid constructor throw; that, and any lookup failure, is caught,
        /// logged and turned into false.
        /// </summary>
        public static bool IsInvitationIdValidForUser(string invitationID, string userSID)
        {
            try
            {
                users curUser = users.Getusers(userSID);
                invitations invitation = invitations.Getinvitations(
                    new InvitationInfoCriteria() { InivitationID = new Guid(invitationID), UserID = curUser.UserGUID });
                // Both tests must hold; any other outcome falls through to the final return false.
                if ((invitation != null) && (invitation.UserGUID == curUser.UserGUID))
                    return true;

            }
            catch (Exception e)
            {
                Logger.Instance.Error(e, string.Format("Failed to validate invitationid - {0}", invitationID));

            }

            return false;           
        }

        public static bool IsUserAuthorizeForOperation(string userSID)
        {
            return false;
        }

        /// <summary>
        /// Delegates to AuthorizerHelper.ValidateAdminOrPowerUser; what it does for other users is
        /// decided there.
        /// </summary>
        public static void AuthorizeAdminOrPowerUsers()
        {
            AuthorizerHelper.ValidateAdminOrPowerUser();

        }
    }
}
