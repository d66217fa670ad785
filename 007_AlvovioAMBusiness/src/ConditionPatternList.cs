/*
 * Holds ConditionPattern children as an editable CSLA list, loaded from
 * RAM.GetConditionPatternList and saved by handing each child to its own insert, update or delete.
 * Loading goes DataPortal_Fetch → LoadCollection → Fetch, and each row arrives already marked as
 * an existing child.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// ConditionPatternList class contains methods to work with the collection
    /// of ConditionPattern objects
    /// </summary>    
    [Serializable()]
    public class ConditionPatternList : BusinessListBase<ConditionPatternList, ConditionPattern>
    {
        /// <summary>
        /// Removes only the first item, whatever its values. An empty list is left as it was.
        /// </summary>
        public void Remove()
        {
            foreach (ConditionPattern ConditionPattern in this)
            {
                this.Remove(ConditionPattern);
                break;
            }
        }

        /// <summary>
        /// Returns true when the list has at least one active item; no values are compared.
        /// </summary>
        public bool Contains()
        {
            foreach (ConditionPattern ConditionPattern in this)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true when at least one removed item is waiting in DeletedList.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (ConditionPattern ConditionPattern in DeletedList)
                return true;

            return false;
        }

        #region Construction
        public static ConditionPatternList NewConditionPatternList()
        {
            return DataPortal.Create<ConditionPatternList>();
        }
        public static ConditionPatternList GetConditionPatternList()
        {
            return DataPortal.Fetch<ConditionPatternList>();
        }

        #endregion

        #region Required for Factory
        /// <summary>
        /// The constructor is private, so instances come only from the factory methods. New, edit
        /// and remove are switched on while events are muted, and the earlier event setting is
        /// restored afterwards.
        /// </summary>
        private ConditionPatternList()
        {
            //Avoiding firing property change messages
            bool flag = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;

            RaiseListChangedEvents = flag;
        }
        #endregion

        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetConditionPatternList", connectionManager.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Mutes ListChanged during the bulk add and then restores the earlier setting.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool old = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(ConditionPattern.GetConditionPattern(dr));
            }
            RaiseListChangedEvents = old;
        }

        /// <summary>
        /// Unlike ConditionList, this list makes no authorization call itself. Each child's insert,
        /// update and delete method makes its own.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
    }
}
