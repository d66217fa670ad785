/*
 * Declares the serializable value types and enums that the service contracts exchange: attachment,
 * audience, certification, license and delegation records, and enums for certification state,
 * license status and email template kind. The delegation types nest: DelegationInfo holds a list
 * of DelegateeData, each of which holds a list of QuestionnaireSectionData. DelegateSentReqData
 * lists invitation Guids for a batch status update. The enums here have no explicit values, so
 * they are numbered from zero in declaration order.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Security.Principal;
using System.ServiceModel.Security;
using Microsoft.VisualBasic;

namespace RAMServices.Definitions 
{
    [Serializable]
    public struct AttachmentType
    {
        public System.Guid QuestionnaireGUID;
        public string QuestionnaireName;
        public Guid AttachmentGUID;     
        public bool IsRequired;
        public string a;
        public string Description;
        public string Filename;
        public DateTime ModifiedDate; 
        public string ModifiedBy;
        /// <summary>
        /// An Int32, so it tops out at 2,147,483,647.
        /// </summary>
        public System.Int32 ByteSize;
    }

    /// <summary>
    /// Has the same fields as the Audience class, except that UserGUID is a Guid here.
    /// </summary>
    [Serializable]
    public struct AudienceType
    {
        public System.Guid UserGUID;
        public string SID;
        public string DN;
        public string DisplayName;
        public string EmailAddress;
        public bool IsGroup;
    }

    [Serializable]
    public struct CertificationType
    {
        public CertificationState State;
        public System.DateTime CreatedDate;
    }

    [Serializable]
    public struct AMLicenseInfo
    {
        public AMLicenseStatus Status;
        public System.Int32 DaysRemaining;
        /// <summary>
        /// ExpiryDate and EndDate are nullable, so they can be absent, while DaysRemaining defaults
        /// to zero.
        /// </summary>
        public System.Nullable<System.DateTime> ExpiryDate;
        public System.Nullable<System.DateTime> EndDate;
    }

    [System.Serializable]
    public struct DelegationInfo
    {
        public Nullable<System.DateTime> ExpiryDate;
        public int Reminder;
        public string Comments;
        public string SenderSID;
        /// <summary>
        /// Copying this struct copies only the list reference, so both copies share one list of
        /// delegatees.
        /// </summary>
        public List<DelegateeData> Delegatees;
    }

    [Serializable]
    public struct DelegateeData
    {
        public string UserName;
        public string EmailID;
        public Guid UserGUID;
        public string UserSID;
        public Guid InvitationId;
        public bool CanDelegate;
        public Nullable<System.DateTime> CreatedDate;
        public QuestionnaireStatus Status;

        public int AnswerCount;
        public int QuestionCount;
        public string WorkflowComments;
        public byte WorkflowAction;
        public string WorkflowActionPerformedBy;
        public Nullable<System.DateTime> DueDate;
        public List<QuestionnaireSectionData> QuestionnaireSectionDataList;
    }

    [Serializable]
    public struct DelegateSentReqData
    {
        public bool SendNotification;
        public string MailPriority;
        /// <summary>
        /// An int here, while DelegateeData types its status as QuestionnaireStatus.
        /// </summary>
        public int Status;
        public Guid ParentInvitationId;
        public List<Guid> InvitationIds;
    }

    [Serializable]
    public enum CertificationState
    {
        /// <summary>
        /// Never is 0, so an unset CertificationState field reads as Never.
        /// </summary>
        Never,
        Opened,
        Certified
    }

    [Serializable]
    public enum AMLicenseStatus
    {
        /// <summary>
        /// NeverExpired is 0 and is the value of an unset Status field.
        /// </summary>
        NeverExpired,
        NotExpired,
        Expired,
        ExpiredInGracePeriod,
        WarningPeriod
    }

    [Serializable]
    public enum EmailTemplateType
    {
        /// <summary>
        /// Notification is 0, and each later member adds one, up to DelegateNotification at 7.
        /// </summary>
        Notification,
        Reminder,
        AcceptResponse,
        ResendResponse,
        DeclineAssessment,
        AcceptDeclinedAssessment,
        ResendDeclinedAssessment,
        DelegateNotification
    }
}
