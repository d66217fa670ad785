using System;
using System.Data;
using System.Linq.Expressions;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
namespace Alvovio.AM.Business
{
    /// <summary>
    /// ConditionRangeMap (editable child object).<br/>
    /// This is a generated base class of <see cref="ConditionRangeMap"/> business object.
    /// </summary>
    /// <remarks>
    /// This class is an item of <see cref="ConditionRangeMapList"/> collection.
    /// </remarks>
    [Serializable]
    public class ConditionRangeMap : BusinessBase<ConditionRangeMap>
    {
        #region Static Fields
        
        /// <summary>
        /// The ConditionId Property Information.
        /// </summary>
        public static readonly PropertyInfo<Guid> ConditionIdProperty = RegisterProperty<Guid>(
            p => p.ConditionId, "Condition Id");

        /// <summary>
        /// The MinRangeId Property Information.
        /// </summary>
        public static readonly PropertyInfo<Guid?> MinRangeIdProperty = RegisterProperty<Guid?>(
            p => p.MinRangeId, "Min Range Id");

        /// <summary>
        /// MaxRangeId Property Information.
        /// </summary>
        public static readonly PropertyInfo<Guid?> MaxRangeIdProperty = RegisterProperty<Guid?>(
            p => p.MaxRangeId, "Max Range Id");

        /// <summary>
        /// CreatedDate Property Information.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(
            p => p.CreatedDate, "Created Date");

        /// <summary>
        /// ModifiedDate Property Information.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(
            p => p.ModifiedDate, "Modified Date");
        /// <summary>
        /// Gets or sets the Condition Id.
        /// </summary>
        public Guid ConditionId
        {
            // ConditionId is written as a non-null Guid on insert and update, so Guid.Empty is
            // sent as a real value rather than as NULL.
            get { return GetProperty<Guid>(ConditionIdProperty); }
            set { SetProperty<Guid>(ConditionIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Min Range Id.
        /// </summary>
        /// <value>The Min Range Id.</value>
        public Guid? MinRangeId
        {
            // Null means no minimum range is mapped. On insert and update, Guid.Empty is also sent
            // to the database as NULL.
            get { return GetProperty<Guid?>(MinRangeIdProperty); }
            set { SetProperty<Guid?>(MinRangeIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Max Range Id.
        /// </summary>
        /// <value>The Max Range Id.</value>
        public Guid? MaxRangeId
        {
            // Null means no maximum range is mapped. On insert and update, Guid.Empty is also sent
            // to the database as NULL.
            get { return GetProperty<Guid?>(MaxRangeIdProperty); }
            set { SetProperty<Guid?>(MaxRangeIdProperty, value); }
        }


        /// <summary>
        /// Gets or sets the Created Date.
        /// </summary>
        /// <value>The Created Date.</value>
        public string CreatedDate
        {
            // The value is stored as a SmartDate and exposed as text. The getter and setter
            // convert between the two, so callers only ever see or pass a string.
            get { return GetPropertyConvert<SmartDate, String>(CreatedDateProperty); }
            set { SetPropertyConvert<SmartDate, String>(CreatedDateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Modified Date.
        /// </summary>
        /// <value>The Modified Date.</value>
        public string ModifiedDate
        {
            get { return GetPropertyConvert<SmartDate, String>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, String>(ModifiedDateProperty, value); }
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Factory method. Fills an <see cref="ConditionRangeMap"/> object with values from the dr.
        /// </summary>
        /// <param name="dr">The dr to use when filling the business object.</param>
        /// <returns>A reference to the populated business object.</returns>
        internal static ConditionRangeMap GetConditionRangeMap(SafeDataReader dr)
        {
            ConditionRangeMap obj = new ConditionRangeMap();
            // show the framework that this is a child object
            obj.MarkAsChild();
            // Properties are loaded before MarkOld so the object starts clean and not new. A later
            // save then runs Child_Update, not Child_Insert.
            obj.Fetch(dr);
            obj.MarkOld();
            // check all object rules and property rules
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #region Constructor

        /// <summary>
        /// Prevents a default instance of the <see cref="ConditionRangeMap"/> class from being created.
        /// </summary>
        private ConditionRangeMap()
        {
            // show the framework that this is a child object
            MarkAsChild();
        }

        #endregion

        #endregion

        #region Data Access

        /// <summary>
        /// Loads an <see cref="ConditionRangeMap"/> object from the given SqlDataReader.
        /// </summary>
        /// <param name="dr">The SqlDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty<Guid>(ConditionIdProperty, dr.GetGuid("ConditionId"));
            // The "as" cast gives null when the column is DBNull, so an unmapped minimum comes
            // back as null and not as Guid.Empty.
            LoadProperty<Guid?>(MinRangeIdProperty, dr.GetValue("MinRangeId") as Guid?);
            LoadProperty<Guid?>(MaxRangeIdProperty, dr.GetValue("MaxRangeId") as Guid?);
            // The true argument makes a null column load as an empty SmartDate and not a minimum
            // date, so the string form of a missing date is empty.
            LoadProperty<SmartDate>(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
            LoadProperty<SmartDate>(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));

            var args = new Alvovio.AM.Business.DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Inserts a new <see cref="ConditionRangeMap"/> object in the database.
        /// </summary>
        private void Child_Insert()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddConditionRangeMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty<Guid>(ConditionIdProperty)).DbType = System.Data.DbType.Guid;
                    // Both null and Guid.Empty become DBNull. A null value is treated as Guid.Empty
                    // first, so either one is sent as DBNull.
                    cmd.Parameters.AddWithValue("@MinRangeId", (ReadProperty<Guid?>(MinRangeIdProperty) ?? System.Guid.Empty).Equals(System.Guid.Empty) ? DBNull.Value : (object)ReadProperty<Guid?>(MinRangeIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@MaxRangeId", (ReadProperty<Guid?>(MaxRangeIdProperty) ?? System.Guid.Empty).Equals(System.Guid.Empty) ? DBNull.Value : (object)ReadProperty<Guid?>(MaxRangeIdProperty)).DbType = System.Data.DbType.Guid;
                    // DBValue of an empty SmartDate is DBNull, so a blank date is stored as NULL
                    // and not as a minimum date.
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<SmartDate>(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty<SmartDate>(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;

                    // The hook args are built after every parameter is set, so anything that reads
                    // the command sees the full parameter set.
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updates in the database all changes made to the <see cref="ConditionRangeMap"/> object.
        /// </summary>
        private void Child_Update()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateConditionRangeMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty<Guid>(ConditionIdProperty)).DbType = System.Data.DbType.Guid;
                    // The same Guid.Empty-to-NULL rule as on insert applies here, so an update can
                    // clear a mapped range by setting it to Guid.Empty.
                    cmd.Parameters.AddWithValue("@MinRangeId", (ReadProperty<Guid?>(MinRangeIdProperty) ?? System.Guid.Empty).Equals(System.Guid.Empty) ? DBNull.Value : (object)ReadProperty<Guid?>(MinRangeIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@MaxRangeId", (ReadProperty<Guid?>(MaxRangeIdProperty) ?? System.Guid.Empty).Equals(System.Guid.Empty) ? DBNull.Value : (object)ReadProperty<Guid?>(MaxRangeIdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty<SmartDate>(CreatedDateProperty).DBValue).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty<SmartDate>(ModifiedDateProperty).DBValue).DbType = DbType.DateTime;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Self deletes the <see cref="ConditionRangeMap"/> object from database.
        /// </summary>
        private void Child_DeleteSelf()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteConditionRangeMap", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ConditionId", ReadProperty<Guid>(ConditionIdProperty)).DbType = System.Data.DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
