namespace Alvovio.AM.Business
{
    /// <remarks>ConditionResult</remarks>
    public enum ConditionResult
    {
        /// <summary>
        /// Value One
        /// </summary>
        PASS = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        FAIL = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        UNKNOWN = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        ERROR = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        NOT_TESTED = 5,
        /// <summary>
        /// Value Six
        /// </summary>
        NOT_APPLICABLE = 6
    }
}
