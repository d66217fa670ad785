/*
 * Base data contract for an invitation, holding its name, assessment type, dates, sender, email
 * notification settings and assignment counts. The asset compliance and user assessment invitation
 * types derive from it, so every member here is serialized along with theirs. It holds no logic,
 * and callers set and read each value.
 */
using System;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Under DataContractSerializer only the DataMember properties below are written, so a new
    /// property needs that attribute as well.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract()]
    public class InvitationInfo
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public String Name{get;set;}

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AssessmentType AssessmentType { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime DueDate { get; set; }

        /// <summary>
        /// As a byte, this holds from 0 to 255 extra chances.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte NumOfExtraChances { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime ExpirationDate { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public String SenderSID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Boolean IsGroup { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Boolean SendEmailNotifications { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public EmailPriority EmailNotificationPriority { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ReminderDaysBeforeDueDate { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AnsweredCount { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public String EmailTemplateName { get; set; }

        /// <summary>
        /// Nothing here keeps these counts consistent with IsEntireQuestionnaireAssigned or
        /// AreSectionsAssigned, so callers must set each one.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AssignedQuestionCount { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AssignedQuestionnaireCount { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsEntireQuestionnaireAssigned { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public String WelcomeText { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Boolean AreSectionsAssigned { get; set; }

    }
}
