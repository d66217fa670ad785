using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
  [Serializable()]
  public class Choice : BusinessBase<Choice>
  {
    #region Business Properties

    public static readonly PropertyInfo<string> IdProperty = RegisterProperty<string>(p => p.Id);
    public string Id
    {
      get { return GetProperty(IdProperty); }
      set { SetProperty(IdProperty, value); }
    }

    public static readonly PropertyInfo<string> ChoiceTextProperty = RegisterProperty<string>(p => p.ChoiceText, "Choice Text");
    public string ChoiceText
    {
      get { return GetProperty(ChoiceTextProperty); }
      set { SetProperty(ChoiceTextProperty, value); }
    }

    public static readonly PropertyInfo<string> VariableIdProperty = RegisterProperty<string>(p => p.VariableId, "Variable Id");
    public string VariableId
    {
      get { return GetProperty(VariableIdProperty); }
      set { SetProperty(VariableIdProperty, value); }
    }
    #endregion

    private Condition _whenChoiceCondition;

    internal static Choice NewChoice()
    {
      return Csla.DataPortal.CreateChild<Choice>();
    }

    internal static Choice GetChoice(SafeDataReader dr)
    {
      Choice obj = new Choice();
      obj.MarkAsChild();
      obj.Fetch(dr);
      obj.MarkOld();
      obj.BusinessRules.CheckRules();
      return obj;
    }

    private Choice()
    {
      MarkAsChild();
    }

    private void Fetch(SafeDataReader dr)
    {
      LoadProperty(IdProperty, dr.GetString("Id"));
      LoadProperty(ChoiceTextProperty, dr.IsDBNull("ChoiceText") ? null : dr.GetString("ChoiceText"));
      LoadProperty(VariableIdProperty, dr.IsDBNull("VariableId") ? null : dr.GetString("VariableId"));
      var args = new DataPortalHookArgs(dr);
    }

    private void Child_Insert()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddChoice", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.String; ;
          cmd.Parameters.AddWithValue("@ChoiceText", ReadProperty(ChoiceTextProperty) != null ? (object)ReadProperty(ChoiceTextProperty) : System.DBNull.Value).DbType = System.Data.DbType.String;
          cmd.Parameters.AddWithValue("@VariableId", ReadProperty(VariableIdProperty) != null ? (object)ReadProperty(VariableIdProperty) : System.DBNull.Value).DbType = System.Data.DbType.String;          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }

    private void Child_Update()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateChoice", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.String; ;
          cmd.Parameters.AddWithValue("@ChoiceText", ReadProperty(ChoiceTextProperty) != null ? (object)ReadProperty(ChoiceTextProperty) : System.DBNull.Value).DbType = System.Data.DbType.String;
          cmd.Parameters.AddWithValue("@VariableId", ReadProperty(VariableIdProperty) != null ? (object)ReadProperty(VariableIdProperty) : System.DBNull.Value).DbType = System.Data.DbType.String;          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }

    private void Child_DeleteSelf()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteChoice", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = System.Data.DbType.String;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }

    internal Condition Condition
    {
      get { return _whenChoiceCondition; }
      set { _whenChoiceCondition = value; }
    }

    public ConditionResult Result
    {
      get
      {
        if (_whenChoiceCondition == null)
        {
          Logger.Instance.Write(LogMessageLevels.Warning, "Condition not exist for chocie id '{0}'. Returing FAIL", new object[] { Id });
          return ConditionResult.FAIL;
        }
        return (ConditionResult)(_whenChoiceCondition.ResultId ?? (byte)ConditionResult.FAIL);
      }
      set
      {
        if (_whenChoiceCondition != null)
        {
          _whenChoiceCondition.ResultId = (byte)value;
          _whenChoiceCondition.TestActionRef = null;
          return;
        }
        Logger.Instance.Write(LogMessageLevels.Warning, "Condition not exist for chocie id '{0}'. Cannot set Result.", new object[] { Id });
      }
    }

    public short Severity
    {
      get
      {
        if (_whenChoiceCondition == null)
        {
          Logger.Instance.Write(LogMessageLevels.Warning, "Condition not exist for chocie id '{0}'. Returing 0 as default severity", new object[] { Id });
          return 0;
        }
        return _whenChoiceCondition.Severity;
      }
      set
      {
        if (_whenChoiceCondition != null)
        {
          _whenChoiceCondition.Severity = (byte)value;
          return;
        }
        Logger.Instance.Write(LogMessageLevels.Warning, "Condition not exist for chocie id '{0}'. Cannot set Severity.", new object[] { Id });
      }
    }

    public static void DeleteChoice(string id)
    {
      Csla.DataPortal.Delete<Choice>(id);
    }

    [RunLocal]
    protected override void Child_Create()
    {
      Id = "ocil:" + Guid.NewGuid().ToString() + ":" + OcilHelper.GetOcilTypeString(PatternType.ChoiceId) + ":1";
      OcilHelper.IsValidOcilPattern(PatternType.ChoiceId, Id, false);
      LoadProperty<string>(ChoiceTextProperty, null);
      LoadProperty<string>(VariableIdProperty, null);
      var args = new DataPortalHookArgs();
      base.Child_Create();
    }

    protected void DataPortal_Delete(string id)
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteChoice", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Id", id).DbType = System.Data.DbType.String;
          var args = new DataPortalHookArgs(cmd, id);
          cmd.ExecuteNonQuery();
        }
      }
    }

  }
}
