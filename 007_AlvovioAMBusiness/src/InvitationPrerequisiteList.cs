/*
 * Holds the prerequisites of invitations as a CSLA editable root list. A criteria-based fetch
 * checks its input, authorizes against the invitation, picks a stored procedure by fetch type and
 * records that type so each row's child loads the matching set of columns. Saving the list opens a
 * connection manager and lets CSLA's Child_Update delete removed children and insert or update the
 * rest. Remove and Contains look up children by internal name.
 */
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace Alvovio.AM.Business
{
  [Serializable]
  public class InvitationPrerequisiteList : BusinessListBase<InvitationPrerequisiteList, InvitationPrerequisite>
  {
    /// <summary>
    /// Set by the criteria fetch before any rows are read and passed to every child; the
    /// parameterless fetch leaves it at the enum's default value.
    /// </summary>
    private InvitationPrerequisiteDataFetchType _dataFetchType;

    private InvitationPrerequisiteList()
    {
      // List-changed events are suspended while the Allow flags are set and then restored to their
      // previous state, so binding sees no intermediate notifications.
      bool raiseListChangedEvents = this.RaiseListChangedEvents;
      this.RaiseListChangedEvents = false;
      this.AllowNew = true;
      this.AllowEdit = true;
      this.AllowRemove = true;
      this.RaiseListChangedEvents = raiseListChangedEvents;
    }

    public static InvitationPrerequisiteList NewInvitationPrerequisiteList()
    {
      return DataPortal.Create<InvitationPrerequisiteList>();
    }

    public static InvitationPrerequisiteList GetInvitationPrerequisiteList()
    {
      return DataPortal.Fetch<InvitationPrerequisiteList>();
    }

    protected void DataPortal_Fetch()
    {
      using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand command = SQLHelper.GetCommand("RAM.GetInvitationPrerequisiteList", connectionManager.Connection))
        {
          command.CommandType = CommandType.StoredProcedure;
          new DataPortalHookArgs(command);
          this.LoadCollection(command);
        }
      }
    }

    private void LoadCollection(SqlCommand cmd)
    {
      using (SafeDataReader dr = new SafeDataReader((IDataReader) cmd.ExecuteReader()))
        this.Fetch(dr);
    }

    /// <summary>
    /// Events are suspended during the bulk add so bound controls are not notified once per row;
    /// the previous setting is restored afterwards.
    /// </summary>
    private void Fetch(SafeDataReader dr)
    {
      bool raiseListChangedEvents = this.RaiseListChangedEvents;
      this.RaiseListChangedEvents = false;
      while (dr.Read())
        this.Add(InvitationPrerequisite.GetInvitationPrerequisite(dr, this._dataFetchType));
      this.RaiseListChangedEvents = raiseListChangedEvents;
    }

    protected override void DataPortal_Update()
    {
      // Keeps a connection manager open while Child_Update walks the deleted items and then each
      // remaining child's insert or update.
      using (new SqlConnectionManager(SQLHelper.GetConnectionString()))
        this.Child_Update();
    }

    /// <summary>
    /// Null criteria and an empty invitation ID are logged and rejected here, before the data
    /// portal is called.
    /// </summary>
    public static InvitationPrerequisiteList GetInvitationPrerequisiteList(InvitationPrerequisiteList.InvitationPrerequisiteCriteria invitationPreqCrit)
    {
      if (invitationPreqCrit == null)
      {
        string name = "Null criteria received to get invitation prerequisite list";
        Logger.Instance.Error(name);
        throw new Exception(name);
      }
      if (invitationPreqCrit.InvitationID == Guid.Empty)
      {
        string name = "Invitation ID is empty";
        Logger.Instance.Error(name);
        throw new Exception(name);
      }
      return DataPortal.Fetch<InvitationPrerequisiteList>((object) invitationPreqCrit);
    }

    protected void DataPortal_Fetch(InvitationPrerequisiteList.InvitationPrerequisiteCriteria invitationPreqCrit)
    {
      ValidateHelper.AuthorizeQuestionnaireAndInvitationUsers(invitationPreqCrit.InvitationID.ToString(), true);
      string cmdText = "RAM.GetInvitationPrerequisiteAllListForInvitation";
      // The type must be stored before LoadCollection runs, because each child's Fetch reads it to
      // decide which columns to load.
      this._dataFetchType = invitationPreqCrit.Type;
      if (this._dataFetchType == InvitationPrerequisiteDataFetchType.OnlyInvitationPrerequisite)
        cmdText = "RAM.GetInvitationPrerequisiteListForInvitation";
      using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand command = SQLHelper.GetCommand(cmdText, connectionManager.Connection))
        {
          command.CommandType = CommandType.StoredProcedure;
          command.Parameters.AddWithValue("@InvitationID", (object) invitationPreqCrit.InvitationID).DbType = DbType.Guid;
          new DataPortalHookArgs(command);
          this.LoadCollection(command);
        }
      }
    }

    /// <summary>
    /// Removes only the first child whose internal name matches and does nothing when none match;
    /// the break is required because removing while enumerating would invalidate the enumerator.
    /// </summary>
    public void Remove(string internalName)
    {
      using (IEnumerator<InvitationPrerequisite> enumerator = ((IEnumerable<InvitationPrerequisite>) this).GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          InvitationPrerequisite current = enumerator.Current;
          if (current.InternalName == internalName)
          {
            this.Remove(current);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Returns the zero-based position of the first match and puts it in inviPreq; for example, a
    /// match on the third child returns 2. With no match, inviPreq stays null and the result is -1.
    /// </summary>
    public int Contains(string internalName, out InvitationPrerequisite inviPreq)
    {
      int num = -1;
      inviPreq = (InvitationPrerequisite) null;
      using (IEnumerator<InvitationPrerequisite> enumerator = ((IEnumerable<InvitationPrerequisite>) this).GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          InvitationPrerequisite current = enumerator.Current;
          ++num;
          if (current.InternalName == internalName)
          {
            inviPreq = current;
            return num;
          }
        }
      }
      if (inviPreq != null)
        return num;
      return -1;
    }

    /// <summary>
    /// Carries the invitation ID and fetch type through DataPortal.Fetch to the criteria-based
    /// DataPortal_Fetch overload.
    /// </summary>
    public class InvitationPrerequisiteCriteria
    {
      public Guid InvitationID { get; set; }

      public InvitationPrerequisiteDataFetchType Type { get; set; }

      public InvitationPrerequisiteCriteria(Guid invitationID, InvitationPrerequisiteDataFetchType type)
      {
        this.InvitationID = invitationID;
        this.Type = type;
      }
    }
  }
}
