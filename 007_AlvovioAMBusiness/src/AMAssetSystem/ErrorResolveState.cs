namespace Alvovio.AM.Business.AMAssetSystem
{
    /// <remarks>ErrorResolveState</remarks>
    public enum ErrorResolveState
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        UserNotFound = 0,
        /// <summary>
        /// Value One
        /// </summary>
        AssetNotFound = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        AssetContianerEmpty = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        CCSConnectionError = 3,
        /// <summary>
        /// Value Four
        /// </summary>
        UnknownError = 4
    }
}
