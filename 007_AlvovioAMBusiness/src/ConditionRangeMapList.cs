using System;
using System.Linq.Expressions;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// ConditionRangeMapList (editable child list).<br/>
    /// This is a generated base class of <see cref="ConditionRangeMapList"/> business object.
    /// </summary>
    /// <remarks>
    /// This class contains <see cref="ConditionRangeMap"/> objects.
    /// </remarks>
    [Serializable]
    public class ConditionRangeMapList : BusinessListBase<ConditionRangeMapList, ConditionRangeMap>
    {
        #region Collection Business Methods
        public void Remove()
        {
            // This removes the first item in the list and stops. On an empty list it does nothing.
            // The break also avoids changing the list while it is still being enumerated.
            foreach (var condRangeMap in this)
            {
                Remove(condRangeMap);
                break;
            }
        }

        /// <summary>
        /// Determines whether a <see cref="ConditionRangeMap"/> item is in the collection.
        /// </summary>
        /// <returns>True if the ConditionRangeMap is a member of the collection.</returns>
        public bool Contains()
        {
            // This returns true as soon as any item exists, so it is the same as checking whether
            // the list is non-empty.
            foreach (ConditionRangeMap condRangeMap in this)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether a <see cref="ConditionRangeMap"/> item is in the collection's DeletedList.
        /// </summary>
        /// <returns>True if the ConditionRangeMap is a member of the collection's DeletedList.</returns>
        public bool ContainsDeleted()
        {
            // This is true whenever the deleted list holds any item, no matter which one.
            foreach (var deletedConditionRangeMap in DeletedList)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="ConditionRangeMapList"/> collection.
        /// </summary>
        /// <returns>A reference to the created <see cref="ConditionRangeMapList"/> collection.</returns>
        public static ConditionRangeMapList NewConditionRangeMapList()
        {
            return DataPortal.Create<ConditionRangeMapList>();
        }

        /// <summary>
        /// Factory method. Loads a <see cref="ConditionRangeMapList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="ConditionRangeMapList"/> collection.</returns>
        public static ConditionRangeMapList GetConditionRangeMapList()
        {
            return DataPortal.Fetch<ConditionRangeMapList>();
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Prevents a default instance of the <see cref="ConditionRangeMapList"/> class from being created.
        /// </summary>
        private ConditionRangeMapList()
        {
            /* require use of factory methods */
            var rlce = RaiseListChangedEvents;
            // List-changed events are turned off while the flags are set, then the earlier setting
            // is restored, so bound controls get no events during construction.
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Loads the <see cref="ConditionRangeMapList"/> collection item from the database.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetConditionRangeMapList", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);

                    // The reader opens and is consumed while the connection manager is still in
                    // scope. Loading outside this block would run on a closed connection.
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Loads a <see cref="ConditionRangeMapList"/> collection item from the given SafeDataReader.
        /// </summary>
        /// <param name="cmd">The SqlCommand.</param>
        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            var rlce = RaiseListChangedEvents;
            // Events are held back during the bulk load so bound UI gets no event per row. The
            // earlier setting is put back afterwards, not forced to true.
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                // Each row becomes a child that is already marked old, so fetched items are never
                // inserted again on save.
                Add(ConditionRangeMap.GetConditionRangeMap(dr));
            }
            RaiseListChangedEvents = rlce;
        }

        /// <summary>
        /// Update all changes made to <see cref="ConditionRangeMapList"/> collection back to the database.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The connection manager stays open around the child updates, so each child's own
                // connection manager can use this same connection for the whole save.
                base.Child_Update();
            }
        }

        #endregion
    }
}
