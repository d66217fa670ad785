/*
 * Holds an editable, serializable collection of ResultArtifactResultMap children and moves it to
 * and from the database through the CSLA data portal. The factory methods call DataPortal.Fetch,
 * which reaches the DataPortal_Fetch overload that matches the argument. With no argument it runs
 * RAM.GetResultArtifactResultMapList; with an ArtifactResultIdCriteria it runs the filtered
 * procedure, passing the id as a Guid parameter. Both paths go through LoadCollection and Fetch,
 * which turn each reader row into a child while list-change notifications are off. Saving reaches
 * DataPortal_Update, which hands the children to the base class's Child_Update.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class ResultArtifactResultMapList : BusinessListBase<ResultArtifactResultMapList, ResultArtifactResultMap>
    {
        /// <summary>
        /// Removes only the first member, because the loop breaks after one call; on an empty list
        /// nothing happens.
        /// </summary>
        public void Remove()
        {
            foreach (ResultArtifactResultMap listMember in this)
            {
                Remove(listMember);
                break;
            }
        }
        /// <summary>
        /// Returns true as soon as the enumeration yields one member, so it answers whether the
        /// list is non-empty.
        /// </summary>
        public bool Contains()
        {
            foreach (ResultArtifactResultMap listMember in this)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Looks at CSLA's DeletedList rather than the live items, so true means at least one
        /// removed child is still waiting for the next save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (ResultArtifactResultMap listMember in DeletedList)
            {
                return true;
            }
            return false;
        }
        public static ResultArtifactResultMapList NewResultArtifactResultMapList()
        {
            return DataPortal.Create<ResultArtifactResultMapList>();
        }

        public static ResultArtifactResultMapList GetResultArtifactResultMapList()
        {
            return DataPortal.Fetch<ResultArtifactResultMapList>();
        }

        /// <summary>
        /// Private, so instances come only from the factory methods through the data portal.
        /// </summary>
        private ResultArtifactResultMapList()

            : base()
        {

            // Notifications are switched off while the Allow flags are set, so bound views see no
            // change events, and then put back to their earlier setting.
            bool oldAutoApply = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;

            RaiseListChangedEvents = oldAutoApply;
        }

        protected void DataPortal_Fetch()
        {
            using (var configmgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetResultArtifactResultMapList", configmgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Wraps the reader in SafeDataReader, whose getters return default values for database
        /// nulls, and disposes it once every row has been read.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }
        private void Fetch(SafeDataReader dr)
        {
            // Events are suppressed during the loop so each Add does not raise its own
            // ListChanged; the saved setting is restored after the last row.
            bool oldAutoApply = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(ResultArtifactResultMap.GetResultArtifactResultMap(dr));
            }

            RaiseListChangedEvents = oldAutoApply;
        }

        #region Data Access - Update

        /// <summary>
        /// Child_Update from BusinessListBase sends each deleted child and then each new or changed
        /// child through the child data portal, all inside the SqlConnectionManager using block.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Update()
        {
            using (var configmgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }

        #endregion


        #region Factory Methods

        /// <summary>
        /// Passing the criteria object makes the data portal choose the DataPortal_Fetch overload
        /// below that takes ArtifactResultIdCriteria.
        /// </summary>
        public static ResultArtifactResultMapList GetResultArtifactResultMapList(ArtifactResultIdCriteria criteria)
        {
            return DataPortal.Fetch<ResultArtifactResultMapList>(criteria);
        }

        [RunLocal]
        protected void DataPortal_Fetch(ArtifactResultIdCriteria criteria)
        {
            using (var configmgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetResultArtifactResultMapListForArtifactResultId", configmgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The id is typed as DbType.Guid, so it goes to the procedure as a
                    // uniqueidentifier.
                    cmd.Parameters.AddWithValue("@ArtifactResultId", criteria.ArtifactResultId).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Carries one artifact result id into the data portal; it is serializable so it can cross
        /// a remote portal, and its id is set only in the constructor.
        /// </summary>
        [Serializable()]
        public class ArtifactResultIdCriteria
        {
            private Guid _artifactResultId;

            public Guid ArtifactResultId
            {
                get
                {
                    return _artifactResultId;
                }
            }

            public ArtifactResultIdCriteria(Guid artifactResultId)
            {
                _artifactResultId = artifactResultId;
            }
        }


        #endregion
    }
}
