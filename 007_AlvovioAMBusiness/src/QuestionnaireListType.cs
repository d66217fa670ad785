using System;

namespace Alvovio.AM.Business
{
    /// <remarks>QuestionnaireListType</remarks>
    [Serializable]
    public enum QuestionnaireListType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        NewMore = 0,
        /// <summary>
        /// Value One
        /// </summary>
        NewLess = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        DelegatedMore = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        DelegatedLess = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        ResentMore = 4,
        /// <summary>
        /// Value Five
        /// </summary>
        ResentLess = 5,
        /// <summary>
        /// Value Six
        /// </summary>
        InProgressMore = 6,
        /// <summary>
        /// Value Seven
        /// </summary>
        InProgressLess = 7,
        /// <summary>
        /// Value Eight
        /// </summary>
        DueDateMore = 8,
        /// <summary>
        /// Value Nine
        /// </summary>
        DueDateLess = 9,
        /// <summary>
        /// Value Ten
        /// </summary>
        CompletedMore = 10,
        /// <summary>
        /// Value Eleven
        /// </summary>
        CompletedLess = 11,
        /// <summary>
        /// Value Twelve
        /// </summary>
        All = 12
    };
}
