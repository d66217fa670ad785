/*
 * Loads all condition equals values through the data portal as an editable CSLA root list.
 * DataPortal_Fetch runs one stored procedure, and Fetch makes a ConditionEquals from each row.
 * DataPortal_Update checks roles and lets the inherited child update delete removed items, then
 * insert or update the rest.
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
    public class ConditionEqualsList : BusinessListBase<ConditionEqualsList, ConditionEquals>
    {

        /// <summary>
        /// Removes only the first item, if there is one. A loaded item goes to DeletedList and is
        /// deleted on save.
        /// </summary>
        public void Remove()
        {
            foreach (ConditionEquals rsd1 in this)
            {
                Remove(rsd1);
                break;
            }
        }


        /// <summary>
        /// Returns true when the list has at least one item.
        /// </summary>
        public bool Contains()
        {
            foreach (ConditionEquals obj in this)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when a removed item awaits deletion.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (ConditionEquals rsd in DeletedList)
            {
                return true;
            }
            return false;
        }

        #region Constructor
        public static ConditionEqualsList NewConditionEqualsList()
        {
            return DataPortal.Create<ConditionEqualsList>();
        }
        public static ConditionEqualsList GetConditionEqualsList()
        {
            return DataPortal.Fetch<ConditionEqualsList>();
        }

        #endregion Constructor

        #region Constructor
        private ConditionEqualsList()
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
                using (var cmd = SQLHelper.GetCommand("RAM.GetConditionEqualsList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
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
        /// Turns list-changed events off while rows are added, then restores the earlier setting.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool OldRLCE = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(ConditionEquals.GetConditionEquals(dr));
            }
            RaiseListChangedEvents = OldRLCE;
        }
        #endregion
        /// <summary>
        /// Child_Update deletes DeletedList entries first, then inserts new items and updates dirty
        /// ones.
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
