// Stand-in for the maker's client of the asset server (RAM.AssetSystemLib and
// Alvovio.CCS.ContainerBusinessLayer). The asset server is a host this machine lacks: this plain
// stand-in answers as an asset server that holds no assets, groups or folders, with only the
// members this repository calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Alvovio.CCS.ContainerBusinessLayer;

namespace RAM.AssetSystemLib
{
    [Flags]
    public enum ResolveAssetType
    {
        ResolveAsset = 1,
        ResolveBussinessAsset = 2,
        FolderAssetsOnly = 4,
        FolderAssetGroupsOnly = 8,
        FolderBusinessAssetsOnly = 16,
        BothChildAssetsAndGroups = FolderAssetsOnly | FolderAssetGroupsOnly,
        AllAssetDetails = 32
    }

    public enum AssetSchemaType
    {
        BusinessAsset,
        WindowsMember
    }

    public enum SelectionType
    {
        NotSelected = 0,
        FullySelected = 1,
        PartiallySelected = 2
    }

    public static class AssetBusinessLayerConstants
    {
        public static class AssetBaseTypeAttributes
        {
            public const string Owner = "owner";
        }
    }

    public interface IGenericAsset
    {
        AssetSchemaType SchemaType { get; }
        string DN { get; }
        string LdapSchemaObjectClassDisplayName { get; }
        string Guid { get; }
        object GetEX(string attributeName);
    }

    public delegate void AssetHandler(IList<IGenericAsset> assets);

    /// <summary>A connection to the asset server named by Initialize.</summary>
    public class CCSAssetSystem
    {
        public string Server { get; private set; }
        public string Port { get; private set; }

        public void Initialize(string server, string port)
        {
            Server = server;
            Port = port;
        }

        public void ResolveAssets(Guid parent, AssetHandler handler, ResolveAssetType type)
        {
            handler(new List<IGenericAsset>());
        }

        public DataSet GetBusinessAssetAssociations(Guid businessAsset, ResolveAssetType type) { return new DataSet(); }
        public DataSet GetAllAssetsForGroup(Guid group) { return new DataSet(); }
        public DataSet EnumerateAssetGroups(string path, string filter) { return new DataSet(); }
        public List<FolderDetails> EnumerateFolders(FolderDetails parent) { return new List<FolderDetails>(); }
        public IDictionary GetAllAssetTypesAndDisplayNames() { return new Hashtable(); }
        public string GetStringAssetAttribute(string dn, string attributeName) { return null; }
        public bool IsAssetExists(Guid asset) { return false; }

        public FolderDetails GetAssetSystemRootFolder()
        {
            return new FolderDetails { FolderID = Guid.Empty, Name = string.Empty, FullPath = string.Empty };
        }
    }

    /// <summary>The same server through static calls; its data sets use these column names.</summary>
    public static class AssetSystem
    {
        public const string ObjectGUIDKey = "objectGUID";
        public const string DistinguishedNameKey = "distinguishedName";

        public static void Initialize(string server, string port, bool secure) { }
        public static DataSet EnumerateAssets(string path, string filter) { return new DataSet(); }
        public static DataSet EnumerateAssetGroups(string path, string filter) { return new DataSet(); }
    }
}

namespace Alvovio.CCS.ContainerBusinessLayer
{
    public class FolderDetails
    {
        public Guid FolderID { get; set; }
        public string FullPath { get; set; }
        public string Name { get; set; }
    }
}
