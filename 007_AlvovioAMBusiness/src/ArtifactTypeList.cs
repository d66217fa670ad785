using System;
using System.Linq;
using Csla;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;
namespace Alvovio.AM.Business
{
    /// <summary>
    /// This class represents the available ArtifactTypes in the system. It represents a collection 
    /// of ArtifactType Business Objects.
    /// </summary>
    [Serializable]
    public class ArtifactTypeList : ReadOnlyListBase<ArtifactTypeList, ArtifactType>
    {
        #region Public Methods
        /// <summary>
        /// Determines whether the collection of ArtifactTypes contains a 
        /// specifc AtifactType object.
        /// </summary>
        /// <param name="id">Id of the ArtifactType to look for</param>
        /// <returns>True if the ArtifactType exists, False if does not.</returns>
        public bool Contains(byte id)
        {
            // Linear scan over the loaded types; the result reflects only what was fetched, not
            // the current database.
            foreach (ArtifactType artifactType in this)
            {
                if (artifactType.Id == id)
                    return true;
            }
            return false;
        }
        #endregion

        #region Static Factory Methods
        /// <summary>
        /// Returns a list of all the Avalailable Artifact Types
        /// </summary>
        /// <returns>An Instance of the ArtifactTypeList</returns>
        public static ArtifactTypeList GetArtifactTypeList()
        {
            // Goes through the CSLA data portal, which invokes DataPortal_Fetch below.
            return DataPortal.Fetch<ArtifactTypeList>();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// List-changed events are suspended while the flags are set so that bound UI sees no
        /// intermediate notifications, and the prior setting is restored afterwards.
        /// </summary>
        private ArtifactTypeList()
        {
            bool rlce = base.RaiseListChangedEvents;
            base.RaiseListChangedEvents = false;
            // The list is read-only to callers: no adding, editing or removing of items.
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            base.RaiseListChangedEvents = rlce;
        }

        #endregion

        #region Data Access


        /// <summary>
        /// Load all existing ArtifactTypes
        /// </summary>
        protected void DataPortal_Fetch()
        {
            // The connection manager is disposed with the using block, so the reader must be fully
            // consumed inside LoadCollection before it closes.
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetArtifactTypeList", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(command);
                    LoadCollection(command);
                }
            }
        }

        /// <summary>
        /// Loads The Artifact Type Collection
        /// </summary>
        /// <param name="cmd">The Database command which we're executing</param>
        private void LoadCollection(SqlCommand cmd)
        {
            // The reader is disposed after Fetch, so each row has to be copied into an
            // ArtifactType before the next one is read.
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dr);
        }

        /// <summary>
        /// Internal Fetch method used to Load all of the artifact Types
        /// </summary>
        /// <param name="dr">DataReader Instance containing data from persistent store</param>
        private void Fetch(SafeDataReader dr)
        {
            /* set the list to non-read only state */
            IsReadOnly = false;
            // ReadOnlyListBase rejects Add while IsReadOnly is true, which is why it is lifted
            // here and set back afterwards.
            bool rlce = base.RaiseListChangedEvents;
            base.RaiseListChangedEvents = false;
            while (dr.Read())
            {
                //Add each ArtifactType to the Collection.
                Add(ArtifactType.GetArtifactType(dr));
            }
            /* set the list back to read only state */
            base.RaiseListChangedEvents = rlce;
            // If a row fails to load, this line is skipped and the list stays writable with events
            // suppressed.
            IsReadOnly = true;
        }

        #endregion


    }
}
