/*
 * Serializable value type carrying the settings of one invitation. It links the invitation to a
 * questionnaire, group, template and optional assessment, and holds the recipient, dates, scoring
 * and retry limits, result display flags, delegation and status. It is the Invite argument of the
 * storage service's invitation creation and response store calls, and it is embedded in
 * QuestionnaireType.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct NewInvitationType
    {
        public Guid QuestionnaireGUID;
        public Guid InvitationGroupGUID;
        public Guid InvitationTemplateGUID;
        public string Username;
        public Guid InvitationGUID;
        public string InvitationName;
        public string PropertyXML;
        public string Comment;
        /// <summary>
        /// Being a struct, an unset DateTime field holds DateTime.MinValue and an unset number
        /// holds zero, so callers must fill in every field they rely on.
        /// </summary>
        public DateTime Expiration;
        public string EmailAddress;
        public Boolean SendNotications;
        public System.Single PassingPercent;
        public System.Int32 NumOfChancesLeft;
        public System.Single UserScore;
        /// <summary>
        /// The list is a reference, so copying this struct gives both copies the same list.
        /// </summary>
        public List<PropertyAssetStructure> ResolvedAssets;
        public System.Int32 NumOfQuestionsPerPage;
        public System.Int32 TotalAllowedChances;
        public System.Boolean ShowResultDetails;
        public System.Boolean ShowCorrectAnswers;
        public System.Boolean ShowOnlyAfterLastAttempt;
        public System.Boolean AllowUserPrintingResultDetails;
        public System.DateTime StartDate;
        public System.DateTime EndDate;
        public System.DateTime LastAccessedDate;
        public System.Guid OcilId;
        public bool CanDelegate;
        /// <summary>
        /// Status is a raw Int32 and not QuestionnaireStatus, so any integer fits.
        /// </summary>
        public Int32 Status;
        public String CreatedBy;
        public Int32 QuestionCount;
        /// <summary>
        /// AssessmentId and SentBy are the only nullable Guids, so only they can be null. The other
        /// Guid fields always hold a value.
        /// </summary>
        public Nullable<Guid> AssessmentId;
        public Int32 Reminder;
        public string EmailTemplateName;
        public Nullable<Guid>  SentBy;
        public Int32 AssignedQuestionnaireCount;
        public Boolean IsEntireQuestionnaireAssigned;
    }
}
