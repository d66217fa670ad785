using System;

namespace Alvovio.AM.Business
{
    /// <remarks>ArtifactTypeEnum</remarks>
    [Serializable]
    public enum ArtifactTypeEnum
    {
        /// <summary>
        /// Value One
        /// </summary>
        Reference = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Binary = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        Text = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        Attachment = 4,
    }
}
