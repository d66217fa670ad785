/*
 * Adds an optional parent id to asset data, where null means no parent.
 */
using System;

namespace Alvovio.AM.Business
{
    [Serializable]
    [System.Runtime.Serialization.DataContract()]
    public class AssetInfoEx:AssetInfo
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<Guid> ParentId { get; set; }
    }
}
