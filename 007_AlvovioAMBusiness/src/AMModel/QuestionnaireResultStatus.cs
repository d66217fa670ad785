namespace Alvovio.AM.Business.AMModel
{
    /// <remarks>QuestionnaireResultStatus</remarks>
    public enum QuestionnaireResultStatus
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        Fail = 0,
        /// <summary>
        /// Value One
        /// </summary>
        Pass = 1
    }
}
