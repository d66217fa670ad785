/*
 * Loads all condition-choice links through the data portal as an editable CSLA root list and saves
 * changes back through the inherited child update. DataPortal_Fetch runs one stored procedure, and
 * Fetch turns each reader row into a ConditionChoiceMap. DataPortal_Update checks roles and then
 * lets each child insert, update or delete itself.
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
    public class ConditionChoiceMapList : BusinessListBase<ConditionChoiceMapList, ConditionChoiceMap>
    {

        /// <summary>
        /// Removes just the first item and does nothing on an empty list. A loaded item moves to
        /// DeletedList and is deleted on the next save.
        /// </summary>
        public void Remove()
        {
            foreach (ConditionChoiceMap rsd1 in this)
            {
                Remove(rsd1);
                break;
            }
        }


        /// <summary>
        /// Returns true as soon as the list has any item.
        /// </summary>
        public bool Contains()
        {
            foreach (ConditionChoiceMap obj in this)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when any removed item is waiting for deletion.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (ConditionChoiceMap rsd in DeletedList)
            {
                return true;
            }
            return false;
        }

        #region Constructor
        public static ConditionChoiceMapList NewConditionChoiceMapList()
        {
            return DataPortal.Create<ConditionChoiceMapList>();
        }
        public static ConditionChoiceMapList GetConditionChoiceMapList()
        {
            return DataPortal.Fetch<ConditionChoiceMapList>();
        }

        #endregion Constructor

        #region Constructor
        private ConditionChoiceMapList()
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
                using (var cmd = SQLHelper.GetCommand("RAM.GetConditionChoiceMapList", ctx.Connection))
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
        /// Suppresses list-changed events while rows are added, then restores the earlier setting.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool OldRLCE = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(ConditionChoiceMap.GetConditionChoiceMap(dr));
            }
            RaiseListChangedEvents = OldRLCE;
        }
        #endregion
        /// <summary>
        /// The inherited Child_Update works through DeletedList first, then inserts new items and
        /// updates dirty ones.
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
