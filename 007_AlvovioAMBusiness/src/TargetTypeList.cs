using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using Csla.Reflection;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Represents a list of TargetType objects.
    /// </summary>
    [Serializable()]
    public class TargetTypeList : ReadOnlyListBase<TargetTypeList, TargetType>
    {
        #region Business Methods
         /// <summary>
        /// Determines whether a particular TargetType is in the list.
        /// </summary>
        /// <param name="id">Id of the target type to search for.</param>
        /// <returns>Indicates that the TargetType was found in the list.</returns>
        public bool Contains(byte id)
        {
            foreach (TargetType type in this)
            {
                if (type.Id == id)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Loads a <see cref="TargetTypeList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="TargetTypeList"/> collection.</returns>
        public static TargetTypeList GetTargetTypeList()
        {
            return Csla.DataPortal.Fetch<TargetTypeList>();
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TargetTypeList"/> class.
        /// </summary>
        /// <remarks> Do not use to create a TargetTypeList. Use GetTargetTypeList() instead. </remarks>
        private TargetTypeList()
        {
            bool old = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            // Read-only reference data, so bound lists cannot add, edit or remove items.
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = old;
        }
        #endregion

        #region Data Access Portal

        /// <summary>
        /// Called by the data portal for GetTargetTypeList, through CSLA's naming convention.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetTargetTypeList", mgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    this.LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Loads a <see cref="TargetTypeList"/> collection.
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
        /// Loads a <see cref="TargetTypeList"/> collection from the database.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            // doing this to set the IsReadonly to false so that the Collection can be built
            IsReadOnly = false;
            // IsReadOnly has to be false before Add, otherwise ReadOnlyListBase rejects it, and it
            // is set back to true afterwards. If a row throws, the list stays writable.
            bool old = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(TargetType.GetTargetType(dr));
            }
            RaiseListChangedEvents = old;
            // restore the IsReadonly value to true
            IsReadOnly = true;
        }
        #endregion
    }
}
