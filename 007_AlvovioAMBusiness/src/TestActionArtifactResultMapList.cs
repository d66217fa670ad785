/*
 * Holds a loaded set of links between test action results and artifact results. The factory
 * methods call the data portal, which picks a DataPortal_Fetch overload by the argument's type.
 * Each overload builds a stored-procedure command and hands it to LoadCollection, which opens a
 * reader and lets Fetch add one child per row while list-change events are muted. Saving goes
 * through DataPortal_Update, which keeps a connection manager open while the base class saves each
 * child.
 */
using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class TestActionArtifactResultMapList
        : BusinessListBase<TestActionArtifactResultMapList, TestActionArtifactResultMap>
    {

        
        /// <summary>
        /// Removes the first item only, whatever its values, and does nothing on an empty list. The
        /// break leaves the loop before the enumerator can step over the changed collection, which
        /// would throw.
        /// </summary>
        public void Remove()
        {
            foreach (var item in this)
            {
                Remove(item);
                break;
            }
        }

        
        /// <summary>
        /// True as soon as one item exists, so an empty list returns false.
        /// </summary>
        public bool Contains()
        {
            foreach (var item in this)
            {
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// Same test on DeletedList, which holds removed children that were marked old and are
        /// waiting for a delete on save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (var item in DeletedList)
            {
                return true;
            }
            return false;
        }


        #region Factory Methods

        public static TestActionArtifactResultMapList NewTestActionArtifactResultMapList()
        {
            return DataPortal.Create<TestActionArtifactResultMapList>();
        }

        
        public static TestActionArtifactResultMapList GetTestActionArtifactResultMapList()
        {
            return DataPortal.Fetch<TestActionArtifactResultMapList>();
        }

        
        /// <summary>
        /// The Allow flags are set with events off, and the earlier event setting is restored
        /// afterwards instead of being forced on.
        /// </summary>
        private TestActionArtifactResultMapList()
        {
            // Prevent direct creation
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        
        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestActionArtifactResultMapList", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    // LoadCollection runs inside both using blocks, so the reader is finished
                    // before the command and the connection manager are disposed.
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
        /// Muting events keeps bound listeners from getting one change per row. The old value is
        /// put back at the end. An empty result leaves the list empty.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(TestActionArtifactResultMap.GetTestActionArtifactResultMap(dr));
            }
            RaiseListChangedEvents = rlce;
        }

        #endregion

        #region DataPortal Methods

        [RunLocal]
        protected override void DataPortal_Update()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The base Child_Update handles the deleted list first and then the active
                // children. It calls each child's Child_DeleteSelf, Child_Insert or Child_Update
                // while this manager stays open.
                base.Child_Update();
            }
            
        }

        #endregion


        //New methods
        #region fetch criteria
        [Serializable()]
        public class TestActionArtifactResultMapListForArtifactResultId
        {
            /// <summary>
            /// Set only through the constructor and exposed read-only. The class is serializable so
            /// the criteria can pass through the data portal.
            /// </summary>
            private Guid _artifactResultId;

            public Guid ArtifactResultId
            {
                get { return _artifactResultId; }
            }

            public TestActionArtifactResultMapListForArtifactResultId(Guid artifactResultId)
            {
                _artifactResultId = artifactResultId;
            }
        }
        #endregion

        /// <summary>
        /// Passing this criteria type makes the data portal choose the DataPortal_Fetch overload
        /// that takes it.
        /// </summary>
        public static TestActionArtifactResultMapList GetTestActionArtifactResultMapList(TestActionArtifactResultMapListForArtifactResultId criteria)
        {
            return DataPortal.Fetch<TestActionArtifactResultMapList>(criteria);
        }

        [RunLocal]
        protected void DataPortal_Fetch(TestActionArtifactResultMapListForArtifactResultId criteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.TestActionArtifactResultMapListForArtifactResultId", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The criteria's id is the only parameter the procedure receives, and it is
                    // typed as Guid.
                    cmd.Parameters.AddWithValue("@ArtifactResultId", criteria.ArtifactResultId).DbType = System.Data.DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
    }
}
