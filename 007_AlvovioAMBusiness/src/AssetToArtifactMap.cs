/*
 * Represents one link between an asset id and an artifact result id as a CSLA child object, loaded
 * from a reader row and saved by its parent list. GetAssetToArtifactMap builds an instance from
 * the current row and marks it old, so CSLA later chooses update or delete for it rather than
 * insert. The child data portal calls Child_Insert, Child_Update or Child_DeleteSelf depending on
 * whether the object is new, changed or deleted. Each of these sends both ids to a stored
 * procedure through its own connection manager.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AssetToArtifactMap : BusinessBase<AssetToArtifactMap>
    {
        #region Business Methods

        /// <summary>
        /// Registered so the property goes through CSLA's field manager, which tracks changes and
        /// runs rules.
        /// </summary>
        public static readonly PropertyInfo<Guid> AssetIdProperty =
            RegisterProperty<Guid>(p => p.AssetId, "Asset Id");

        public Guid AssetId
        {
            get { return GetProperty(AssetIdProperty); }
            set { SetProperty(AssetIdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> ArtifactResultIdProperty =
            RegisterProperty<Guid>(p => p.ArtifactResultId, "Artifact Result Id");

        public Guid ArtifactResultId
        {
            get { return GetProperty(ArtifactResultIdProperty); }
            set { SetProperty(ArtifactResultIdProperty, value); }
        }

        #endregion

        #region Factory Methods       
        /// <summary>
        /// Order matters here. Fetch loads values without marking the object dirty, MarkOld then
        /// clears the new flag so a later save becomes an update, and rules are checked last
        /// against the loaded values.
        /// </summary>
        internal static AssetToArtifactMap GetAssetToArtifactMap(SafeDataReader dr)
        {
            AssetToArtifactMap AssetArtifactmap = new AssetToArtifactMap();

            AssetArtifactmap.MarkAsChild();
            AssetArtifactmap.Fetch(dr);
            AssetArtifactmap.MarkOld();
            AssetArtifactmap.BusinessRules.CheckRules();
            return AssetArtifactmap;
        }

        /// <summary>
        /// Private, so instances come from the factory or the data portal; marking it as a child
        /// means it is saved through its parent and not on its own.
        /// </summary>
        private AssetToArtifactMap()
        {
            MarkAsChild();
        }
        #endregion

        #region Data Access
        /// <summary>
        /// Reads the current row only; the caller must already have advanced the reader with Read.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(AssetIdProperty, dr.GetGuid("AssetId"));
            LoadProperty(ArtifactResultIdProperty, dr.GetGuid("ArtifactResultId"));
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// RunLocal keeps the insert in the calling process; it adds the link row using both ids.
        /// </summary>
        [Csla.RunLocalAttribute]
        private void Child_Insert()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddAssetToArtifactMap", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssetId", ReadProperty(AssetIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();

                }
            }
        }

        /// <summary>
        /// Sends the same two ids as the insert, so the procedure receives the pair as it stands
        /// now.
        /// </summary>
        private void Child_Update()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateAssetToArtifactMap", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssetId", ReadProperty(AssetIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }

            }
        }

        /// <summary>
        /// Removes the link identified by the asset id and the artifact result id together.
        /// </summary>
        [Csla.RunLocalAttribute]
        private void Child_DeleteSelf()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteAssetToArtifactMap", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssetId", ReadProperty(AssetIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ArtifactResultId", ReadProperty(ArtifactResultIdProperty)).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();

                }
            }
        }
        #endregion
    }
}
