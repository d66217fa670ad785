/*
 * Records which assets produced an error for one user, together with the state of that error;
 * ErrorAssetInfo identifies each asset by ID, name and type.
 */
namespace Alvovio.AM.Business.AMAssetSystem
{
    using System;
    using System.Collections.Generic;

    public class ErrorAssetInfo
    {
        public Guid ID { get; set; }
        public String Name { get; set; }
        public AssetType Type { get; set; }

        public ErrorAssetInfo()
        {
        }

        public ErrorAssetInfo(Guid assetId, string name, AssetType type)
        {
            ID = assetId;
            this.Name = name;
            this.Type = type;
        }
    }

    public class ErrorResolveData
    {
        public String UserSID { get; set; }
        public String UserName { get; set; }
        public List<ErrorAssetInfo> AssetList { get; set; }
        public ErrorResolveState ErrorState { get; set; }

        public ErrorResolveData()
        {
            // Starting with an empty list lets callers add assets straight away without a null
            // check.
            AssetList = new List<ErrorAssetInfo>();
        }
    }

    
}
