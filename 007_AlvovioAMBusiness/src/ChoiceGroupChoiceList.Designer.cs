using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
  [Serializable()]
  public class ChoiceGroupChoiceList : BusinessListBase<ChoiceGroupChoiceList, ChoiceGroupChoice>
  {
    public void Remove()
    {
      foreach (var choiceGroupChoice in this)
      {
        Remove(choiceGroupChoice);
        break;
      }
    }

    public bool Contains()
    {
      foreach (var choiceGroupChoice in this)
      {
        return true;
      }
      return false;
    }

    public bool ContainsDeleted()
    {
      foreach (var choiceGroupChoice in DeletedList)
      {
        return true;
      }
      return false;
    }

    public static ChoiceGroupChoiceList NewChoiceGroupChoiceList()
    {
      return Csla.DataPortal.Create<ChoiceGroupChoiceList>();
    }

    public static ChoiceGroupChoiceList GetChoiceGroupChoiceList()
    {
      return Csla.DataPortal.Fetch<ChoiceGroupChoiceList>();
    }

    private ChoiceGroupChoiceList()
    {
      var rlce = RaiseListChangedEvents;
      RaiseListChangedEvents = false;
      AllowNew = true;
      AllowEdit = true;
      AllowRemove = true;
      RaiseListChangedEvents = rlce;
    }

    protected void DataPortal_Fetch()
    {
      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (var cmd = SQLHelper.GetCommand("RAM.GetChoiceGroupChoiceList", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          var args = new DataPortalHookArgs(cmd);
          LoadCollection(cmd);
        }
      }
    }

    private void LoadCollection(SqlCommand cmd)
    {
      using (var dr = new SafeDataReader(cmd.ExecuteReader()))
      {
        Fetch(dr);
      }
    }

    private void Fetch(SafeDataReader dr)
    {
      var rlce = RaiseListChangedEvents;
      RaiseListChangedEvents = false;
      while (dr.Read())
      {
        Add(ChoiceGroupChoice.GetChoiceGroupChoice(dr));
      }
      RaiseListChangedEvents = rlce;
    }

    protected override void DataPortal_Update()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();

      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        Child_Update();
      }
    }

    internal void DeleteChoiceGroupChoice(string choiceGroupId)
    {
      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteChoiceGroupChoice", ctx.Connection))
        {
          cmd.CommandType = System.Data.CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@Id", choiceGroupId).DbType = System.Data.DbType.String;
          cmd.ExecuteNonQuery();
        }
      }
    }

    public void Remove(Choice choice)
    {
      foreach (ChoiceGroupChoice choiceGroupChoice in this)
      {
        if (choice.Id == choiceGroupChoice.ChoiceId)
        {
          Remove(choiceGroupChoice);
          break;
        }
      }
    }
  }
}
