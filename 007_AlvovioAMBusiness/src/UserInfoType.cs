using System;

namespace Alvovio.AM.Business
{
    /// <remarks>UserInfoType</remarks>
    [Serializable]
    public enum UserInfoType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Value One
        /// </summary>
        User = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Group = 2
    }
}
