using System;

namespace Alvovio.AM.Business
{
    /// <remarks>AssetType</remarks>
    [Serializable]
    public enum AssetType
    {
        /// <summary>
        /// Value One
        /// </summary>
        Folder = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        Asset_Group = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        Asset = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        Business_Asset = 4,
    }
}
