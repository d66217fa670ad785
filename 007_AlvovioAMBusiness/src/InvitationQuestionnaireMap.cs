/*
 * Links an invitation to a questionnaire as a CSLA child object, loaded from a data reader row and
 * saved through stored procedures. Because it derives from AMBusinessBase, its property read and
 * write authorization checks always pass. GetInvitationQuestionnaireMap loads a row and then marks
 * the object old, so later saves go to Child_Update. Insert, update and delete all run the
 * admin-or-power-user check first. Delete identifies the row by invitation ID plus questionnaire
 * ID.
 */
using Csla;
using Csla.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace Alvovio.AM.Business
{
  [Serializable]
  public class InvitationQuestionnaireMap : AMBusinessBase<InvitationQuestionnaireMap>
  {
    public static readonly PropertyInfo<Guid> InvitationIdProperty = RegisterProperty<Guid>((Expression<Func<InvitationQuestionnaireMap, object>>) (p => (object) p.InvitationId), "Invitation Id");
    public static readonly PropertyInfo<string> QuestionnaireIdProperty = RegisterProperty<string>((Expression<Func<InvitationQuestionnaireMap, object>>) (p => p.QuestionnaireId), "Questionnaire Id");
    public static readonly PropertyInfo<string> QuestionnaireNameProperty = RegisterProperty<string>((Expression<Func<InvitationQuestionnaireMap, object>>) (p => p.QuestionnaireName), "Questionnaire Name");
    public static readonly PropertyInfo<string> QuestionnaireParentHierarchyProperty = RegisterProperty<string>((Expression<Func<InvitationQuestionnaireMap, object>>) (p => p.QuestionnaireParentHierarchy), "Questionnaire Parent Hierarchy");

    public Guid InvitationId
    {
      get
      {
        return this.GetProperty<Guid>(InvitationQuestionnaireMap.InvitationIdProperty);
      }
      set
      {
        this.SetProperty<Guid>(InvitationQuestionnaireMap.InvitationIdProperty, value);
      }
    }

    public string QuestionnaireId
    {
      get
      {
        return this.GetProperty<string>(InvitationQuestionnaireMap.QuestionnaireIdProperty);
      }
      set
      {
        this.SetProperty<string>(InvitationQuestionnaireMap.QuestionnaireIdProperty, value);
      }
    }

    /// <summary>
    /// Has no setter and is loaded only by Fetch, so the questionnaire name is display data that
    /// insert and update never send.
    /// </summary>
    public string QuestionnaireName
    {
      get
      {
        return this.GetProperty<string>(InvitationQuestionnaireMap.QuestionnaireNameProperty);
      }
    }

    public string QuestionnaireParentHierarchy
    {
      get
      {
        return this.GetProperty<string>(InvitationQuestionnaireMap.QuestionnaireParentHierarchyProperty);
      }
      set
      {
        this.SetProperty<string>(InvitationQuestionnaireMap.QuestionnaireParentHierarchyProperty, value);
      }
    }

    /// <summary>
    /// Private so instances come from GetInvitationQuestionnaireMap or the data portal; MarkAsChild
    /// makes the object save through its parent.
    /// </summary>
    private InvitationQuestionnaireMap()
    {
      this.MarkAsChild();
    }

    /// <summary>
    /// Properties are loaded first, MarkOld then clears the new and dirty flags so an unedited row
    /// is skipped on save, and rules are checked last against the loaded values.
    /// </summary>
    internal static InvitationQuestionnaireMap GetInvitationQuestionnaireMap(SafeDataReader dr)
    {
      InvitationQuestionnaireMap invitationQuestionnaireMap = new InvitationQuestionnaireMap();
      invitationQuestionnaireMap.MarkAsChild();
      invitationQuestionnaireMap.Fetch(dr);
      invitationQuestionnaireMap.MarkOld();
      invitationQuestionnaireMap.BusinessRules.CheckRules();
      return invitationQuestionnaireMap;
    }

    /// <summary>
    /// SafeDataReader turns null columns into defaults, so the IsDBNull check is what keeps a
    /// missing parent hierarchy as null rather than an empty string; the other three columns get no
    /// such check.
    /// </summary>
    private void Fetch(SafeDataReader dr)
    {
      this.LoadProperty<Guid>(InvitationQuestionnaireMap.InvitationIdProperty, dr.GetGuid("InvitationId"));
      this.LoadProperty<string>(InvitationQuestionnaireMap.QuestionnaireIdProperty, dr.GetString("QuestionnaireId"));
      this.LoadProperty<string>(InvitationQuestionnaireMap.QuestionnaireNameProperty, dr.GetString("QuestionnaireName"));
      this.LoadProperty<string>(InvitationQuestionnaireMap.QuestionnaireParentHierarchyProperty, !dr.IsDBNull("QuestionnaireParentHierarchy") ? dr.GetString("QuestionnaireParentHierarchy") : (string) null);
      new DataPortalHookArgs(dr);
    }

    /// <summary>
    /// The three parameters are the full set the add procedure receives; QuestionnaireName is not
    /// written.
    /// </summary>
    private void Child_Insert()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();
      using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand command = SQLHelper.GetCommand("RAM.AddInvitationQuestionnaireMap", connectionManager.Connection))
        {
          command.CommandType = CommandType.StoredProcedure;
          command.Parameters.AddWithValue("@InvitationId", (object) this.ReadProperty<Guid>(InvitationQuestionnaireMap.InvitationIdProperty)).DbType = DbType.Guid;
          command.Parameters.AddWithValue("@QuestionnaireId", (object) this.ReadProperty<string>(InvitationQuestionnaireMap.QuestionnaireIdProperty)).DbType = DbType.String;
          // A null or empty hierarchy is sent as DBNull, so a value of "" is stored as NULL rather
          // than as an empty string.
          command.Parameters.AddWithValue("@QuestionnaireParentHierarchy", !string.IsNullOrEmpty(this.ReadProperty<string>(InvitationQuestionnaireMap.QuestionnaireParentHierarchyProperty)) ? (object) this.ReadProperty<string>(InvitationQuestionnaireMap.QuestionnaireParentHierarchyProperty) : (object) DBNull.Value).DbType = DbType.String;
          new DataPortalHookArgs(command);
          command.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Sends the same three parameters as the insert, with the same rule that a null or empty
    /// hierarchy is sent as DBNull.
    /// </summary>
    private void Child_Update()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();
      using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand command = SQLHelper.GetCommand("RAM.UpdateInvitationQuestionnaireMap", connectionManager.Connection))
        {
          command.CommandType = CommandType.StoredProcedure;
          command.Parameters.AddWithValue("@InvitationId", (object) this.ReadProperty<Guid>(InvitationQuestionnaireMap.InvitationIdProperty)).DbType = DbType.Guid;
          command.Parameters.AddWithValue("@QuestionnaireId", (object) this.ReadProperty<string>(InvitationQuestionnaireMap.QuestionnaireIdProperty)).DbType = DbType.String;
          command.Parameters.AddWithValue("@QuestionnaireParentHierarchy", !string.IsNullOrEmpty(this.ReadProperty<string>(InvitationQuestionnaireMap.QuestionnaireParentHierarchyProperty)) ? (object) this.ReadProperty<string>(InvitationQuestionnaireMap.QuestionnaireParentHierarchyProperty) : (object) DBNull.Value).DbType = DbType.String;
          new DataPortalHookArgs(command);
          command.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Runs for maps removed from the parent collection; only the two IDs are sent, since they
    /// identify the link to delete.
    /// </summary>
    private void Child_DeleteSelf()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();
      using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand command = SQLHelper.GetCommand("RAM.DeleteInvitationQuestionnaireMap", connectionManager.Connection))
        {
          command.CommandType = CommandType.StoredProcedure;
          command.Parameters.AddWithValue("@InvitationId", (object) this.ReadProperty<Guid>(InvitationQuestionnaireMap.InvitationIdProperty)).DbType = DbType.Guid;
          command.Parameters.AddWithValue("@QuestionnaireId", (object) this.ReadProperty<string>(InvitationQuestionnaireMap.QuestionnaireIdProperty)).DbType = DbType.String;
          new DataPortalHookArgs(command);
          command.ExecuteNonQuery();
        }
      }
    }
  }
}
