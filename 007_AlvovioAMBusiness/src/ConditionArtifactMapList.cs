/*
 * Holds the condition-artifact links as an editable CSLA root list. The static factories go
 * through the data portal, which calls the matching DataPortal_Fetch overload. Both overloads run
 * a stored procedure, one of them filtered by a condition id, and pass the reader to Fetch, which
 * builds one child per row. Saving calls DataPortal_Update, which runs the inherited Child_Update
 * to delete removed items and to insert or update the rest.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.ServiceModel;
using Alvovio.AM.Util;


namespace Alvovio.AM.Business
{
    [Serializable]
    public class ConditionArtifactMapList : BusinessListBase<ConditionArtifactMapList, ConditionArtifactMap>
    {

        /// <summary>
        /// Removes only the first item and leaves an empty list unchanged. As with any CSLA list
        /// removal, an item that was loaded from the database moves to DeletedList and is deleted
        /// on the next save.
        /// </summary>
        public void Remove()
        {
            foreach (ConditionArtifactMap rsd1 in this)
            {
                Remove(rsd1);
                break;
            }
        }


        /// <summary>
        /// Returns true when the list holds at least one item. This parameterless overload never
        /// compares items.
        /// </summary>
        public bool Contains()
        {
            foreach (ConditionArtifactMap obj in this)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when at least one removed item is waiting in DeletedList to be deleted on
        /// save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (ConditionArtifactMap rsd in DeletedList)
            {
                return true;
            }
            return false;
        }

        #region Constructor
        public static ConditionArtifactMapList NewConditionArtifactMapList()
        {
            return DataPortal.Create<ConditionArtifactMapList>();
        }
        public static ConditionArtifactMapList GetConditionArtifactMapList()
        {
            return DataPortal.Fetch<ConditionArtifactMapList>();
        }
        public static ConditionArtifactMapList GetConditionArtifactMapList(Guid conditionId)
        {
            return DataPortal.Fetch<ConditionArtifactMapList>(conditionId);
        }
        #endregion Constructor

        #region Constructor
        /// <summary>
        /// List-changed events are switched off while the edit permissions are set and then
        /// restored, so construction raises no notifications.
        /// </summary>
        private ConditionArtifactMapList()
        {
            bool OldRLCE = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = OldRLCE;
        }
        #endregion

        #region Child Data Access
        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetConditionArtifactMapList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);
                }
            }
        }
        /// <summary>
        /// Same flow as the unfiltered fetch, but the procedure receives the condition id, so only
        /// that condition's links are loaded.
        /// </summary>
        protected void DataPortal_Fetch(Guid conditionId)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetConditionArtifactMapListOnConditionId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", conditionId).DbType = DbType.Guid;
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
        /// Events stay off while rows are added, so bound views are not notified once per row. The
        /// earlier setting is restored after the last row.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool OldRLCE = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(ConditionArtifactMap.GetConditionArtifactMap(dr));
            }
            RaiseListChangedEvents = OldRLCE;
        }
        #endregion
        /// <summary>
        /// Checks roles once for the whole save. Each child insert and update then runs its own
        /// check as well.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                this.Child_Update();
            }
        }
    }
}
