/*
 * Data shapes for an asset's location: PathInfo refers to another PathInfo through its own Path
 * property, forming a chain of nested entries, and ResolvedAssetPathInfo adds a resolution flag.
 */
using System;
using RAMServices.Client;


namespace Alvovio.AM.Business.AMAssetSystem
{
    public class AssetPathInfo : AssetInfo
    {
        public PathInfo Path { get; set; }
        public String ADAMPath { get; set; }
    }

    public class ResolvedAssetPathInfo : AssetPathInfo
    {
        public Boolean IsResolved { get; set; }
    }

    public class PathInfo
    {
        public Guid ID { get; set; }
        public String Name { get; set; }
        public AssetType Type { get; set; }
        public String SubType { get; set; }
        public PathInfo Path { get; set; }
    }
}
