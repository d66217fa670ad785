using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
  [Serializable()]
  public class ChoiceGroup : BusinessBase<ChoiceGroup>
  {
    #region Business Properties

    public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(p => p.Id);
    public string Id
    {
      get { return GetProperty(IdProperty); }
      set { SetProperty(IdProperty, value); }
    }

    public static readonly PropertyInfo<bool> IsOcilGroupProperty = RegisterProperty<bool>(p => p.IsOcilGroup, "Is Ocil Group");
    public bool IsOcilGroup
    {
      get { return GetProperty(IsOcilGroupProperty); }
      set { SetProperty(IsOcilGroupProperty, value); }
    }

    public static readonly PropertyInfo<Guid> OcilIdProperty = RegisterProperty<Guid>(p => p.OcilId, "OcilId");
    public Guid OcilId
    {
      get { return GetProperty(OcilIdProperty); }
      set { SetProperty(OcilIdProperty, value); }
    }
    #endregion

    public static ChoiceGroup NewChoiceGroup()
    {
      return Csla.DataPortal.Create<ChoiceGroup>();
    }

    public static ChoiceGroup GetChoiceGroup(string id)
    {
      return Csla.DataPortal.Fetch<ChoiceGroup>(id);
    }

    public static void DeleteChoiceGroup(string id)
    {
      Csla.DataPortal.Delete<ChoiceGroup>(id);
    }

    private ChoiceGroup()
    { }

    protected void DataPortal_Fetch(string id)
    {
      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetChoiceGroup", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Id", id).DbType = System.Data.DbType.String;
          var args = new DataPortalHookArgs(cmd, id);
          Fetch(cmd);
        }
      }
      BusinessRules.CheckRules();
    }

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

    private void Fetch(SafeDataReader dr)
    {
      LoadProperty(IdProperty, dr.GetString("Id"));
      LoadProperty(IsOcilGroupProperty, dr.GetBoolean("IsOcilGroup"));
      LoadProperty(OcilIdProperty, dr.GetGuid("OcilId"));
      var args = new DataPortalHookArgs(dr);
    }

    protected override void DataPortal_Insert()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddChoiceGroup", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.String; ;
          cmd.Parameters.AddWithValue("@IsOcilGroup", ReadProperty(IsOcilGroupProperty)).DbType = System.Data.DbType.Boolean;
          cmd.Parameters.AddWithValue("@OcilId", !ReadProperty(OcilIdProperty).Equals(Guid.Empty) ? (object)ReadProperty(OcilIdProperty) : System.DBNull.Value).DbType = System.Data.DbType.Guid;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }

    protected override void DataPortal_Update()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateChoiceGroup", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.String; ;
          cmd.Parameters.AddWithValue("@IsOcilGroup", ReadProperty(IsOcilGroupProperty)).DbType = System.Data.DbType.Boolean;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }

    protected override void DataPortal_DeleteSelf()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();
      DataPortal_Delete(Id);
    }

    protected void DataPortal_Delete(string id)
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteChoiceGroup", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Id", id).DbType = System.Data.DbType.String;
          var args = new DataPortalHookArgs(cmd, id);
          cmd.ExecuteNonQuery();
        }
      }
    }

    [RunLocal]
    protected override void DataPortal_Create()
    {
      Id = "ocil:" + Guid.NewGuid().ToString() + ":" + OcilHelper.GetOcilTypeString(PatternType.ChoiceGroupId) + ":1";
      OcilHelper.IsValidOcilPattern(PatternType.ChoiceGroupId, Id, false);
      var args = new DataPortalHookArgs();
      base.DataPortal_Create();
    }

  }
}
