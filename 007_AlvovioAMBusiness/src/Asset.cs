/*
 * Holds one asset as a CSLA child object, loaded from a data reader row or filled from a resolved
 * AssetInfo, and written back through stored procedures. GetAsset loads the six columns without
 * change tracking, marks the object old and checks its rules, so a fetched row counts as
 * unchanged. FillAsset goes through the property setters instead, which marks the object dirty so
 * that a later save writes it. The child insert, update and delete calls all go through Execute,
 * which opens its own connection. Execute sends the asset id, plus the other five values except on
 * delete.
 */
using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Child object for one asset row of RAM.GetAssetList (the columns the asset tree procedures
    /// also return: AssetId, AssetName, AssetVersion, AssetSubTypeName, AssetTypeId, UserSID). It
    /// is saved through AssetList. The procedure names RAM.AddAsset, RAM.UpdateAsset and
    /// RAM.DeleteAsset are the database's and are not shown anywhere in the code; they follow the
    /// RAM.Add/Update/Delete naming of every other table.
    /// </summary>
    [Serializable]
    public class Asset : BusinessBase<Asset>
    {
        #region Business Methods

        /// <summary>
        /// Each property is registered once per type through its static PropertyInfo. GetProperty,
        /// SetProperty, LoadProperty and ReadProperty use that PropertyInfo as the key.
        /// </summary>
        public static readonly PropertyInfo<Guid> AssetIdProperty = RegisterProperty<Guid>(p => p.AssetId, "Asset Id");
        public Guid AssetId
        {
            get { return GetProperty(AssetIdProperty); }
            set { SetProperty(AssetIdProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, "Name", null);
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        public static readonly PropertyInfo<string> VersionProperty = RegisterProperty<string>(p => p.Version, "Version", null);
        public string Version
        {
            get { return GetProperty(VersionProperty); }
            set { SetProperty(VersionProperty, value); }
        }

        public static readonly PropertyInfo<string> SubTypeProperty = RegisterProperty<string>(p => p.SubType, "Sub Type", null);
        public string SubType
        {
            get { return GetProperty(SubTypeProperty); }
            set { SetProperty(SubTypeProperty, value); }
        }

        public static readonly PropertyInfo<int> AssetTypeProperty = RegisterProperty<int>(p => p.AssetType, "Asset Type");
        public int AssetType
        {
            get { return GetProperty(AssetTypeProperty); }
            set { SetProperty(AssetTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> OwnerSIDProperty = RegisterProperty<string>(p => p.OwnerSID, "Owner SID", null);
        public string OwnerSID
        {
            get { return GetProperty(OwnerSIDProperty); }
            set { SetProperty(OwnerSIDProperty, value); }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Copies what an asset resolution found into the row to be saved; an asset without an
        /// owner keeps a null owner SID.
        /// </summary>
        public static void FillAsset(Asset asset, AssetInfo assetInfo)
        {
            // These setters mark the object dirty and run its rules, unlike LoadProperty in Fetch.
            asset.AssetId = assetInfo.ID;
            asset.Name = assetInfo.Name;
            asset.Version = assetInfo.Version;
            asset.SubType = assetInfo.SubType;
            // The asset type is kept as its integer value, the AssetTypeId column.
            asset.AssetType = (int)assetInfo.Type;
            asset.OwnerSID = assetInfo.Owner != null ? assetInfo.Owner.SID : null;
        }

        internal static Asset GetAsset(SafeDataReader dr)
        {
            Asset asset = new Asset();
            asset.Fetch(dr);
            // MarkOld clears the new and dirty flags, so a fetched row is updated, not inserted,
            // when it is saved.
            asset.MarkOld();
            asset.BusinessRules.CheckRules();
            return asset;
        }

        private Asset()
        {
            // Marked as a child so that only its parent list saves it, through the Child_ methods.
            MarkAsChild();
        }

        #endregion

        #region Data Access

        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(AssetIdProperty, dr.GetGuid("AssetId"));
            LoadProperty(NameProperty, dr.GetString("AssetName"));
            // SafeDataReader gives an empty string for NULL, so the nullable columns are checked
            // first to keep a null. Execute sends that null back as DBNull.
            LoadProperty(VersionProperty, !dr.IsDBNull("AssetVersion") ? dr.GetString("AssetVersion") : null);
            LoadProperty(SubTypeProperty, !dr.IsDBNull("AssetSubTypeName") ? dr.GetString("AssetSubTypeName") : null);
            LoadProperty(AssetTypeProperty, dr.GetInt32("AssetTypeId"));
            LoadProperty(OwnerSIDProperty, !dr.IsDBNull("UserSID") ? dr.GetString("UserSID") : null);
        }

        private void Child_Insert()
        {
            Execute("RAM.AddAsset", true);
        }

        private void Child_Update()
        {
            Execute("RAM.UpdateAsset", true);
        }

        private void Child_DeleteSelf()
        {
            Execute("RAM.DeleteAsset", false);
        }

        /// <summary>
        /// Runs one stored procedure on a connection of its own. It always sends the id, and sends
        /// the remaining five values only when withValues is true, as it is for insert and update.
        /// </summary>
        private void Execute(string storedProcedure, bool withValues)
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand(storedProcedure, mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The DbType is set explicitly so that the id goes as a uniqueidentifier.
                    cmd.Parameters.AddWithValue("@AssetId", ReadProperty(AssetIdProperty)).DbType = System.Data.DbType.Guid;
                    if (withValues)
                    {
                        cmd.Parameters.AddWithValue("@AssetName", ReadProperty(NameProperty));
                        // A null parameter value counts as not supplied, so nulls become
                        // DBNull.Value and are sent as SQL NULL.
                        cmd.Parameters.AddWithValue("@AssetVersion", (object)ReadProperty(VersionProperty) ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@AssetSubTypeName", (object)ReadProperty(SubTypeProperty) ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@AssetTypeId", ReadProperty(AssetTypeProperty));
                        cmd.Parameters.AddWithValue("@UserSID", (object)ReadProperty(OwnerSIDProperty) ?? DBNull.Value);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
