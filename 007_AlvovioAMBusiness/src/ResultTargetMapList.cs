/*
 * Holds an editable collection of ResultTargetMap children that is fetched in full by
 * RAM.GetResultTargetMapList and saved child by child. GetResultTargetMapList goes through the
 * data portal to DataPortal_Fetch. That method reads every row into a child through
 * ResultTargetMap.GetResultTargetMap while list-change events are suppressed. Saving reaches
 * DataPortal_Update, which hands inserts, updates and deletes to the base class's Child_Update.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class ResultTargetMapList : BusinessListBase<ResultTargetMapList, ResultTargetMap>
    {
        /// <summary>
        /// Removes only the first member and does nothing on an empty list; a removed child that
        /// was loaded from the database moves to DeletedList.
        /// </summary>
        public void Remove()
        {
            foreach (ResultTargetMap listMember in this)
            {
                Remove(listMember);
                break;
            }
        }
        /// <summary>
        /// True when the list has at least one member.
        /// </summary>
        public bool Contains()
        {
            foreach (ResultTargetMap listMember in this)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True when at least one removed child is waiting in DeletedList for the next save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (ResultTargetMap listMember in DeletedList)
            {
                return true;
            }
            return false;
        }
        public static ResultTargetMapList NewResultTargetMapList()
        {
            return DataPortal.Create<ResultTargetMapList>();
        }

        public static ResultTargetMapList GetResultTargetMapList()
        {
            return DataPortal.Fetch<ResultTargetMapList>();
        }

        private ResultTargetMapList()

            : base()
        {

            // The Allow flags are set with notifications off, and the previous setting is restored
            // afterwards.
            bool oldAutoApply = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;

            RaiseListChangedEvents = oldAutoApply;
        }
        [RunLocal]
        protected void DataPortal_Fetch()
        {
            using (var configmgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetResultTargetMapList", configmgr.Connection))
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
        private void Fetch(SafeDataReader dr)
        {
            // Suppressing ListChanged during the loop prevents a notification for every Add; the
            // earlier setting is restored after the last row.
            bool oldAutoApply = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(ResultTargetMap.GetResultTargetMap(dr));
            }

            RaiseListChangedEvents = oldAutoApply;
        }

        #region Data Access - Update

        /// <summary>
        /// Child_Update from BusinessListBase saves each deleted child and then each new or changed
        /// one, inside the SqlConnectionManager using block.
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
    }
}
