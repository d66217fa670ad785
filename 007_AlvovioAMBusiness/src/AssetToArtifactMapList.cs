/*
 * Holds AssetToArtifactMap children and loads all of them from one stored procedure. The static
 * factories go through the data portal. DataPortal_Fetch runs the command, LoadCollection wraps
 * the reader, and Fetch adds one child per row with list-change events paused. Saving runs locally
 * and lets CSLA save each child.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AssetToArtifactMapList : BusinessListBase<AssetToArtifactMapList, AssetToArtifactMap>
    {
        #region Business Methods
        public void Remove()
        {
            foreach (AssetToArtifactMap AssetArtifactmap in this)
            {
            }
        }

        public bool Contains()
        {
            foreach (AssetToArtifactMap AssetArtifactmap in this)
            {
            }
            return false;
        }

        public bool ContainsDeleted()
        {
            foreach (AssetToArtifactMap AssetArtifactmap in DeletedList)
            {
            }
            return false;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates an empty list through the data portal, because the constructor is private.
        /// </summary>
        public static AssetToArtifactMapList NewAssetToArtifactMapList()
        {
            return DataPortal.Create<AssetToArtifactMapList>();
        }

        public static AssetToArtifactMapList GetAssetToArtifactMapList()
        {
            return DataPortal.Fetch<AssetToArtifactMapList>();
        }

        /// <summary>
        /// The notification setting is saved and restored, so setting the Allow flags raises no
        /// change event.
        /// </summary>
        private AssetToArtifactMapList()
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }
        #endregion

        #region Data Access
        /// <summary>
        /// RunLocal keeps this fetch in the calling process; the procedure takes no parameters.
        /// </summary>
        [Csla.RunLocalAttribute]
        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetAssetToArtifactMapList", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Each row becomes a child that the factory has already marked old, so saving a freshly
        /// loaded list writes nothing until items change.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(AssetToArtifactMap.GetAssetToArtifactMap(dr));
            }
            RaiseListChangedEvents = rlce;
        }

        /// <summary>
        /// Child_Update saves each child according to its state, calling Child_Insert, Child_Update
        /// or Child_DeleteSelf on AssetToArtifactMap.
        /// </summary>
        [Csla.RunLocalAttribute]
        protected override void DataPortal_Update()
        {
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
        #endregion
    }
}
