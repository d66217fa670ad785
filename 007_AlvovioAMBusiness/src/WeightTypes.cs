using System;

namespace Alvovio.AM.Business
{
    /// <remarks>WeightTypes</remarks>
    [Serializable]
    public enum WeightTypes
    {
        /// <summary>
        /// Value One
        /// </summary>
        Importance = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Severity = 2
    }
}
