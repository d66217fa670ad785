using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
namespace Alvovio.AM.Business
{
    /// <summary>
    /// The ArtifactValueList class contains a list of <see cref="ArtifactValue"/> objects.
    /// </summary>
    [Serializable]
    public class ArtifactValueList : BusinessListBase<ArtifactValueList, ArtifactValue>
    {

        #region Public Methods

        #region Remove
        /// <summary>
        /// Removes the object from the collection of ArtifactValues, syncing
        /// with DB if the parent method is mapped to Child_DeleteSelf
        /// </summary>
        /// <param name="id">ArtifactResultId of the ArtifactValue to be removed</param>
        public void Remove(Guid id)
        {
            // Only the first match is removed; the break is needed because removing from the list
            // during enumeration would break the foreach.
            foreach (ArtifactValue artifactValue in this)
            {
                if (artifactValue.ArtifactResultId == id)
                {
                    // BusinessListBase moves a removed item that is not new into DeletedList, so
                    // Child_DeleteSelf runs on the next save.
                    Remove(artifactValue);
                    break;
                }
            }
        }
        #endregion

        #region Contains

        /// <summary>
        /// Determines whether the collection of ArtifactResults contains a 
        /// specific ArifactResult object.
        /// </summary>
        /// <param name="id">ArtifactResultId of the Artifact to look for</param>
        /// <returns></returns>
        public bool Contains(Guid id)
        {
            foreach (ArtifactValue artifactValue in this)
            {
                if (artifactValue.ArtifactResultId == id)
                    return true;
            }
            return false;
        }
        #endregion

        #region ContainsDeleted

        /// <summary>
        /// Determines whether the collection of deleted artifact results 
        /// contain a specific ArtifactResult object.
        /// </summary>
        /// <param name="id">ArtifactResultId of the Artifact to look for</param>
        /// <returns></returns>
        public bool ContainsDeleted(Guid id)
        {
            // Searches only items removed since the last save that were not new; new items removed
            // before a save are dropped outright.
            foreach (ArtifactValue artifactValue in DeletedList)
            {
                if (artifactValue.ArtifactResultId == id)
                    return true;
            }
            return false;
        }
        #endregion

        #endregion

        #region Factory Methods

        public static ArtifactValueList NewArtifactValueList()
        {
            return DataPortal.Create<ArtifactValueList>();
        }

        public static ArtifactValueList GetArtifactValueList()
        {
            return DataPortal.Fetch<ArtifactValueList>();
        }

        /// <summary>
        /// Private to force use of the factory methods; events are suspended while the flags are
        /// set, then restored.
        /// </summary>
        private ArtifactValueList()
        {
            bool rlce = base.RaiseListChangedEvents;
            base.RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            base.RaiseListChangedEvents = rlce;
        }

        #endregion

        #region Data Access

        #region Fetch

        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetArtifactValueList", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(command);
                    LoadCollection(command);
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dr);
        }

        /// <summary>
        /// Events are suppressed during the bulk load so that bound controls are not refreshed once
        /// per row.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool rlce = base.RaiseListChangedEvents;
            base.RaiseListChangedEvents = false;
            /* add each found artifact to the collection */
            while (dr.Read())
            {
                // Each item is already marked old by GetArtifactValue, so loading leaves the list
                // free of unsaved changes.
                this.Add(ArtifactValue.GetArtifactValue(dr));
            }
            base.RaiseListChangedEvents = rlce;
        }

        #endregion

        #region Update
        /// <summary>
        /// Update the DB with all added, changed or deleted 
        /// ArtifactResult objects.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Child_Update walks deleted items first and then new or dirty ones, calling each
            // child's Child_DeleteSelf, Child_Insert or Child_Update.
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                base.Child_Update();

            }
        }
        #endregion



        public static ArtifactValueList GetArtifactValueList(Guid? artifactValueId)
        {
            return DataPortal.Fetch<ArtifactValueList>(artifactValueId);
        }
        /// <summary>
        /// Returns the RecordCount of the helper's result without any checks on invitationId.
        /// </summary>
        public static int GetArtifactsForInvitation(string invitationId)
        {
            return ExecuteStoredProcedure.GetCountOfArtifactsForInvitation(invitationId).RecordCount;
        }
        protected void DataPortal_Fetch(Guid? artifactValueId)
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                 using (SqlCommand command = SQLHelper.GetCommand("RAM.GetArtifactValueListForArtifactValueId", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Both null and Guid.Empty are sent as DBNull; the null check comes after
                    // Equals, which is fine because Equals on a null Nullable returns false
                    // instead of throwing.
                    command.Parameters.AddWithValue("@ArtifactValueId", artifactValueId.Equals(Guid.Empty) || artifactValueId == null ? DBNull.Value : (object)artifactValueId).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(command);
                    LoadCollection(command);
                }
            }
        }


        #endregion
    }
}
