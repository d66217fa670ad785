namespace Alvovio.AM.Business
{
    /// <remarks>ResultType</remarks>
    public enum ResultType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        NORESULT = 0,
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
        NOT_APPLICABLE = 4
    }
}
