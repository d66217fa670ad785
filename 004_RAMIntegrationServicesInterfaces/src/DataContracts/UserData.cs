/*
 * Describes one invited user by ID, by arbitrary string key-value properties and by a list of
 * assets. Each asset gives a path, filter, display name and group flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RAM.IntegrationServices.Interfaces.DataContracts
{
    [DataContract]
    public class UserData
    {
        [DataMember]
        public string UserID { get; set; }
        /// <summary>
        /// Serialized as an array of KeyValuePair rather than a dictionary, so duplicate keys
        /// survive the trip.
        /// </summary>
        [DataMember]
        public KeyValuePair<string,string>[] Properties { get; set; }
        [DataMember]
        public CCSAssetInfo[] Assets { get; set; }
    }

    [DataContract]
    public class CCSAssetInfo
    {
        [DataMember]
        public string AssetPath { get; set; }
        [DataMember]
        public string AssetFilter { get; set; }
        [DataMember]
        public bool IsAssetGroup { get; set; }
        [DataMember]
        public string AssetDisplayName { get; set; }
    }
}
