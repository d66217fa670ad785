using System;

namespace Alvovio.AM.Business
{
    /// <remarks>Model</remarks>
    [Serializable]
    public enum Model
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        MODEL_UNKNOWN = 0,
        /// <summary>
        /// Value One
        /// </summary>
        MODEL_YES_NO = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        MODEL_TRUE_FALSE = 2
    }
}
