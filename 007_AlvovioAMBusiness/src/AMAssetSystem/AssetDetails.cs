namespace Alvovio.AM.Business.AMAssetSystem
{
    using System;
    using System.Runtime.Serialization;

    #region Usage

    /// <summary>
    /// This class would be used as base class for multiple classes which contains asset detail.
    /// </summary>
    public class AssetDetails
    {
        /// <summary>
        /// Shared asset name for detail classes built on this type.
        /// </summary>
        public String assetName { get; set; }
    }
    #endregion

    #region Check-In/Check-Out/Get/GetTimeStamp API
    /// <summary>
    /// This data contract models the object for sending asset details as input
    /// in the check-out API
    /// </summary>
    [KnownType(typeof(AssetDetail))]
    public class AssetDetail
    {
        /// <summary>
        /// Asset detail passed to the check-out API; the same shape plus value and read-only flag
        /// is used in check-in.
        /// </summary>
        public Guid ID { get; set; }
        public AssetType Type { get; set; }
        public string DisplayName { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }

        public string AssetTypeDisplayName { get; set; }
    }

    /// <summary>
    /// This data contract models the object for sending individual asset properties as input
    /// in the check-in API
    /// </summary>
    [KnownType(typeof(IndividualAssetData))]
    public class IndividualAssetData : AssetDetail
    {
        // Value of the individual asset property
        public string Value { get; set; }

        // Indicates whether the asset property is a read-only property
        public bool ReadOnly { get; set; }
    }

    #endregion

    #region AssetHelperSessionData

    /// <summary>
    /// Per-session state for asset selection: how many assets were fetched and the selection mode
    /// in use.
    /// </summary>
    public class  AssetHelperSessionData
    {
        public int assetsFetched { get; set; }
        public AssetSelectionMode assetSelectionMode { get; set; }
    }

    #endregion
}
