namespace Alvovio.AM.Business
{
    /// <remarks>WorkflowAction</remarks>
    public enum WorkflowAction
    {
        /// <summary>
        /// Value One
        /// </summary>
        AcceptResponse = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        ResendResponse = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        Draft = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        Reviewed = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        Published = 5,
        /// <summary>
        /// Value Six
        /// </summary>
        DeclineAssessment = 6,
        /// <summary>
        /// Value Seven
        /// </summary>
        AcceptDeclinedAssessment = 7,
        /// <summary>
        /// Value Eight
        /// </summary>
        ResendDeclinedAssessment = 8
    }
}
