/*
 * Extends the shared invitation data contract with the assets an invitation covers and how they
 * were selected, both serialized as data members.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.AM.Business
{
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class AssetComplinaceInvitationInfo:InvitationInfo
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<AssetInfo> AssetInfoList{get;set;}

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AMAssetSystem.AssetSelectionMode AssetSelectionMode { get; set; }
    }
}
