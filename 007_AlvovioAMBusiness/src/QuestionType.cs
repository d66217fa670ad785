using System;

namespace Alvovio.AM.Business
{
    /// <remarks>QuestionType</remarks>
    [Serializable]
    public enum QuestionType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Value One
        /// </summary>
        Boolean = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Choice = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        Numeric = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        String = 4
    };
}
