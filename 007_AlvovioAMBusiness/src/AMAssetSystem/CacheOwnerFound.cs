namespace Alvovio.AM.Business.AMAssetSystem
{
    /// <remarks>CacheOwnerFound</remarks>
    public enum CacheOwnerFound
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        NotInCache = 0,
        /// <summary>
        /// Value One
        /// </summary>
        InDBList = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        InCacheList = 2
    }
}
