/*
 * Defines one condition record as a CSLA editable child object whose fields are CSLA managed
 * properties, and moves it between memory and SQL Server. New instances come from NewCondition,
 * which goes through the child data portal to Child_Create for a fresh Guid and null text fields.
 * Loaded instances come from GetCondition, which fills the object from the reader's current row
 * and then marks it old. When the owning object is saved, CSLA's child data portal calls
 * Child_Insert, Child_Update or Child_DeleteSelf according to the object's new and deleted state.
 * Each of these checks admin or power-user authorization, then runs a RAM stored procedure.
 */
using System;
using Csla;
using System.Data.SqlClient;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class Condition : BusinessBase<Condition>
    {
        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(p => p.Id, "Id");

        public Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }
        /// <summary>
        /// Non-nullable byte, so the insert and update procedures always receive a value; CSLA's
        /// SafeDataReader.GetByte in Fetch yields 0 for a database NULL.
        /// </summary>
        public static readonly PropertyInfo<byte> ConditionTypeIdProperty = RegisterProperty<byte>(p => p.ConditionTypeId, "Condition Type Id");

        public byte ConditionTypeId
        {
            get { return GetProperty(ConditionTypeIdProperty); }
            set { SetProperty(ConditionTypeIdProperty, value); }
        }
        /// <summary>
        /// Nullable byte: the "as byte?" cast in Fetch turns a missing value into null, and on save
        /// null goes out as DBNull.Value.
        /// </summary>
        public static readonly PropertyInfo<byte?> ResultIdProperty = RegisterProperty<byte?>(p => p.ResultId, "Result Id");

        public byte? ResultId
        {
            get { return GetProperty(ResultIdProperty); }
            set { SetProperty(ResultIdProperty, value); }
        }
        /// <summary>
        /// Null when the TestActionRef column is NULL, and written back as DBNull.Value when null;
        /// an empty string is kept and sent as an empty string, not NULL.
        /// </summary>
        public static readonly PropertyInfo<string> TestActionRefProperty = RegisterProperty<string>(p => p.TestActionRef, "Test Action Ref");

        public string TestActionRef
        {
            get { return GetProperty(TestActionRefProperty); }
            set { SetProperty(TestActionRefProperty, value); }
        }
        /// <summary>
        /// Three-state flag: true, false or null, with null read and written as SQL NULL.
        /// </summary>
        public static readonly PropertyInfo<bool?> NegateProperty = RegisterProperty<bool?>(p => p.Negate, "Negate");

        public bool? Negate
        {
            get { return GetProperty(NegateProperty); }
            set { SetProperty(NegateProperty, value); }
        }
        public static readonly PropertyInfo<string> VariableIdProperty = RegisterProperty<string>(p => p.VariableId, "Variable Id");

        public string VariableId
        {
            get { return GetProperty(VariableIdProperty); }
            set { SetProperty(VariableIdProperty, value); }
        }
        public static readonly PropertyInfo<string> ChoiceIdProperty = RegisterProperty<string>(p => p.ChoiceId, "Choice Id");

        public string ChoiceId
        {
            get { return GetProperty(ChoiceIdProperty); }
            set { SetProperty(ChoiceIdProperty, value); }
        }
        /// <summary>
        /// Nullable decimal with the same null-to-DBNull mapping as the other optional values; this
        /// class applies no rule tying it to the range fields below.
        /// </summary>
        public static readonly PropertyInfo<decimal?> EqualsValueProperty = RegisterProperty<decimal?>(p => p.EqualsValue, "Equals Value");

        public decimal? EqualsValue
        {
            get { return GetProperty(EqualsValueProperty); }
            set { SetProperty(EqualsValueProperty, value); }
        }
        public static readonly PropertyInfo<string> PatternValueProperty = RegisterProperty<string>(p => p.PatternValue, "Pattern Value");

        public string PatternValue
        {
            get { return GetProperty(PatternValueProperty); }
            set { SetProperty(PatternValueProperty, value); }
        }
        /// <summary>
        /// The range bounds, their inclusive flags and the bound variable ids are each loaded and
        /// saved on their own; nothing here checks that the minimum is below the maximum or that a
        /// bound and its variable id exclude each other.
        /// </summary>
        public static readonly PropertyInfo<decimal?> MinRangeValueProperty = RegisterProperty<decimal?>(p => p.MinRangeValue, "Min Range Value");

        public decimal? MinRangeValue
        {
            get { return GetProperty(MinRangeValueProperty); }
            set { SetProperty(MinRangeValueProperty, value); }
        }
        public static readonly PropertyInfo<decimal?> MaxRangeValueProperty = RegisterProperty<decimal?>(p => p.MaxRangeValue, "Max Range Value");

        public decimal? MaxRangeValue
        {
            get { return GetProperty(MaxRangeValueProperty); }
            set { SetProperty(MaxRangeValueProperty, value); }
        }
        public static readonly PropertyInfo<bool?> MinInclusiveProperty = RegisterProperty<bool?>(p => p.MinInclusive, "Min Inclusive");

        public bool? MinInclusive
        {
            get { return GetProperty(MinInclusiveProperty); }
            set { SetProperty(MinInclusiveProperty, value); }
        }
        public static readonly PropertyInfo<bool?> MaxInclusiveProperty = RegisterProperty<bool?>(p => p.MaxInclusive, "Max Inclusive");

        public bool? MaxInclusive
        {
            get { return GetProperty(MaxInclusiveProperty); }
            set { SetProperty(MaxInclusiveProperty, value); }
        }
        public static readonly PropertyInfo<string> MinRangeVariableIdProperty = RegisterProperty<string>(p => p.MinRangeVariableId, "Min Range Variable Id");

        public string MinRangeVariableId
        {
            get { return GetProperty(MinRangeVariableIdProperty); }
            set { SetProperty(MinRangeVariableIdProperty, value); }
        }
        public static readonly PropertyInfo<string> MaxRangeVariableIdProperty = RegisterProperty<string>(p => p.MaxRangeVariableId, "Max Range Variable Id");

        public string MaxRangeVariableId
        {
            get { return GetProperty(MaxRangeVariableIdProperty); }
            set { SetProperty(MaxRangeVariableIdProperty, value); }
        }
        /// <summary>
        /// Non-nullable byte; Fetch unboxes it with a byte? cast, so the Severity column must come
        /// back from the reader as a byte value.
        /// </summary>
        public static readonly PropertyInfo<byte> SeverityProperty = RegisterProperty<byte>(p => p.Severity, "Severity");

        public byte Severity
        {
            get { return GetProperty(SeverityProperty); }
            set { SetProperty(SeverityProperty, value); }
        }
        /// <summary>
        /// Held internally as a SmartDate but exposed as a string; GetPropertyConvert and
        /// SetPropertyConvert convert between the two. On save the SmartDate's DBValue is what goes
        /// to the database.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> CreatedDateProperty = RegisterProperty<SmartDate>(p => p.CreatedDate, "Created Date");

        public string CreatedDate
        {
            get { return GetPropertyConvert<SmartDate, string>(CreatedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(CreatedDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> ModifiedDateProperty = RegisterProperty<SmartDate>(p => p.ModifiedDate, "Modified Date");

        public string ModifiedDate
        {
            get { return GetPropertyConvert<SmartDate, string>(ModifiedDateProperty); }
            set { SetPropertyConvert<SmartDate, string>(ModifiedDateProperty, value); }
        }
        /// <summary>
        /// Non-nullable Guid sent unchanged on insert and update, so Guid.Empty is written as the
        /// empty Guid and not as NULL, unlike the Id handling in Child_DeleteSelf.
        /// </summary>
        public static readonly PropertyInfo<Guid> ParentConditionIdProperty = RegisterProperty<Guid>(p => p.ParentConditionId, "Parent Condition Id");

        public Guid ParentConditionId
        {
            get { return GetProperty(ParentConditionIdProperty); }
            set { SetProperty(ParentConditionIdProperty, value); }
        }

        /// <summary>
        /// Internal, so only code in this assembly can create one; the child data portal constructs
        /// the object and then runs Child_Create on it.
        /// </summary>
        internal static Condition NewCondition()
        {
            return DataPortal.CreateChild<Condition>();
        }

        /// <summary>
        /// The order matters: the object is marked as a child before loading, and MarkOld runs
        /// after Fetch so the object is neither new nor dirty. A later save therefore runs
        /// Child_Update, not Child_Insert. Rules are checked last so that they see the loaded
        /// values.
        /// </summary>
        internal static Condition GetCondition(SafeDataReader dr)
        {
            Condition obj = new Condition();
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }

        /// <summary>
        /// RunLocal keeps creation on the calling side with no server round trip. LoadProperty sets
        /// values without running rules or marking the object dirty; the created and modified dates
        /// were already set by the constructor before this runs.
        /// </summary>
        [RunLocal]
        protected override void Child_Create()
        {
            LoadProperty(IdProperty, Guid.NewGuid());
            LoadProperty(TestActionRefProperty, (string)null);
            LoadProperty(VariableIdProperty, (string)null);
            LoadProperty(ChoiceIdProperty, (string)null);
            LoadProperty(PatternValueProperty, (string)null);
            LoadProperty(MinRangeVariableIdProperty, (string)null);
            LoadProperty(MaxRangeVariableIdProperty, (string)null);
                var args = new DataPortalHookArgs();
        base.Child_Create();
        }


        /// <summary>
        /// Reads the reader's current row only and never advances it, so the caller must position
        /// the reader first. Strings use IsDBNull checks and nullable value types use "as" casts,
        /// so every NULL column becomes null. Dates use GetSmartDate with the empty-is-minimum flag
        /// set.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            LoadProperty(ConditionTypeIdProperty, dr.GetByte("ConditionTypeId"));
            LoadProperty(ResultIdProperty, dr.GetValue("ResultId") as byte?);
            // The ternary is needed because SafeDataReader would return an empty string for a NULL
            // column, and the property must hold null so that it round-trips back to SQL NULL.
            LoadProperty(TestActionRefProperty, dr.IsDBNull("TestActionRef")
                ? null : dr.GetString("TestActionRef"));
            LoadProperty(NegateProperty, dr.GetValue("Negate") as bool?);
            LoadProperty(VariableIdProperty, dr.IsDBNull("VariableId")
                ? null : dr.GetString("VariableId"));
            LoadProperty(ChoiceIdProperty, dr.IsDBNull("ChoiceId")
                ? null : dr.GetString("ChoiceId"));
            LoadProperty(EqualsValueProperty, dr.GetValue("EqualsValue") as decimal?);
            LoadProperty(PatternValueProperty, dr.IsDBNull("PatternValue")
                ? null : dr.GetString("PatternValue"));
            LoadProperty(MinRangeValueProperty, dr.GetValue("MinRangeValue") as decimal?);
            LoadProperty(MaxRangeValueProperty, dr.GetValue("MaxRangeValue") as decimal?);
            LoadProperty(MinInclusiveProperty, dr.GetValue("MinInclusive") as bool?);
            LoadProperty(MaxInclusiveProperty, dr.GetValue("MaxInclusive") as bool?);
            LoadProperty(MinRangeVariableIdProperty, dr.IsDBNull("MinRangeVariableId")
                ? null : dr.GetString("MinRangeVariableId"));
            LoadProperty(MaxRangeVariableIdProperty, dr.IsDBNull("MaxRangeVariableId")
                ? null : dr.GetString("MaxRangeVariableId"));
            LoadProperty(SeverityProperty, (byte?)dr.GetValue("Severity"));
            LoadProperty(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
            LoadProperty(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));
            LoadProperty(ParentConditionIdProperty, dr.GetGuid("ParentConditionId"));
            var args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Authorization runs before any connection is opened. The connection manager and the
        /// command are both disposed when their using blocks end, including when ExecuteNonQuery
        /// throws.
        /// </summary>
        private void Child_Insert()
        {
         ValidateHelper.AuthorizeAdminOrPowerUsers();
              using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                using (var cmd = SQLHelper.GetCommand("RAM.AddCondition", cm.Connection))
                    {
                    // The command text is a procedure name, so it must run as a stored procedure;
                    // each parameter name must match the procedure's own.
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ConditionTypeId", ReadProperty(ConditionTypeIdProperty)).DbType = System.Data.DbType.Byte;
                    // AddWithValue with a C# null would leave the parameter without a SQL NULL, so
                    // DBNull.Value is substituted. The explicit DbType then fixes the type even
                    // for DBNull. Example: ResultId 3 is sent as byte 3, and ResultId null is sent
                    // as a Byte-typed NULL.
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty) != null ? (object)(ReadProperty(ResultIdProperty)) : DBNull.Value).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@TestActionRef", ReadProperty(TestActionRefProperty) != null ? (object)ReadProperty(TestActionRefProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Negate", ReadProperty(NegateProperty) != null ? (object)(ReadProperty(NegateProperty)) : DBNull.Value).DbType = System.Data.DbType.Boolean;
                    cmd.Parameters.AddWithValue("@VariableId", ReadProperty(VariableIdProperty) != null ? (object)ReadProperty(VariableIdProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@ChoiceId", ReadProperty(ChoiceIdProperty) != null ? (object)ReadProperty(ChoiceIdProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@EqualsValue", ReadProperty(EqualsValueProperty) != null ? (object)(ReadProperty(EqualsValueProperty)) : DBNull.Value).DbType = System.Data.DbType.Decimal;
                    cmd.Parameters.AddWithValue("@PatternValue", ReadProperty(PatternValueProperty) != null ? (object)ReadProperty(PatternValueProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@MinRangeValue", ReadProperty(MinRangeValueProperty) != null ? (object)(ReadProperty(MinRangeValueProperty)) : DBNull.Value).DbType = System.Data.DbType.Decimal;
                    cmd.Parameters.AddWithValue("@MaxRangeValue", ReadProperty(MaxRangeValueProperty) != null ? (object)(ReadProperty(MaxRangeValueProperty)) : DBNull.Value).DbType = System.Data.DbType.Decimal;
                    cmd.Parameters.AddWithValue("@MinInclusive", ReadProperty(MinInclusiveProperty) != null ? (object)(ReadProperty(MinInclusiveProperty)) : DBNull.Value).DbType = System.Data.DbType.Boolean;
                    cmd.Parameters.AddWithValue("@MaxInclusive", ReadProperty(MaxInclusiveProperty) != null ? (object)(ReadProperty(MaxInclusiveProperty)) : DBNull.Value).DbType = System.Data.DbType.Boolean;
                    cmd.Parameters.AddWithValue("@MinRangeVariableId", ReadProperty(MinRangeVariableIdProperty) != null ? (object)ReadProperty(MinRangeVariableIdProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@MaxRangeVariableId", ReadProperty(MaxRangeVariableIdProperty) != null ? (object)ReadProperty(MaxRangeVariableIdProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Severity", ReadProperty(SeverityProperty)).DbType = System.Data.DbType.Byte;
                    // SmartDate.DBValue yields DBNull for an empty date and the DateTime
                    // otherwise, so an unset date reaches the procedure as NULL.
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ParentConditionId", ReadProperty(ParentConditionIdProperty)).DbType = System.Data.DbType.Guid;
                        var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                    }
                }
     }

        /// <summary>
        /// Protected, so callers obtain instances through the factory methods or the data portal.
        /// The dates are set to the current UTC time through their string setters. The default
        /// DateTime.ToString format has no fractional seconds, so the stored times are cut to whole
        /// seconds and are parsed back using the current culture.
        /// </summary>
        protected Condition()
        {
            MarkAsChild();
            CreatedDate = DateTime.UtcNow.ToString();
            ModifiedDate = DateTime.UtcNow.ToString();
        }

        private void Child_Update()
        {
        // Same authorization gate as insert and delete; a failing check stops the update before
        // the database is touched.
        ValidateHelper.AuthorizeAdminOrPowerUsers();
              using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateCondition", cm.Connection))
                    {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@ConditionTypeId", ReadProperty(ConditionTypeIdProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@ResultId", ReadProperty(ResultIdProperty) != null ? (object)(ReadProperty(ResultIdProperty)) : DBNull.Value).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@TestActionRef", ReadProperty(TestActionRefProperty) != null ? (object)ReadProperty(TestActionRefProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@Negate", ReadProperty(NegateProperty) != null ? (object)(ReadProperty(NegateProperty)) : DBNull.Value).DbType = System.Data.DbType.Boolean;
                    cmd.Parameters.AddWithValue("@VariableId", ReadProperty(VariableIdProperty) != null ? (object)ReadProperty(VariableIdProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@ChoiceId", ReadProperty(ChoiceIdProperty) != null ? (object)ReadProperty(ChoiceIdProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@EqualsValue", ReadProperty(EqualsValueProperty) != null ? (object)(ReadProperty(EqualsValueProperty)) : DBNull.Value).DbType = System.Data.DbType.Decimal;
                    cmd.Parameters.AddWithValue("@PatternValue", ReadProperty(PatternValueProperty) != null ? (object)ReadProperty(PatternValueProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@MinRangeValue", ReadProperty(MinRangeValueProperty) != null ? (object)(ReadProperty(MinRangeValueProperty)) : DBNull.Value).DbType = System.Data.DbType.Decimal;
                    cmd.Parameters.AddWithValue("@MaxRangeValue", ReadProperty(MaxRangeValueProperty) != null ? (object)(ReadProperty(MaxRangeValueProperty)) : DBNull.Value).DbType = System.Data.DbType.Decimal;
                    cmd.Parameters.AddWithValue("@MinInclusive", ReadProperty(MinInclusiveProperty) != null ? (object)(ReadProperty(MinInclusiveProperty)) : DBNull.Value).DbType = System.Data.DbType.Boolean;
                    cmd.Parameters.AddWithValue("@MaxInclusive", ReadProperty(MaxInclusiveProperty) != null ? (object)(ReadProperty(MaxInclusiveProperty)) : DBNull.Value).DbType = System.Data.DbType.Boolean;
                    cmd.Parameters.AddWithValue("@MinRangeVariableId", ReadProperty(MinRangeVariableIdProperty) != null ? (object)ReadProperty(MinRangeVariableIdProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@MaxRangeVariableId", ReadProperty(MaxRangeVariableIdProperty) != null ? (object)ReadProperty(MaxRangeVariableIdProperty) : DBNull.Value).DbType = System.Data.DbType.String;
                    // Severity, the dates and ParentConditionId take no DBNull branch because
                    // their properties are non-nullable or SmartDate-based.
                    cmd.Parameters.AddWithValue("@Severity", ReadProperty(SeverityProperty)).DbType = System.Data.DbType.Byte;
                    cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
                    cmd.Parameters.AddWithValue("@ParentConditionId", ReadProperty(ParentConditionIdProperty)).DbType = System.Data.DbType.Guid;
                        var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                    }
                }
     }

        /// <summary>
        /// Deletes the stored row by Id only, with the same authorization and connection handling
        /// as insert and update.
        /// </summary>
        private void Child_DeleteSelf()
        {
        ValidateHelper.AuthorizeAdminOrPowerUsers();
              using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteCondition", cm.Connection))
                    {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // An Id equal to Guid.Empty is sent as DBNull.Value instead of the empty Guid.
                    // Any other Id is passed through unchanged.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty).Equals(Guid.Empty) ? (object)DBNull.Value : ReadProperty(IdProperty)).DbType = System.Data.DbType.Guid;
                        var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                    }
                }
     }
      }
}
