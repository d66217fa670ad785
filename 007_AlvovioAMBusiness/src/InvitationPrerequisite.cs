/*
 * Holds one prerequisite attached to an invitation as a CSLA child object, loaded from a data
 * reader row and saved through stored procedures. A parent list builds instances with
 * GetInvitationPrerequisite, which calls Fetch, then marks the object old so a later save routes
 * to Child_Update instead of Child_Insert. Fetch always loads the name, invitation ID and viewed
 * and acknowledged flags; the five descriptive fields are loaded only for the All fetch type.
 * Insert and update send only the four always-loaded fields, and delete identifies the row by
 * invitation ID plus internal name.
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
  public class InvitationPrerequisite : BusinessBase<InvitationPrerequisite>
  {
    /// <summary>
    /// Each registration pairs a lambda naming the CLR property with the friendly name CSLA shows
    /// in rule messages; the getters and setters below go through these PropertyInfo objects rather
    /// than backing fields.
    /// </summary>
    public static readonly PropertyInfo<string> InternalNameProperty = RegisterProperty<string>((Expression<Func<InvitationPrerequisite, object>>) (p => p.InternalName), "Internal Name");
    public static readonly PropertyInfo<Guid> InvitationIDProperty = RegisterProperty<Guid>((Expression<Func<InvitationPrerequisite, object>>) (p => (object) p.InvitationID), "Invitation ID");
    public static readonly PropertyInfo<bool> PrerequisiteViewedProperty = RegisterProperty<bool>((Expression<Func<InvitationPrerequisite, object>>) (p => (object) p.PrerequisiteViewed), "Prerequisite Viewed");
    public static readonly PropertyInfo<bool> PrerequisiteAcknowledgedProperty = RegisterProperty<bool>((Expression<Func<InvitationPrerequisite, object>>) (p => (object) p.PrerequisiteAcknowledged), "Prerequisite Acknowledged");
    public static readonly PropertyInfo<byte> TypeProperty = RegisterProperty<byte>((Expression<Func<InvitationPrerequisite, object>>) (p => (object) p.Type), "Type");
    public static readonly PropertyInfo<string> ReferenceValueProperty = RegisterProperty<string>((Expression<Func<InvitationPrerequisite, object>>) (p => p.ReferenceValue), "Reference Value");
    public static readonly PropertyInfo<string> AttachmentNameProperty = RegisterProperty<string>((Expression<Func<InvitationPrerequisite, object>>) (p => p.AttachmentName), "Attachment Name");
    public static readonly PropertyInfo<string> DisplayNameProperty = RegisterProperty<string>((Expression<Func<InvitationPrerequisite, object>>) (p => p.DisplayName), "Display Name");
    public static readonly PropertyInfo<bool> CertificateRequiredProperty = RegisterProperty<bool>((Expression<Func<InvitationPrerequisite, object>>) (p => (object) p.CertificateRequired), "Certificate Required");

    public string InternalName
    {
      get
      {
        return this.GetProperty<string>(InvitationPrerequisite.InternalNameProperty);
      }
      set
      {
        this.SetProperty<string>(InvitationPrerequisite.InternalNameProperty, value);
      }
    }

    public Guid InvitationID
    {
      get
      {
        return this.GetProperty<Guid>(InvitationPrerequisite.InvitationIDProperty);
      }
      set
      {
        this.SetProperty<Guid>(InvitationPrerequisite.InvitationIDProperty, value);
      }
    }

    public bool PrerequisiteViewed
    {
      get
      {
        return this.GetProperty<bool>(InvitationPrerequisite.PrerequisiteViewedProperty);
      }
      set
      {
        this.SetProperty<bool>(InvitationPrerequisite.PrerequisiteViewedProperty, value);
      }
    }

    public bool PrerequisiteAcknowledged
    {
      get
      {
        return this.GetProperty<bool>(InvitationPrerequisite.PrerequisiteAcknowledgedProperty);
      }
      set
      {
        this.SetProperty<bool>(InvitationPrerequisite.PrerequisiteAcknowledgedProperty, value);
      }
    }

    /// <summary>
    /// Type and the four properties after it have private setters and are written only by Fetch, so
    /// they are read-only data that the insert and update procedures never receive.
    /// </summary>
    public byte Type
    {
      get
      {
        return this.GetProperty<byte>(InvitationPrerequisite.TypeProperty);
      }
      private set
      {
        this.SetProperty<byte>(InvitationPrerequisite.TypeProperty, value);
      }
    }

    public string ReferenceValue
    {
      get
      {
        return this.GetProperty<string>(InvitationPrerequisite.ReferenceValueProperty);
      }
      private set
      {
        this.SetProperty<string>(InvitationPrerequisite.ReferenceValueProperty, value);
      }
    }

    public string AttachmentName
    {
      get
      {
        return this.GetProperty<string>(InvitationPrerequisite.AttachmentNameProperty);
      }
      private set
      {
        this.SetProperty<string>(InvitationPrerequisite.AttachmentNameProperty, value);
      }
    }

    public string DisplayName
    {
      get
      {
        return this.GetProperty<string>(InvitationPrerequisite.DisplayNameProperty);
      }
      private set
      {
        this.SetProperty<string>(InvitationPrerequisite.DisplayNameProperty, value);
      }
    }

    public bool CertificateRequired
    {
      get
      {
        return this.GetProperty<bool>(InvitationPrerequisite.CertificateRequiredProperty);
      }
      private set
      {
        this.SetProperty<bool>(InvitationPrerequisite.CertificateRequiredProperty, value);
      }
    }

    /// <summary>
    /// Private so instances come from the factory or the data portal; MarkAsChild means the object
    /// is saved through its parent's update, not on its own.
    /// </summary>
    private InvitationPrerequisite()
    {
      this.MarkAsChild();
    }

    /// <summary>
    /// CreateChild runs Child_Create on this object and returns it as a new child.
    /// </summary>
    public static InvitationPrerequisite NewInvitationPrerequisite()
    {
      return DataPortal.CreateChild<InvitationPrerequisite>();
    }

    /// <summary>
    /// RunLocal keeps creation on the calling side instead of crossing to a remote data portal,
    /// since no database work happens here.
    /// </summary>
    [RunLocal]
    protected override void Child_Create()
    {
      this.LoadProperty<string>(InvitationPrerequisite.InternalNameProperty, (string) null);
      this.LoadProperty((Csla.Core.IPropertyInfo) InvitationPrerequisite.InvitationIDProperty, (object) null);
      this.LoadProperty((Csla.Core.IPropertyInfo) InvitationPrerequisite.PrerequisiteViewedProperty, (object) null);
      this.LoadProperty((Csla.Core.IPropertyInfo) InvitationPrerequisite.PrerequisiteAcknowledgedProperty, (object) null);
      new DataPortalHookArgs();
      base.Child_Create();
    }

    /// <summary>
    /// Order matters: properties are loaded first, then MarkOld clears the new and dirty flags so
    /// an unedited fetched item is skipped on save, and CheckRules runs last so rules see the
    /// loaded values.
    /// </summary>
    internal static InvitationPrerequisite GetInvitationPrerequisite(SafeDataReader dr, InvitationPrerequisiteDataFetchType type)
    {
      InvitationPrerequisite invitationPrerequisite = new InvitationPrerequisite();
      invitationPrerequisite.Fetch(dr, type);
      invitationPrerequisite.MarkOld();
      invitationPrerequisite.BusinessRules.CheckRules();
      return invitationPrerequisite;
    }

    /// <summary>
    /// SafeDataReader substitutes defaults for null columns, so the explicit IsDBNull checks are
    /// what keep ReferenceValue, AttachmentName and DisplayName null rather than empty strings.
    /// With any fetch type other than All, the five descriptive columns are not read, so the result
    /// set need not contain them and those properties keep their defaults.
    /// </summary>
    private void Fetch(SafeDataReader dr, InvitationPrerequisiteDataFetchType dataFetchType = InvitationPrerequisiteDataFetchType.All)
    {
      this.LoadProperty<string>(InvitationPrerequisite.InternalNameProperty, dr.GetString("InternalName"));
      this.LoadProperty<Guid>(InvitationPrerequisite.InvitationIDProperty, dr.GetGuid("InvitationID"));
      this.LoadProperty<bool>(InvitationPrerequisite.PrerequisiteViewedProperty, dr.GetBoolean("PrerequisiteViewed"));
      this.LoadProperty<bool>(InvitationPrerequisite.PrerequisiteAcknowledgedProperty, dr.GetBoolean("PrerequisiteAcknowledged"));
      if (dataFetchType == InvitationPrerequisiteDataFetchType.All)
      {
        this.LoadProperty<byte>(InvitationPrerequisite.TypeProperty, dr.GetByte("Type"));
        this.LoadProperty<string>(InvitationPrerequisite.ReferenceValueProperty, !dr.IsDBNull("ReferenceValue") ? dr.GetString("ReferenceValue") : (string) null);
        this.LoadProperty<string>(InvitationPrerequisite.AttachmentNameProperty, !dr.IsDBNull("AttachmentName") ? dr.GetString("AttachmentName") : (string) null);
        this.LoadProperty<string>(InvitationPrerequisite.DisplayNameProperty, !dr.IsDBNull("DisplayName") ? dr.GetString("DisplayName") : (string) null);
        this.LoadProperty<bool>(InvitationPrerequisite.CertificateRequiredProperty, dr.GetBoolean("CertificateRequired"));
      }
      new DataPortalHookArgs(dr);
    }

    /// <summary>
    /// Runs from the parent list's save for items still marked new; the invitation-scoped
    /// authorization check comes before any connection is opened.
    /// </summary>
    private void Child_Insert()
    {
      // ReadProperty bypasses CSLA's per-property read authorization, which the insert and update
      // paths rely on to read values directly.
      ValidateHelper.AuthorizeQuestionnaireAndInvitationUsers(this.ReadProperty<Guid>(InvitationPrerequisite.InvitationIDProperty).ToString(), true);
      using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand command = SQLHelper.GetCommand("RAM.AddInvitationPrerequisite", connectionManager.Connection))
        {
          command.CommandType = CommandType.StoredProcedure;
          command.Parameters.AddWithValue("@InternalName", (object) this.ReadProperty<string>(InvitationPrerequisite.InternalNameProperty)).DbType = DbType.String;
          command.Parameters.AddWithValue("@InvitationID", (object) this.ReadProperty<Guid>(InvitationPrerequisite.InvitationIDProperty)).DbType = DbType.Guid;
          command.Parameters.AddWithValue("@PrerequisiteViewed", (object) this.ReadProperty<bool>(InvitationPrerequisite.PrerequisiteViewedProperty)).DbType = DbType.Boolean;
          command.Parameters.AddWithValue("@PrerequisiteAcknowledged", (object) this.ReadProperty<bool>(InvitationPrerequisite.PrerequisiteAcknowledgedProperty)).DbType = DbType.Boolean;
          new DataPortalHookArgs(command);
          command.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Same parameters as the insert, so the procedure has only the internal name and invitation ID
    /// to locate the row and the two flags to change.
    /// </summary>
    private void Child_Update()
    {
      ValidateHelper.AuthorizeQuestionnaireAndInvitationUsers(this.ReadProperty<Guid>(InvitationPrerequisite.InvitationIDProperty).ToString(), true);
      using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand command = SQLHelper.GetCommand("RAM.UpdateInvitationPrerequisite", connectionManager.Connection))
        {
          command.CommandType = CommandType.StoredProcedure;
          command.Parameters.AddWithValue("@InternalName", (object) this.ReadProperty<string>(InvitationPrerequisite.InternalNameProperty)).DbType = DbType.String;
          command.Parameters.AddWithValue("@InvitationID", (object) this.ReadProperty<Guid>(InvitationPrerequisite.InvitationIDProperty)).DbType = DbType.Guid;
          command.Parameters.AddWithValue("@PrerequisiteViewed", (object) this.ReadProperty<bool>(InvitationPrerequisite.PrerequisiteViewedProperty)).DbType = DbType.Boolean;
          command.Parameters.AddWithValue("@PrerequisiteAcknowledged", (object) this.ReadProperty<bool>(InvitationPrerequisite.PrerequisiteAcknowledgedProperty)).DbType = DbType.Boolean;
          new DataPortalHookArgs(command);
          command.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Called for items removed from the parent list; unlike insert and update it uses the
    /// admin-or-power-user check rather than the invitation-scoped one.
    /// </summary>
    private void Child_DeleteSelf()
    {
      ValidateHelper.AuthorizeAdminOrPowerUsers();
      using (SqlConnectionManager connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand command = SQLHelper.GetCommand("RAM.DeleteInvitationPrerequisite", connectionManager.Connection))
        {
          command.CommandType = CommandType.StoredProcedure;
          // Uses the public getters, which pass through GetProperty's read authorization, whereas
          // insert and update use ReadProperty.
          command.Parameters.AddWithValue("@InvitationID", (object) this.InvitationID).DbType = DbType.Guid;
          command.Parameters.AddWithValue("@InternalName", (object) this.InternalName).DbType = DbType.String;
          new DataPortalHookArgs(command);
          command.ExecuteNonQuery();
        }
      }
    }
  }
}
