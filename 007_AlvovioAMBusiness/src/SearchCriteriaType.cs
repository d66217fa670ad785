namespace Alvovio.AM.Business
{
    /// <remarks>SearchCriteriaType</remarks>
    public enum SearchCriteriaType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        All = 0,
        /// <summary>
        /// Value One
        /// </summary>
        QuestionnaireName = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        QuestionName = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        DocumentName = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        LastAccessDate = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        DocumentTitle = 5
    }
}
