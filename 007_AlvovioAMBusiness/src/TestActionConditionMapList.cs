/*
 * Holds mappings between test actions and conditions. There are two fetch paths, one unfiltered
 * and one filtered by test action id. Each builds a stored-procedure command for LoadCollection,
 * which reads the rows into children through Fetch. DataPortal_Update runs the admin-or-power-user
 * check and then has the base class save every child, and each child runs the same check again
 * before its own procedure.
 */
using Csla;
using Csla.Data;
using System;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class TestActionConditionMapList
        : BusinessListBase<TestActionConditionMapList, TestActionConditionMap>
    {
        

        /// <summary>
        /// Removes the first item only and does nothing if the list is empty; the break stops the
        /// loop before the changed collection is enumerated again.
        /// </summary>
        public void Remove()
        {
            foreach (TestActionConditionMap item in this)
            {
                Remove(item);
                break;
            }
        }

        
        /// <summary>
        /// Returns true once any item is found, so the result only tells whether the list is
        /// non-empty.
        /// </summary>
        public bool Contains()
        {
            foreach (TestActionConditionMap item in this)
            {
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// Looks at DeletedList, the removed items still waiting for their delete on save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (TestActionConditionMap item in DeletedList)
            {
                return true;
            }
            return false;
        }

        #region Factory Methods

        public static TestActionConditionMapList NewTestActionConditionMapList()
        {
            return DataPortal.Create<TestActionConditionMapList>();
        }

        
        public static TestActionConditionMapList GetTestActionConditionMapList()
        {
            return DataPortal.Fetch<TestActionConditionMapList>();
        }

        
        /// <summary>
        /// Event raising is paused while the Allow flags change, then restored to its earlier
        /// value.
        /// </summary>
        private TestActionConditionMapList()
        {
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
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestActionConditionMapList", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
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
        /// Events stay muted while rows are added, so listeners get no change per row; a result
        /// with no rows leaves the list empty.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(TestActionConditionMap.GetTestActionConditionMap(dr));
            }
            RaiseListChangedEvents = rlce;
        }
        #endregion

        #region DataPortal Methods

        protected override void DataPortal_Update()
        {
            // The check runs before the connection manager opens. The base Child_Update then
            // processes deleted items before active ones.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                base.Child_Update();
            }
        }

        // New Methods

        public static TestActionConditionMapList GetTestActionConditionMapListForTestActionId(string strTestActionId)
        {
            // A null or empty id falls back to the unfiltered fetch. An empty string runs
            // RAM.GetTestActionConditionMapList and returns every mapping, while a non-empty id
            // goes through the string overload of DataPortal_Fetch.
            if (!string.IsNullOrEmpty(strTestActionId))
            {
                return DataPortal.Fetch<TestActionConditionMapList>(strTestActionId);
            }
            else
            {
                return DataPortal.Fetch<TestActionConditionMapList>();
            }
        }
        /// <summary>
        /// The data portal picks this overload for a string argument. The id's SQL type is inferred
        /// from the string value, because no DbType is set.
        /// </summary>
        protected void DataPortal_Fetch(string strTestActionId)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestActionConditionMapListForTestActionId", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.Parameters.Add(new SqlParameter("@TestActionId", strTestActionId));
                    LoadCollection(cmd);
                }
            }
        }


        #endregion
    }
}
