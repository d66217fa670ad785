/*
 * Holds ConditionType items as a CSLA editable list, with lookups, removal and deleted-item checks
 * keyed on the byte Id. Fetching runs a stored procedure and turns each row into a child through
 * ConditionType.GetConditionType. Saving hands the list's items to the base class, which routes
 * each one to the child's own insert, update or delete method. Both fetch and save check for admin
 * or power users first.
 */
using System;
using System.Linq.Expressions;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
namespace Alvovio.AM.Business
{
    [Serializable]
    public class ConditionTypeList : BusinessListBase<ConditionTypeList, ConditionType>
    {
        #region Collection Business Methods

        /// <summary>
        /// Only the first item with a matching Id is removed, and the break leaves the loop before
        /// the changed list is enumerated again. An Id with no match leaves the list unchanged.
        /// </summary>
        public void Remove(byte id)
        {
            foreach (var condType in this)
            {
                if (condType.Id == id)
                {
                    Remove(condType);
                    break;
                }
            }
        }

        public bool Contains(byte id)
        {
            foreach (var condType in this)
            {
                if (condType.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// DeletedList holds items removed from the list that are still waiting to be deleted on
        /// save, so an Id removed through Remove(byte) can show up here.
        /// </summary>
        public bool ContainsDeleted(byte id)
        {
            foreach (var deletedCategory in DeletedList)
            {
                if (deletedCategory.Id == id)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Factory Methods

        public static ConditionTypeList NewConditionTypeList()
        {
            return DataPortal.Create<ConditionTypeList>();
        }

        public static ConditionTypeList GetConditionTypeList()
        {
            return DataPortal.Fetch<ConditionTypeList>();
        }

        #endregion
        #region Constructor

        private ConditionTypeList()
        {
            // The old RaiseListChangedEvents value is saved and put back, so setting the Allow
            // flags raises no list-change notifications.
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
        /// Loads the <see cref="ConditionTypeList"/> collection item from the database.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            // The role check comes before any connection or command is created.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetConditionTypeList", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Loads a <see cref="ConditionTypeList"/> collection item from the given SafeDataReader.
        /// </summary>
        /// <param name="cmd">The SqlCommand.</param>
        private void LoadCollection(SqlCommand cmd)
        {
            // The reader is disposed after every row has been read, before the outer using blocks
            // dispose the command and the connection.
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // Notifications are off while rows are added, so bound listeners get no event per row;
            // afterwards the caller's earlier setting is restored.
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(ConditionType.GetConditionType(dr));
            }
            RaiseListChangedEvents = rlce;
        }

        /// <summary>
        /// Update all changes made to <see cref="ConditionTypeList"/> collection back to the database.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            // A connection manager is kept open while base.Child_Update saves the deleted and
            // current items.
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                base.Child_Update();
            }
        }
        #endregion
    }
}
