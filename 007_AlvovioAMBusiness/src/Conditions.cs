namespace Alvovio.AM.Business
{
    /// <remarks>Conditions</remarks>
    public enum Conditions
    {
        /// <summary>
        /// Value One
        /// </summary>
        when_true = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        when_false = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        when_choice = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        when_equals = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        when_range = 5,
        /// <summary>
        /// Value Six
        /// </summary>
        when_pattern = 6,
        /// <summary>
        /// Value Seven
        /// </summary>
        when_unknown = 7,
        /// <summary>
        /// Value Eight
        /// </summary>
        when_not_tested = 8,
        /// <summary>
        /// Value Nine
        /// </summary>
        when_not_applicable = 9,
        /// <summary>
        /// Value Ten
        /// </summary>
        when_error = 10
    }
}
