using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
  [Serializable()]
  public class ChoiceGroupChoice : BusinessBase<ChoiceGroupChoice>
  {
    #region Business Properties

    public static readonly PropertyInfo<string> ChoiceGroupIdProperty = RegisterProperty<string>(p => p.ChoiceGroupId, "Choice Group Id");
    public string ChoiceGroupId
    {
      get { return GetProperty(ChoiceGroupIdProperty); }
      set { SetProperty(ChoiceGroupIdProperty, value); }
    }

    public static readonly PropertyInfo<string> ChoiceIdProperty = RegisterProperty<string>(p => p.ChoiceId, "Choice Id");
    public string ChoiceId
    {
      get { return GetProperty(ChoiceIdProperty); }
      set { SetProperty(ChoiceIdProperty, value); }
    }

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
    #endregion


    internal static ChoiceGroupChoice GetChoiceGroupChoice(SafeDataReader dr)
    {
      ChoiceGroupChoice obj = new ChoiceGroupChoice();
      obj.MarkAsChild();
      obj.Fetch(dr);
      obj.MarkOld();
      obj.BusinessRules.CheckRules();
      return obj;
    }

    private ChoiceGroupChoice()
    {
      MarkAsChild();
    }

    private void Fetch(SafeDataReader dr)
    {
      LoadProperty(ChoiceGroupIdProperty, dr.GetString("ChoiceGroupId"));
      LoadProperty(ChoiceIdProperty, dr.GetString("ChoiceId"));
      LoadProperty(CreatedDateProperty, dr.GetSmartDate("CreatedDate", true));
      LoadProperty(ModifiedDateProperty, dr.GetSmartDate("ModifiedDate", true));
      var args = new DataPortalHookArgs(dr);
    }

    private void Child_Insert()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddChoiceGroupChoice", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@ChoiceGroupId", ReadProperty(ChoiceGroupIdProperty)).DbType = System.Data.DbType.String;
          cmd.Parameters.AddWithValue("@ChoiceId", ReadProperty(ChoiceIdProperty)).DbType = System.Data.DbType.String;
          cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
          cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }

    private void Child_Update()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateChoiceGroupChoice", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@ChoiceGroupId", ReadProperty(ChoiceGroupIdProperty)).DbType = System.Data.DbType.String;
          cmd.Parameters.AddWithValue("@ChoiceId", ReadProperty(ChoiceIdProperty)).DbType = System.Data.DbType.String;
          cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
          cmd.Parameters.AddWithValue("@ModifiedDate", ReadProperty(ModifiedDateProperty).DBValue).DbType = System.Data.DbType.DateTime;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }

    private void Child_DeleteSelf()
    {
    }

  }
}
