using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using Csla.Reflection;
using System.Data;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Represents a list of SystemTarget objects.
    /// </summary>
    [Serializable()]
    public class SystemTargetList : BusinessListBase<SystemTargetList, SystemTarget>
    {
        #region Business Methods
         /// <summary>
        /// Removes a SystemTarget from the available list.
        /// </summary>
        /// <param name="id">Id of the SystemTarget to be removed.</param>
        public void Remove(Guid id)
        {
            // Only the first match is removed, and the loop ends at once so it does not keep
            // enumerating a list that has just changed. An unknown id does nothing.
            foreach (SystemTarget systemTarget in this)
            {
                if (systemTarget.Id == id)
                {
                    Remove(systemTarget);
                    break;
                }
            }
        }

        /// <summary>
        /// Determines whether a particular SystemTarget is in the list.
        /// </summary>
        /// <param name="id">Id of the SystemTarget to search for.</param>
        /// <returns>Indicates that the SystemTarget was found in the list.</returns>
        public bool Contains(Guid id)
        {
            foreach (SystemTarget systemTarget in this)
            {
                if (systemTarget.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether a particular SystemTarget, which has been marked for deletion, is in the list.
        /// </summary>
        /// <param name="id">Id of the SystemTarget to search for.</param>
        /// <returns>Indicates whether the SystemTarget was found in the list.</returns>
        public bool ContainsDeleted(Guid id)
        {
            // Checks only items removed through the list that are not yet saved, which CSLA keeps
            // in DeletedList until the next update.
            foreach (SystemTarget systemTarget in DeletedList)
            {
                if (systemTarget.Id == id)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Factory Methods
 
        public static SystemTargetList NewSystemTargetList()
        {
           return DataPortal.Create<SystemTargetList>();
        }

        /// <summary>
        /// Factory method. Loads a <see cref="SystemTargetList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="SystemTarget"/> collection.</returns>
        public static SystemTargetList GetSystemTargetList()
        {
            return Csla.DataPortal.Fetch<SystemTargetList>();
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Change events are suppressed while the Allow flags are set, so that bound controls are
        /// not notified during construction. The previous setting is then restored.
        /// </summary>
        private SystemTargetList()
        {
            bool old = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = old;
        }
        #endregion

        #region Data Access Portal

        /// <summary>
        /// Called by the data portal for GetSystemTargetList, through CSLA's naming convention.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetSystemTargetList", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    this.LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Loads a <see cref="SystemTargetList"/> collection.
        /// </summary>
        /// <param name="cmd">The command object.</param>
        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }
        /// <summary>
        /// Loads a <see cref="SystemTargetList"/> collection from the database.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            // Events are off while rows are added, so one notification is not raised per row. Each
            // row becomes a child marked old, so nothing is inserted again on save.
            bool old = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(SystemTarget.GetSystemTarget(dr));
            }
            RaiseListChangedEvents = old;
        }

        /// <summary>
        /// The outer SqlConnectionManager keeps one connection open, which each child's insert,
        /// update or delete reuses while Child_Update walks the list.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
        #endregion
    }
}
