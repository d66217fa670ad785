using System;

namespace Alvovio.AM.Business
{
    /// <remarks>EmailPriority</remarks>
    [Serializable]
    public enum EmailPriority
    {
        /// <summary>
        /// Value One
        /// </summary>
        Low = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Normal = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        High = 3
    }
}
