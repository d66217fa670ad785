/*
 * Extends the base service contract with most of the storage operations: XML strings keyed by
 * questionnaire Guid (XMLQ) and by invitation Guid (XMLR), invitations and templates, attachments
 * and certifications, logs, dashboard data, email sending and Ocil documents. Each operation is a
 * separate WCF call, so any multi-step sequence, such as storing an XMLQ and then inviting users
 * to it, is ordered by the caller and not by this contract. Most writes return a ReturnType.
 * Collections come back as arrays, except the two operations that return List values. No parameter
 * named Optional has a default, so callers must pass a value for every one of them.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IStorageService : RAMServices.Definitions.IBaseService
    {
        /// <summary>
        /// The call has no arguments, so whatever it acts on has to come from state on the service
        /// side.
        /// </summary>
        [OperationContract()]
        ReturnType[] CreateMyGroupInvitations();

        /// <summary>
        /// MailPriority is a plain string and not an enum, so the accepted values are set by the
        /// implementation.
        /// </summary>
        [OperationContract()]
        ReturnType CreateNewInvitation(NewInvitationType Invite, string MailPriority);

        /// <summary>
        /// This is the batch form of CreateNewInvitation: it adds a template Guid and returns an
        /// array of ReturnType instead of a single one.
        /// </summary>
        [OperationContract()]
        ReturnType[] CreateNewInvitations(Guid OptionalInvitationTemplateGUID, NewInvitationType[] Invites, string MailPriority);

        [OperationContract()]
        ReturnType DeleteAttachment(Guid AttachmentGUID);

        [OperationContract()]
        ReturnType DeleteInvitationTemplate(Guid InvitationTemplateGUID);

        [OperationContract()]
        ReturnType DeleteXMLQ(Guid QuestionnaireGUID);

        [OperationContract()]
        ReturnType DeleteXMLR(Guid InvitationGUID);

        /// <summary>
        /// Needs both the questionnaire Guid and the attachment Guid, while GetAttachmentInfo and
        /// DeleteAttachment take only the attachment Guid.
        /// </summary>
        [OperationContract()]
        byte[] GetAttachmentBytes(Guid QuestionnaireGUID, Guid AttachmentGUID);

        [OperationContract()]
        AttachmentType GetAttachmentInfo(Guid AttachmentGUID);

        /// <summary>
        /// Keyed by questionnaire, attachment and user Guids. SetCertfication takes the same three
        /// plus the CertificationState to record.
        /// </summary>
        [OperationContract()]
        CertificationType GetCertification(Guid QuestionnaireGUID, Guid AttachmentGUID, Guid UserGUID);

        [OperationContract()]
        InvitationTemplateType GetInvitationTemplate(Guid InvitationTemplateGUID);

        /// <summary>
        /// RowsPerPage and PageNumber select one page of log rows. GetTopLogs takes a single
        /// MaxCount instead.
        /// </summary>
        [OperationContract()]
        LogPageType GetLogsByPage(Guid UserGUID, int RowsPerPage, int PageNumber);

        /// <summary>
        /// The MainPageInfo result bundles account, profile, logs and two invitation pages, so the
        /// dashboard needs one round trip.
        /// </summary>
        [OperationContract()]
        MainPageInfo GetMyDashboardInfo(MainPageInfoRequest MainPageRequest);

        /// <summary>
        /// The QuestionnaireType result joins the questionnaire record, profile, both XML strings
        /// and the invitation.
        /// </summary>
        [OperationContract()]
        QuestionnaireType GetQuestionnaireInfo(Guid QuestionnaireGUID, Guid InvitationGUID);

        [OperationContract()]
        InvitationRequestDefaults GetInvitationCreationRequestDefaults();

        [OperationContract()]
        List<string> GetAllEmailTemplates();

        [OperationContract()]
        LogType[] GetTopLogs(Guid UserGUID, int MaxCount);

        /// <summary>
        /// Returns the stored XML as a raw string. GetXMLQInfo returns the descriptive XMLQType
        /// record instead.
        /// </summary>
        [OperationContract()]
        string GetXMLQ(Guid QuestionnaireGUID);

        [OperationContract()]
        XMLQType GetXMLQInfo(Guid QuestionnaireGUID);

        [OperationContract()]
        string GetXMLR(Guid InvitationGUID);

        [OperationContract()]
        XMLRType GetXMLRInfo(Guid InvitationGUID);

        /// <summary>
        /// Finds a response by invitation group and user rather than by invitation Guid.
        /// </summary>
        [OperationContract()]
        XMLRType GetXMLRInfoForInvitationGroupUser(Guid InvitationGroupGUID, Guid UserGUID);

        [OperationContract()]
        InvitationDetails[] GetInvitationDetailsByInvitationGroupGUID(Guid InvitationGroupGUID);

        [OperationContract()]
        InvitationDetails GetInvitationDetailsByInvitationGUID(Guid InvitationGUID);
        
        /// <summary>
        /// Takes and returns arrays of the same type, so several entries travel in one call.
        /// </summary>
        [OperationContract()]
        RAMServicesDataType[] GetXMLRs(RAMServicesDataType[] Parameters);

        [OperationContract()]
        InvitationReturnInfo[] GetInvitationInfoByInvitationTemplateGUID(Guid InvitationTemplateGUID);

        /// <summary>
        /// Exposes the name length limit as a call. IUserService.GetEmailAddressMaxLength does the
        /// same for email addresses.
        /// </summary>
        [OperationContract()]
        int GetInvitationNameMaxLength();

        /// <summary>
        /// No user Guid is passed here, while IsUserCertified names the user explicitly.
        /// </summary>
        [OperationContract()]
        bool IsCurrentUserCertified(Guid QuestionnaireGUID);

        [OperationContract()]
        bool IsUserCertified(Guid UserGUID, Guid QuestionnaireGUID);

        [OperationContract()]
        AttachmentType[] ListAttachments(Guid OptionalParentQuestionnaireGUID);

        [OperationContract()]
        InvitationTemplateType[] ListInvitationTemplates();

        [OperationContract()]
        XMLRType[] ListOpenInvitations();

        [OperationContract()]
        XMLQType[] ListXMLQs();

        [OperationContract()]
        XMLRType[] ListXMLRByInvitationGroupGUID(Guid InvitationGroupGUID);

        [OperationContract()]
        XMLRType[] ListXMLRByInvitationTemplateGUID(Guid InvitationTemplateGUID);

        /// <summary>
        /// Filters on questionnaire, user, state and expiry. ListXMLRsIncludingGroups takes the
        /// same four arguments.
        /// </summary>
        [OperationContract()]
        XMLRType[] ListXMLRs(Guid OptionalQuestionnaireGUID, Guid OptionalUserGUID, ResponseSessionState OptionalState, System.DateTime OptionalExpires);

        /// <summary>
        /// Takes the same four filters as ListXMLRs, plus paging and the HideSubmitted flag.
        /// </summary>
        [OperationContract()]
        XMLRPageType ListXMLRsByPage(Guid OptionalQuestionnaireGUID, Guid OptionalUserGUID, ResponseSessionState OptionalState, System.DateTime OptionalExpires, int RowsPerPage, int PageNumber, bool HideSubmitted);

        [OperationContract()]
        XMLRType[] ListXMLRsIncludingGroups(Guid OptionalQuestionnaireGUID, Guid OptionalUserGUID, ResponseSessionState OptionalState, System.DateTime OptionalExpires);

        [OperationContract()]
        bool ISServerDateTimeGreaterThanExpireDate(DateTime ExpirationDate);

        /// <summary>
        /// EmailTemplateType chooses one of the eight email kinds declared in ServiceDataTypes.cs.
        /// </summary>
        [OperationContract()]
        ReturnType SendEmails(Guid InvitationGUID, EmailTemplateType type, string MailPriority);

        [OperationContract()]
        ReturnType SetCertfication(Guid QuestionnaireGUID, Guid AttachmentGUID, Guid UserGUID, CertificationState State);

        /// <summary>
        /// Attachment metadata and bytes travel in one message, so the request grows with the file
        /// size.
        /// </summary>
        [OperationContract()]
        ReturnType StoreAttachment(AttachmentType AttachmentInfo, byte[] b);

        [OperationContract()]
        ReturnType StoreInvitationTemplate(InvitationTemplateType Template);
        
        /// <summary>
        /// Returns object, so a WCF client receives only types the serializer can resolve.
        /// </summary>
        [OperationContract()]
        object SubmitEvidenceData(Guid InvitationGUID);
        
        /// <summary>
        /// The null defaults apply only to C# callers compiled against this interface. C# default
        /// values are not part of the WCF message, so other clients must send both arguments.
        /// </summary>
        [OperationContract()]
        ReturnType StoreXMLQ(string XMLString, object orginalGuidObject = null, object newGuidObject = null);

        /// <summary>
        /// AppendLog and SubmitEvidence are per-call flags. StoreXMLRSingle replaces SubmitEvidence
        /// with a QuestionGUID.
        /// </summary>
        [OperationContract()]
        ReturnType StoreXMLR(string ResponseXMLString, NewInvitationType Invite, bool AppendLog, bool SubmitEvidence);

        [OperationContract()]
        ReturnType StoreXMLRSingle(string ResponseXMLString, NewInvitationType Invite, bool AppendLog, Guid QuestionGUID);

        [OperationContract()]
        ReturnType UpdateAttachmentInfo(AttachmentType AttachmentInfo);

        [OperationContract()]
        ReturnType UpdateQuestionnaireInfo(XMLQType XMLQInfo);

        [OperationContract()]
        ReturnType UpdateInvitationInfo(XMLRType invite);

        /// <summary>
        /// The contract fixes no time zone for this DateTime or for the one passed to
        /// UpdateInvitationLastAccessedDate.
        /// </summary>
        [OperationContract()]
        ReturnType UpdateInvitationStartDate(Guid InvitationGUID, DateTime startDate);

        [OperationContract()]
        ReturnType UpdateInvitationLastAccessedDate(Guid InvitationGUID, DateTime lastAccessedDate);

        /// <summary>
        /// Takes only the old and new URL strings, so no argument limits it to one questionnaire or
        /// invitation.
        /// </summary>
        [OperationContract()]
        ReturnType UpdateUrlInAssetEvidence(string oldUrl, string newUrl);

        [OperationContract()]
        bool XMLQExists(Guid QuestionnaireGUID);

        /// <summary>
        /// Ocil documents are listed, checked and read by Guid. OcilDocumentType carries only that
        /// Guid and a title.
        /// </summary>
        [OperationContract()]
        OcilDocumentType[] ListOcilDocuments();

        [OperationContract()]
        bool OcilDocumentExists(Guid ocilId);

        [OperationContract()]
        OcilDocumentType GetOcilDocumentInfo(Guid ocilId);

        /// <summary>
        /// Takes the file list as one string and returns Guids. The signature does not fix the
        /// format of that string.
        /// </summary>
        [OperationContract()]
        List<Guid> GetArtifactFilesToDelete(string artifactfileList);
        
    }
}
