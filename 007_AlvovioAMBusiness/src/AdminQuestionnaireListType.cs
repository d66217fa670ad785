namespace Alvovio.AM.Business
{
    /// <remarks>AdminQuestionnaireListType</remarks>
    public enum AdminQuestionnaireListType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        AllWithActiveAssessments = 0,
        /// <summary>
        /// Value One
        /// </summary>
        PublishedQuestionnaires = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        DraftQuestionnaires = 2
    }
}
