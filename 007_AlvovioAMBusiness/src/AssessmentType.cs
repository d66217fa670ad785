using System;

namespace Alvovio.AM.Business
{
    /// <remarks>AssessmentType</remarks>
    [Serializable]
    public enum AssessmentType
    {
        /// <summary>
        /// Value 1
        /// </summary>
        AssetCompliance = 1,
        /// <summary>
        /// Value 2
        /// </summary>
        UserAssessment = 2
    }
}
