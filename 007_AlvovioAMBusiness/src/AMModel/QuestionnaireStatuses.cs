namespace Alvovio.AM.Business.AMModel
{
    /// <remarks>QuestionnaireStatuses</remarks>
    public enum QuestionnaireStatuses
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        New = 0,
        /// <summary>
        /// Value One
        /// </summary>
        Delegated = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Resent = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        InProgress = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        Expired = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        Completed = 5,
        /// <summary>
        /// Value Six
        /// </summary>
        Submitted = 6,
        /// <summary>
        /// Value Seven
        /// </summary>
        DeclinePending = 7,
        /// <summary>
        /// Value Eight
        /// </summary>
        Declined = 8
    }
}
