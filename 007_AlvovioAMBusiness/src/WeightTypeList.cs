namespace Alvovio.AM.Business
{
    using System;
    using Csla;
    using System.Data.SqlClient;
    using Csla.Serialization;
    using Csla.Data;
    using System.Data;

    /// <summary>
    /// Root collection of weight categories, which are identified by byte Ids.
    /// </summary>
    [Serializable()]
    public class WeightTypeList : BusinessListBase<WeightTypeList, WeightType>
    {

        /// <summary>
        /// Removes a WeightType item from the collection.
        /// </summary>
        /// <param name="id">
        /// The Id of the item to be removed.
        /// </param>
        public void Remove(byte id)
        {

            // Removes at most one match and stops at once, because removing an item while looping
            // would break the enumeration.
            foreach (var weightType in this)
            {
                if (weightType.Id == id)
                {
                    Remove(weightType);
                    break;
                }
            }
        }

        /// <summary>
        /// Determines whether a WeightType item is in the collection.
        /// </summary>
        /// <param name="id">
        /// The Id of the item to search for.
        /// </param> 
        public bool Contains(byte id)
        {
            foreach (var weightType in this)
            {
                if (weightType.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether a WeightType item is in the collection's DeletedList.
        /// </summary>
        /// <param name="id">
        /// The Id of the item to search for.
        /// </param>  
        public bool ContainsDeleted(byte id)
        {
            // Searches items marked for deletion but not yet saved.
            foreach (var weightType in DeletedList)
            {
                if (weightType.Id == id)
                {
                    return true;
                }
            }
            return false;
        }
        #region Constructors

        // avoid direct usage
        private WeightTypeList()
        {
            // The Allow flags are set with notification off, and the earlier notification setting
            // is put back afterwards.
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        #endregion

        #region Factory Methods

        public static WeightTypeList NewWeightTypeList()
        {
            return DataPortal.Create<WeightTypeList>();
        }
        public static WeightTypeList GetWeightTypeList()
        {
            return DataPortal.Fetch<WeightTypeList>();
        }

        #endregion

        #region Data Access Protected

        /// <summary>
        /// Loads a collection of WeightType objects.
        /// </summary>
        protected void DataPortal_Fetch()
        {

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (var cmd = SQLHelper.GetCommand("RAM.GetWeightTypeList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Loads a collection of WeightType objects.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// List-changed events are suppressed for the bulk load. An exception while reading leaves
        /// them off, because there is no finally block.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // Set up event suppression 
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            // fetch the data and load the collection 
            while (dr.Read())
            {
                Add(WeightType.GetWeightType(dr));
            }

            // resume event monitoring 
            RaiseListChangedEvents = oldValue;
        }

        #endregion

        #region Transactional Methods

        /// <summary>
        /// The role is checked once for the list and again in each child. The shared connection
        /// stays open while every child change is saved.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                base.Child_Update();
            }
        }

        #endregion
    }
}
