/*
 * Describes an asset by names, schema type, object GUID and group flag, comparing and hashing by
 * ObjectGUID alone.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct GenericAsset
    {
        public string DistinguishedName;
        public string DisplayName;
        public string SchemaType;
        public string ObjectGUID;
        public bool IsGroup;

        public override bool Equals(object obj)
        {
            // A null argument compares against a default asset whose ObjectGUID is null; a null
            // ObjectGUID on this instance throws.
            GenericAsset asset = obj == null ? default(GenericAsset) : (GenericAsset)obj;
            return this.ObjectGUID.Equals(asset.ObjectGUID);
        }

        public override int GetHashCode()
        {
            return this.ObjectGUID.GetHashCode();
        }
    }
}
