/*
 * Represents one link between a question id and a choice group id as a CSLA editable child, with
 * both ids kept as strings. GetQuestionChoiceGroupMap builds one from a reader row and marks it
 * saved; after that, a parent's save routes it to Child_Insert, Child_Update or Child_DeleteSelf
 * according to its state. Each of those three first calls the admin-or-power-user authorization
 * check, then runs one stored procedure whose only parameters are the two ids.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;


namespace Alvovio.AM.Business
{
  /// <summary>
  /// Editable child object mapping a question
  /// to a choice group.
  /// </summary>
  [Serializable()]
  public class QuestionChoiceGroupMap : BusinessBase<QuestionChoiceGroupMap>
  {
    #region Business Methods

    public static readonly PropertyInfo<string> QuestionIdProperty =
     RegisterProperty<string>(p => p.QuestionId, "Question Id");
    /// <summary>
    /// QuestionId of the Question
    /// </summary>
    /// <value>The question id.</value>
    public string QuestionId
    {
        get { return GetProperty(QuestionIdProperty); }
        set { SetProperty(QuestionIdProperty, value); }
    }

    public static readonly PropertyInfo<string> ChoiceGroupIdProperty =
            RegisterProperty<string>(p => p.ChoiceGroupId, "Choice Group Id");
    /// <summary>
    /// ChoiceGroupId of the Question
    /// </summary>
    /// <value>The choice group id.</value>
    public string ChoiceGroupId
    {
        get { return GetProperty(ChoiceGroupIdProperty); }
        set { SetProperty(ChoiceGroupIdProperty, value); }
    }

    #endregion

    #region Factory Methods
    /// <summary>
    /// Used for rows read from the database: MarkOld flags the object as existing and clean so it
    /// is never inserted again, and rules are checked because LoadProperty skipped them.
    /// </summary>
    internal static QuestionChoiceGroupMap GetQuestionChoiceGroupMap(SafeDataReader dr)
    {
      QuestionChoiceGroupMap questionChoiceGroupMap = new QuestionChoiceGroupMap();
      questionChoiceGroupMap.MarkAsChild();
      questionChoiceGroupMap.Fetch(dr);
      questionChoiceGroupMap.MarkOld();
      questionChoiceGroupMap.BusinessRules.CheckRules();
      return questionChoiceGroupMap;
    }

    /// <summary>
    /// Private, so instances come from GetQuestionChoiceGroupMap; MarkAsChild means saving goes
    /// through the parent.
    /// </summary>
    private QuestionChoiceGroupMap()
    {
        MarkAsChild();
    }

    /// <summary>
    /// Loads a QuestionChoiceGroupMap object from the given SafeDataReader.
    /// </summary>
    /// <param name="dr">The SafeDataReader to use.</param>
    private void Fetch(SafeDataReader dr)
    {
        // SafeDataReader returns an empty string for a null column, so a null id in the database
        // arrives here as an empty string.
        LoadProperty(QuestionIdProperty, dr.GetString("QuestionId"));
        LoadProperty(ChoiceGroupIdProperty, dr.GetString("ChoiceGroupId"));
        var args = new DataPortalHookArgs(dr);
    }

    #endregion

    #region Data Access
    private void Child_Insert()
    {
        // Authorization is checked before any connection is opened or command built.
        ValidateHelper.AuthorizeAdminOrPowerUsers();
      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddQuestionChoiceGroupMap", ctx.Connection))
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@QuestionId", ReadProperty(QuestionIdProperty)).DbType = DbType.String;
          cmd.Parameters.AddWithValue("@ChoiceGroupId", ReadProperty(ChoiceGroupIdProperty)).DbType = DbType.String;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
          }
        }
      }

    /// <summary>
    /// Updates in the database all changes made
    /// to the QuestionChoiceGroupMap object.
    /// </summary>
    private void Child_Update()
    {
        ValidateHelper.AuthorizeAdminOrPowerUsers();
      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        // The two ids are the whole payload, so the update procedure receives the current values
        // of both and nothing else.
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionChoiceGroupMap", ctx.Connection))
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@QuestionId", ReadProperty(QuestionIdProperty)).DbType = DbType.String;
          cmd.Parameters.AddWithValue("@ChoiceGroupId", ReadProperty(ChoiceGroupIdProperty)).DbType = DbType.String;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Self deletes the QuestionChoiceGroupMap object.
    /// </summary>
    private void Child_DeleteSelf()
    {
        // The delete is identified only by the question id and choice group id pair, read from the
        // stored values.
        ValidateHelper.AuthorizeAdminOrPowerUsers();
      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionChoiceGroupMap", ctx.Connection))
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@QuestionId", ReadProperty(QuestionIdProperty)).DbType = DbType.String;
          cmd.Parameters.AddWithValue("@ChoiceGroupId", ReadProperty(ChoiceGroupIdProperty)).DbType = DbType.String;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }
    #endregion
  }
}
