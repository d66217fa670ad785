/*
 * Holds a collection of weight-system child items with create, fetch and save through the CSLA
 * data portal. Fetching runs one of two stored procedures: one returns every row, the other
 * returns the rows for one OcilId. Both feed the same reader loop, which turns each row into an
 * existing child. Saving checks authorization and then lets CSLA walk the children, deleting
 * removed items and inserting or updating the rest. Helper methods look up items by Guid Id in the
 * active list and in DeletedList.
 */
namespace Alvovio.AM.Business
{
    using System;
    using Csla;
    using System.Data.SqlClient;
    using Csla.Serialization;
    using Csla.Data;
    using System.ComponentModel;
    using System.Data;

    [Serializable()]
    public class WeightSystemList : BusinessListBase<WeightSystemList, WeightSystem>
    {

        /// <summary>
        /// Removes a WeightSystem item from the collection.
        /// </summary>
        /// <param name="id">
        /// The Id of the item to be removed.
        /// </param>
        public void Remove(Guid id)
        {

            // Only the first match is removed. The break is needed because Remove changes the
            // collection being enumerated, so continuing the loop would fail. A removed item that
            // is not new moves to DeletedList.
            foreach (var weightSystem in this)
            {
                if (weightSystem.Id == id)
                {
                    Remove(weightSystem);
                    break;
                }
            }
        }

        /// <summary>
        /// Determines whether a WeightSystem item is in the collection.
        /// </summary>
        /// <param name="id">
        /// The Id of the item to search for.
        /// </param> 
        public bool Contains(Guid id)
        {
            // Searches only the active items. Removed items are found by ContainsDeleted.
            foreach (var weightSystem in this)
            {
                if (weightSystem.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether a WeightSystem item is in the collection's DeletedList.
        /// </summary>
        /// <param name="id">
        /// The Id of the item to search for.
        /// </param>  
        public bool ContainsDeleted(Guid id)
        {
            // Finds items that will be deleted on the next save.
            foreach (var weightSystem in DeletedList)
            {
                if (weightSystem.Id == id)
                {
                    return true;
                }
            }
            return false;
        }
        #region Constructors

        // avoid direct usage
        private WeightSystemList()
        {
            // The Allow flags are set with list-changed events suppressed, and the previous
            // setting is restored afterward.
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Returns a new list with no items.
        /// </summary>
        public static WeightSystemList NewWeightSystemList()
        {
            return DataPortal.Create<WeightSystemList>();
        }
        /// <summary>
        /// Fetch without criteria is routed to the parameterless DataPortal_Fetch, which loads
        /// every row.
        /// </summary>
        public static WeightSystemList GetWeightSystemList()
        {
            return DataPortal.Fetch<WeightSystemList>();
        }

        #endregion

        #region Data Access Protected

        /// <summary>
        /// Loads a collection of WeightSystem objects.
        /// </summary>
        protected void DataPortal_Fetch()
        {

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.GetWeightSystemList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Loads a collection of WeightSystem objects.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            // The reader is disposed before the command and connection that produced it.
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // Set up event suppression 
            bool oldValue = RaiseListChangedEvents;
            // Per-item change notifications are off while rows are added, and the previous setting
            // is restored after the last row.
            RaiseListChangedEvents = false;

            // fetch the data and load the collection 
            while (dr.Read())
            {
                // Each row becomes a child marked as existing and unchanged, so saving right after
                // a fetch writes nothing.
                Add(WeightSystem.GetWeightSystem(dr));
            }

            // resume event monitoring 
            RaiseListChangedEvents = oldValue;
        }

        #endregion

        #region Transactional Methods

        /// <summary>
        /// A save first runs the authorization helper and then opens a connection context that
        /// stays open while every child is saved.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // Makes CSLA process the children: items in DeletedList call Child_DeleteSelf, new
                // items call Child_Insert, and changed items call Child_Update.
                base.Child_Update();
            }
        }

        #endregion

        #region Extra methods

        /// <summary>
        /// Appends a new item with the given values. Only the numeric Ids are set, so
        /// WeightSysName, WeightColor and TextColor stay empty and no lookup runs.
        /// </summary>
        public void AddDefaultWeight(Guid _ocilid, byte _weightTypeId, short _nameId, string _description, short _colorId, short _forecolorId, byte _value)
        {

            // AddNew creates the child through the data portal, so it already has a fresh Guid Id
            // before the assignments below.
            WeightSystem weightSystem = AddNew();

            weightSystem.OcilId = _ocilid;
            weightSystem.WeightTypeId = _weightTypeId;
            weightSystem.NameId = _nameId;
            weightSystem.Description = _description;
            weightSystem.ColorId = _colorId;
            weightSystem.ForeColorId = _forecolorId;
            weightSystem.Value = _value;
        }
        #endregion
        /// <summary>
        /// Passing ocilId as criteria routes the fetch to the DataPortal_Fetch(Guid) overload.
        /// </summary>
        public static WeightSystemList GetWeightSystemListForOCilId(Guid ocilId)
        {
            return DataPortal.Fetch<WeightSystemList>(ocilId);
        }

        protected void DataPortal_Fetch(Guid ocilId)
        {

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.WeightSystemListForOcilId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@OcilId", ocilId).DbType = DbType.Guid;

                    var args = new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);
                }
            }
        }
    }
}
