/*
 * Schedule is an editable CSLA business object for one schedule record: a Guid key, name and
 * description, audit fields, five integer review and response settings, and a free-text Data
 * field. Instances come only from the static factories, which go through the CSLA data portal.
 * DataPortal_Create fills in defaults on the calling side with no database call. DataPortal_Fetch
 * runs the RAM.GetSchedule stored procedure and copies the first row into the properties, and
 * DataPortal_Insert writes every property through RAM.AddSchedule. Fetch and Insert both call the
 * admin-or-power-user check before opening a connection.
 */
#pragma warning disable 1591

namespace Alvovio.AM.Business
{
  using System;
  using System.Data.SqlClient;
  using Csla;
  using Csla.Data;
  

  /// <summary>
  /// Serializable so the data portal can move the object between client and server.
  /// </summary>
  [Serializable()]
  public class Schedule : BusinessBase<Schedule>
  {
    #region Business Methods
    /// <summary>
    /// Each property is registered once as a static PropertyInfo. The public setters use
    /// SetProperty, which runs rules and marks the object changed. The data-access code below uses
    /// LoadProperty and ReadProperty, which skip those checks.
    /// </summary>
    public static readonly PropertyInfo<System.Guid> IDProperty = RegisterProperty<System.Guid>(p => p.ID);
    public System.Guid ID
    {
      get { return GetProperty(IDProperty); }
      set { SetProperty(IDProperty, value); }
    }

    public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
    public string Name
    {
      get { return GetProperty(NameProperty); }
      set { SetProperty(NameProperty, value); }
    }

    public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description);
    public string Description
    {
      get { return GetProperty(DescriptionProperty); }
      set { SetProperty(DescriptionProperty, value); }
    }

    public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(p => p.CreatedBy,"Created By");
    public string CreatedBy
    {
      get { return GetProperty(CreatedByProperty); }
      set { SetProperty(CreatedByProperty, value); }
    }

    public static readonly PropertyInfo<System.DateTime> CreationDateProperty = RegisterProperty<System.DateTime>(p => p.CreationDate,"Creation Date");
    public System.DateTime CreationDate
    {
      get { return GetProperty(CreationDateProperty); }
      set { SetProperty(CreationDateProperty, value); }
    }

    public static readonly PropertyInfo<System.DateTime> ModificationDateProperty = RegisterProperty<System.DateTime>(p => p.ModificationDate,"Modification Date");
    public System.DateTime ModificationDate
    {
      get { return GetProperty(ModificationDateProperty); }
      set { SetProperty(ModificationDateProperty, value); }
    }

    /// <summary>
    /// A new Schedule starts all five integer settings at -1 (see DataPortal_Create), so callers
    /// see -1 until a value is set or fetched.
    /// </summary>
    public static readonly PropertyInfo<int> ReviewPeriodProperty = RegisterProperty<int>(p => p.ReviewPeriod,"Review Period");
    public int ReviewPeriod
    {
      get { return GetProperty(ReviewPeriodProperty); }
      set { SetProperty(ReviewPeriodProperty, value); }
    }

    public static readonly PropertyInfo<int> ReviewPeriodUnitProperty = RegisterProperty<int>(p => p.ReviewPeriodUnit,"Review Period Unit");
    public int ReviewPeriodUnit
    {
      get { return GetProperty(ReviewPeriodUnitProperty); }
      set { SetProperty(ReviewPeriodUnitProperty, value); }
    }

    public static readonly PropertyInfo<int> ResponseStartsAfterReviewStartInDaysProperty = RegisterProperty<int>(p => p.ResponseStartsAfterReviewStartInDays,"Response Starts After Review Start In Days");
    public int ResponseStartsAfterReviewStartInDays
    {
      get { return GetProperty(ResponseStartsAfterReviewStartInDaysProperty); }
      set { SetProperty(ResponseStartsAfterReviewStartInDaysProperty, value); }
    }

    public static readonly PropertyInfo<int> ResponseEndsBeforeReviewEndInDaysProperty = RegisterProperty<int>(p => p.ResponseEndsBeforeReviewEndInDays,"Response Ends Before Review End In Days");
    public int ResponseEndsBeforeReviewEndInDays
    {
      get { return GetProperty(ResponseEndsBeforeReviewEndInDaysProperty); }
      set { SetProperty(ResponseEndsBeforeReviewEndInDaysProperty, value); }
    }

    public static readonly PropertyInfo<int> ReminderBeforeResponseEndInDaysProperty = RegisterProperty<int>(p => p.ReminderBeforeResponseEndInDays,"Reminder Before Response End In Days");
    public int ReminderBeforeResponseEndInDays
    {
      get { return GetProperty(ReminderBeforeResponseEndInDaysProperty); }
      set { SetProperty(ReminderBeforeResponseEndInDaysProperty, value); }
    }

    public static readonly PropertyInfo<string> DataProperty = RegisterProperty<string>(p => p.Data);
    public string Data
    {
      get { return GetProperty(DataProperty); }
      set { SetProperty(DataProperty, value); }
    }

    #endregion

    #region Factory Methods

        /// <summary>
        /// Routes to DataPortal_Create below, which is RunLocal, so creating a schedule never
        /// reaches the database.
        /// </summary>
        public static Schedule NewSchedule()
        {
            return DataPortal.Create<Schedule>();
        }

        /// <summary>
        /// Loads by key through DataPortal_Fetch(Guid). If the procedure returns no row, the object
        /// comes back with default property values rather than null.
        /// </summary>
        public static Schedule GetSchedule(Guid id)
    {
      return DataPortal.Fetch<Schedule>(id);
    }

    /// <summary>
    /// Deletes by key through the data portal without fetching the object first.
    /// </summary>
    public static void DeleteSchedule(Guid id)
    {
      DataPortal.Delete<Schedule>(id);
    }

    /// <summary>
    /// Private so instances come only from the factories; the data portal can still construct the
    /// object.
    /// </summary>
    private Schedule()
    { /* require use of factory method */ }

    #endregion

    #region Data Access

    /// <summary>
    /// RunLocal keeps creation on the calling side, since it only sets defaults.
    /// </summary>
    [RunLocal]
    protected override void DataPortal_Create()
    {
      // The key is generated here rather than by the database, so Insert must send it as @ID.
      LoadProperty(IDProperty, System.Guid.NewGuid());
      LoadProperty(DescriptionProperty, null);
      LoadProperty(DataProperty, null);
      // LoadProperty sets these -1 defaults without running rules or marking the fields as
      // changed; Name, CreatedBy and the dates keep their type defaults.
      LoadProperty(ReviewPeriodProperty, -1);
      LoadProperty(ReviewPeriodUnitProperty, -1);
      LoadProperty(ResponseStartsAfterReviewStartInDaysProperty, -1);
      LoadProperty(ResponseEndsBeforeReviewEndInDaysProperty, -1);
      LoadProperty(ReminderBeforeResponseEndInDaysProperty, -1);
      var args = new DataPortalHookArgs();
      // Called after the defaults are loaded because the CSLA base method checks the business
      // rules, so the object's validity reflects these values.
      base.DataPortal_Create();
    }

    protected void DataPortal_Fetch(Guid id)
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();
      using (var connectionMgnr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (var cmd = SQLHelper.GetCommand("RAM.GetSchedule", connectionMgnr.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@ID", id).DbType = System.Data.DbType.Guid;
          var args = new DataPortalHookArgs(cmd, id);
          Fetch(cmd);
        }
      }
      // LoadProperty skips validation, so the rules are checked once after loading to bring the
      // broken-rule state in line with the fetched values.
      BusinessRules.CheckRules();
    }

    /// <summary>
    /// Only the first row is used and any later rows are ignored; an empty result leaves every
    /// property at its default.
    /// </summary>
    private void Fetch(SqlCommand cmd)
    {
      using (var dr = new SafeDataReader(cmd.ExecuteReader()))
      {
        if (dr.Read())
        {
          Fetch(dr);
        }
      }
    }

    /// <summary>
    /// Columns are read by name, so the procedure's result set must expose each of these names.
    /// </summary>
    private void Fetch(SafeDataReader dr)
    {
      // Value properties
      LoadProperty(IDProperty, dr.GetGuid("ID"));
      LoadProperty(NameProperty, dr.GetString("Name"));
      // SafeDataReader.GetString turns a database null into an empty string. The IsDBNull test
      // keeps a null Description as null, which Insert then writes back as DBNull.
      LoadProperty(DescriptionProperty, dr.IsDBNull("Description") ? null : dr.GetString("Description"));
      LoadProperty(CreatedByProperty, dr.GetString("CreatedBy"));
      // With the second argument true, a null date column becomes an empty SmartDate that counts
      // as DateTime.MinValue, so .Date returns MinValue instead of failing.
      LoadProperty(CreationDateProperty, dr.GetSmartDate("CreationDate", true).Date);
      LoadProperty(ModificationDateProperty, dr.GetSmartDate("ModificationDate", true).Date);
      LoadProperty(ReviewPeriodProperty, dr.GetInt32("ReviewPeriod"));
      LoadProperty(ReviewPeriodUnitProperty, dr.GetInt32("ReviewPeriodUnit"));
      LoadProperty(ResponseStartsAfterReviewStartInDaysProperty, dr.GetInt32("ResponseStartsAfterReviewStartInDays"));
      LoadProperty(ResponseEndsBeforeReviewEndInDaysProperty, dr.GetInt32("ResponseEndsBeforeReviewEndInDays"));
      LoadProperty(ReminderBeforeResponseEndInDaysProperty, dr.GetInt32("ReminderBeforeResponseEndInDays"));
      LoadProperty(DataProperty, dr.IsDBNull("Data") ? null : dr.GetString("Data"));
      var args = new DataPortalHookArgs(dr);
    }

    /// <summary>
    /// Sends every property, including the ID generated in DataPortal_Create, to RAM.AddSchedule
    /// after the same authorization call as Fetch.
    /// </summary>
    protected override void DataPortal_Insert()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();
      using (var connectionMgnr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (var cmd = SQLHelper.GetCommand("RAM.AddSchedule", connectionMgnr.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@ID", ReadProperty(IDProperty)).DbType = System.Data.DbType.Guid;
          cmd.Parameters.AddWithValue("@Name", ReadProperty(NameProperty)).DbType = System.Data.DbType.String;
          // A null string must be sent as DBNull.Value; the (object) cast lets the conditional
          // return either DBNull or the string.
          cmd.Parameters.AddWithValue("@Description", ReadProperty(DescriptionProperty) == null ? (object)DBNull.Value : ReadProperty(DescriptionProperty)).DbType = System.Data.DbType.String;
          cmd.Parameters.AddWithValue("@CreatedBy", ReadProperty(CreatedByProperty)).DbType = System.Data.DbType.String;
          cmd.Parameters.AddWithValue("@CreationDate", ReadProperty(CreationDateProperty)).DbType = System.Data.DbType.DateTime;
          cmd.Parameters.AddWithValue("@ModificationDate", ReadProperty(ModificationDateProperty)).DbType = System.Data.DbType.DateTime;
          cmd.Parameters.AddWithValue("@ReviewPeriod", ReadProperty(ReviewPeriodProperty)).DbType = System.Data.DbType.Int32;
          cmd.Parameters.AddWithValue("@ReviewPeriodUnit", ReadProperty(ReviewPeriodUnitProperty)).DbType = System.Data.DbType.Int32;
          cmd.Parameters.AddWithValue("@ResponseStartsAfterReviewStartInDays", ReadProperty(ResponseStartsAfterReviewStartInDaysProperty)).DbType = System.Data.DbType.Int32;
          cmd.Parameters.AddWithValue("@ResponseEndsBeforeReviewEndInDays", ReadProperty(ResponseEndsBeforeReviewEndInDaysProperty)).DbType = System.Data.DbType.Int32;
          cmd.Parameters.AddWithValue("@ReminderBeforeResponseEndInDays", ReadProperty(ReminderBeforeResponseEndInDaysProperty)).DbType = System.Data.DbType.Int32;
          cmd.Parameters.AddWithValue("@Data", ReadProperty(DataProperty) == null ? (object)DBNull.Value : ReadProperty(DataProperty)).DbType = System.Data.DbType.String;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }



    #endregion
  }
}
#pragma warning restore 1591
