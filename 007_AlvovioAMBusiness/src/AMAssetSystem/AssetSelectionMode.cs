namespace Alvovio.AM.Business.AMAssetSystem
{
    /// <remarks>AssetSelectionMode</remarks>
    public enum AssetSelectionMode
    {
        /// <summary>
        /// Value One
        /// </summary>
        BAOnly = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        PAOnly = 2
    }
}
