using System;

namespace Alvovio.AM.Business.AMModel
{
    /// <summary>
    /// This is the data transfer object which is created by combining various 
    /// DTOs.  This DTO is useful to display Questionnaire data in UI (form grid)
    /// </summary>
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Alvovio.AM.Business.AMModel.QuestionnaireInvitationData))]
    public class QuestionnaireInvitationData
    {
        #region Public Properties

        /// <summary>
        /// Identifies the questionnaire, while InvitationGUID identifies this recipient's
        /// invitation to it.
        /// </summary>
        public Guid QuestionnaireGUID { get; set; }

        public virtual Guid InvitationGUID { get; set; }

        public string QuestionnaireId { get; set; }

        public string QuestionnaireName { get; set; }

        public string Sender { get; set; }

        public DateTime? CreatedDate { get; set; }

        public DateTime? DueDate { get; set; }

        public string DisplayDueDate { get; set; }

        /// <summary>
        /// Nullable: null means no attempt count is recorded, which is different from zero.
        /// </summary>
        public int? NumOfChances { get; set; }

        public int TotalAllowedChances { get; set; }

        public double? PassingPercent { get; set; }

        /// <summary>
        /// It will have integer represntation of QuestionnaireRecipientStatus.
        /// <see cref="Alvovio.AM.Util.Enumerators.QuestionnaireRecipientStatus"/>
        /// </summary>
        public int Status { get; set; }

        public string WorkflowComments { get; set; }

        public byte WorkflowAction { get; set; }

        public string WorkflowActionPerformedBy { get; set; }

        public bool IsDelegated { get; set; }

        public byte AssessmentType { get; set; }

        public Guid ResultId { get; set; }

        public int Result { get; set; }

        public int AttemptsLeft { get; set; }

        public string DisplayLastAccessedDate { get; set; }

        public DateTime? LastAccessedDate { get; set; }

        #endregion

    }
}
