/*
 * Pairs an asset GUID with a float score; the default value holds Guid.Empty and zero.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct RAMComplianceScorePair
    {
        public RAMComplianceScorePair(Guid assetGUID, float score)
        {
            this.AssetGUID = assetGUID;
            this.Score = score;
        }

        public Guid AssetGUID;
        public float Score;
    }
}
