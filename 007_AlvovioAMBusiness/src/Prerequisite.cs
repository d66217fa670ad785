/*
 * Holds one prerequisite of a document or assessment as a CSLA editable child and moves it to and
 * from SQL Server stored procedures. Objects come from NewPrerequisite, which runs Child_Create
 * with defaults and a UTC creation time, or from GetPrerequisite, which PrerequisiteList.Fetch
 * calls once per reader row and which marks the result as already saved. When the owning list
 * saves, the CSLA child data portal picks Child_Insert, Child_Update or Child_DeleteSelf from the
 * object's new, dirty or deleted state. Each of these runs one stored procedure with the
 * properties as parameters. DocumentORAssessementID and InternalName together are the only values
 * the delete procedure receives.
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
  /// Editable child object representing a prerequisite
  /// of a document or an assessment.
  /// </summary>
  [Serializable()]
  public class Prerequisite : BusinessBase<Prerequisite>
  {
    #region Business Methods

    /// <summary>
    /// Each field is a registered CSLA managed property: GetProperty and SetProperty go through it,
    /// so a set marks the object dirty and runs rules, while LoadProperty and ReadProperty in the
    /// data methods bypass that.
    /// </summary>
    public static readonly PropertyInfo<string> InternalNameProperty =
            RegisterProperty<string>(p => p.InternalName, "Internal Name");
    /// <summary>
    /// Internal Name of the prerequisite
    /// </summary>
    /// <value>The internal Name.</value>
    public string InternalName
    {
        get { return GetProperty(InternalNameProperty); }
        set { SetProperty(InternalNameProperty, value); }
    }

    /// <summary>
    /// Parent id; together with InternalName it is the pair passed to RAM.DeletePrerequisite, so
    /// changing either one changes what the delete procedure receives.
    /// </summary>
    public static readonly PropertyInfo<Guid> DocumentORAssessementIDProperty =
           RegisterProperty<Guid>(p => p.DocumentORAssessementID, "Document ORAssessement ID");
    /// <summary>
    /// DocumentORAssessementID (parent id) of the prerequisite
    /// </summary>
    /// <value>The DocumentORAssessement id.</value>
    public Guid DocumentORAssessementID
    {
        get { return GetProperty(DocumentORAssessementIDProperty); }
        set { SetProperty(DocumentORAssessementIDProperty, value); }
    }

    /// <summary>
    /// Read with GetByte and sent as DbType.Byte, so it holds values from 0 to 255.
    /// </summary>
    public static readonly PropertyInfo<byte> TypeProperty =
            RegisterProperty<byte>(p => p.Type, "Type");
    /// <summary>
    /// Type property of the prerequisite
    /// </summary>
    /// <value>The Type property.</value>
    public byte Type
    {
        get { return GetProperty(TypeProperty); }
        set { SetProperty(TypeProperty, value); }
    }

    public static readonly PropertyInfo<string> ReferenceValueProperty =
            RegisterProperty<string>(p => p.ReferenceValue, "Reference Value");
    /// <summary>
    /// ReferenceValue  of the prerequisite
    /// </summary>
    /// <value>The reference value.</value>
    public string ReferenceValue
    {
        get { return GetProperty(ReferenceValueProperty); }
        set { SetProperty(ReferenceValueProperty, value); }
    }

    public static readonly PropertyInfo<string> AttachmentNameProperty =
            RegisterProperty<string>(p => p.AttachmentName, "Attachment Name");
    /// <summary>
    /// Attachment Name of the prerequisite
    /// </summary>
    /// <value>The attachment Name.</value>
    public string AttachmentName
    {
        get { return GetProperty(AttachmentNameProperty); }
        set { SetProperty(AttachmentNameProperty, value); }
    }

    /// <summary>
    /// Kept as text, read with GetString and sent as DbType.String; no numeric parsing or
    /// formatting happens here.
    /// </summary>
    public static readonly PropertyInfo<string> AttachmentSizeProperty =
            RegisterProperty<string>(p => p.AttachmentSize, "Attachment Size");
    /// <summary>
    /// Attachment Size of the prerequisite
    /// </summary>
    /// <value>The attachment size.</value>
    public string AttachmentSize
    {
        get { return GetProperty(AttachmentSizeProperty); }
        set { SetProperty(AttachmentSizeProperty, value); }
    }

    public static readonly PropertyInfo<string> DisplayNameProperty =
            RegisterProperty<string>(p => p.DisplayName, "Display Name");
    /// <summary>
    /// Display Name of the prerequisite
    /// </summary>
    /// <value>The display name.</value>
    public string DisplayName
    {
        get { return GetProperty(DisplayNameProperty); }
        set { SetProperty(DisplayNameProperty, value); }
    }

    public static readonly PropertyInfo<bool> CertificateRequiredProperty =
       RegisterProperty<bool>(p => p.CertificateRequired, "Certificate Required");
    /// <summary>
    /// CertificateRequired of the prerequisite
    /// </summary>
    /// <value>Indicates Certificate Required.</value>
    public bool CertificateRequired
    {
        get { return GetProperty(CertificateRequiredProperty); }
        set { SetProperty(CertificateRequiredProperty, value); }
    }

    public static readonly PropertyInfo<DateTime> CreatedDateProperty =
            RegisterProperty<DateTime>(p => p.CreatedDate, "Created Date");
    /// <summary>
    /// CreatedDate of the prerequisite
    /// </summary>
    /// <value>The created date.</value>
    public DateTime CreatedDate
    {
        get { return GetProperty(CreatedDateProperty); }
        set { SetProperty(CreatedDateProperty, value); }
    }

    #endregion

    #region Factory Methods
    /// <summary>
    /// Creates a new Prerequisite object.
    /// </summary>
    public static Prerequisite NewPrerequisite()
    {
      // CreateChild goes through the data portal, which runs Child_Create, so the result starts as
      // a new child with its defaults loaded.
      return DataPortal.CreateChild<Prerequisite>();
    }

    /// <summary>
    /// Private, so instances come only from NewPrerequisite or GetPrerequisite; MarkAsChild makes
    /// saving go through the parent instead of directly.
    /// </summary>
    private Prerequisite()
    {
        MarkAsChild();
    }

    /// <summary>
    /// RunLocal keeps creation on the calling side, since this step only sets defaults and touches
    /// no database.
    /// </summary>
    [RunLocal]
    protected override void Child_Create()
    {
        // LoadProperty sets the starting values without marking the object dirty or running rules.
        LoadProperty(InternalNameProperty, null);
        LoadProperty(DocumentORAssessementIDProperty, null);
        LoadProperty(TypeProperty, null);
        LoadProperty(ReferenceValueProperty, null);
        LoadProperty(DisplayNameProperty, null);
        LoadProperty(CertificateRequiredProperty, null);
        // Stamped in UTC once at creation and sent unchanged by both insert and update, so saving
        // never refreshes it.
        LoadProperty(CreatedDateProperty, DateTime.UtcNow);
        var args = new DataPortalHookArgs();
        // Lets the base class finish the create step after the defaults are in place.
        base.Child_Create();
    }

    /// <summary>
    /// Loads a Prerequisite object from the given SafeDataReader.
    /// </summary>
    /// <param name="dr">The SafeDataReader to use.</param>
    private void Fetch(SafeDataReader dr)
    {
        // These fields are read directly; SafeDataReader turns a database null into the type's
        // default, such as an empty string, an empty Guid, 0, false or DateTime.MinValue.
        LoadProperty(InternalNameProperty, dr.GetString("InternalName"));
        LoadProperty(DocumentORAssessementIDProperty, dr.GetGuid("DocumentORAssessementID"));
        LoadProperty(TypeProperty, dr.GetByte("Type"));
        // The optional text columns are checked with IsDBNull first, so a database null becomes a
        // null property rather than the empty string SafeDataReader would give. Insert and update
        // then send that null back as DBNull.
        LoadProperty(ReferenceValueProperty, !dr.IsDBNull("ReferenceValue") ? dr.GetString("ReferenceValue") : null);
        LoadProperty(AttachmentNameProperty, !dr.IsDBNull("AttachmentName") ? dr.GetString("AttachmentName") : null);
        LoadProperty(AttachmentSizeProperty, !dr.IsDBNull("AttachmentSize") ? dr.GetString("AttachmentSize") : null);
        LoadProperty(DisplayNameProperty, !dr.IsDBNull("DisplayName") ? dr.GetString("DisplayName") : null);
        LoadProperty(CertificateRequiredProperty, dr.GetBoolean("CertificateRequired"));
        LoadProperty(CreatedDateProperty, dr.GetDateTime("CreatedDate"));
        var args = new DataPortalHookArgs(dr);
    }

    #endregion

    #region Data Access
    /// <summary>
    /// Inserts a new Prerequisite object in the database.
    /// </summary>
    private void Child_Insert()
    {
      // Runs for a new prerequisite when the parent list saves; ReadProperty reads the stored
      // values without the authorization checks of the public getters.
      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddPrerequisite", ctx.Connection))
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@InternalName", ReadProperty(InternalNameProperty)).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@DocumentORAssessementID", ReadProperty(DocumentORAssessementIDProperty)).DbType = DbType.Guid;
            cmd.Parameters.AddWithValue("@Type", ReadProperty(TypeProperty)).DbType = DbType.Byte;
            // A null string is replaced by DBNull.Value because ADO.NET treats a parameter whose
            // value is null as not supplied; the cast to object gives both branches one type.
            cmd.Parameters.AddWithValue("@ReferenceValue", ReadProperty(ReferenceValueProperty) != null ? (object)ReadProperty(ReferenceValueProperty) : DBNull.Value).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@AttachmentName", ReadProperty(AttachmentNameProperty) != null ? (object)ReadProperty(AttachmentNameProperty) : DBNull.Value).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@AttachmentSize", ReadProperty(AttachmentSizeProperty) != null ? (object)ReadProperty(AttachmentSizeProperty) : DBNull.Value).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@DisplayName", ReadProperty(DisplayNameProperty) != null ? (object)ReadProperty(DisplayNameProperty) : DBNull.Value).DbType = DbType.String;
            cmd.Parameters.AddWithValue("@CertificateRequired", ReadProperty(CertificateRequiredProperty)).DbType = DbType.Boolean;
            cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty)).DbType = DbType.DateTime;
            var args = new DataPortalHookArgs(cmd);
            cmd.ExecuteNonQuery();
          }
        }
      }

    /// <summary>
    /// Updates in the database all changes made
    /// to the Prerequisite object.
    /// </summary>
    private void Child_Update()
    {
      // Sends the same nine parameters as Child_Insert, using the current InternalName and parent
      // id rather than the values at load time.
      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdatePrerequisite", ctx.Connection))
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@InternalName", ReadProperty(InternalNameProperty)).DbType = DbType.String;
          cmd.Parameters.AddWithValue("@DocumentORAssessementID", ReadProperty(DocumentORAssessementIDProperty)).DbType = DbType.Guid;
          cmd.Parameters.AddWithValue("@Type", ReadProperty(TypeProperty)).DbType = DbType.Byte;
          cmd.Parameters.AddWithValue("@ReferenceValue", ReadProperty(ReferenceValueProperty) != null ? (object)ReadProperty(ReferenceValueProperty) : DBNull.Value).DbType = DbType.String;
          cmd.Parameters.AddWithValue("@AttachmentName", ReadProperty(AttachmentNameProperty) != null ? (object)ReadProperty(AttachmentNameProperty) : DBNull.Value).DbType = DbType.String;
          cmd.Parameters.AddWithValue("@AttachmentSize", ReadProperty(AttachmentSizeProperty) != null ? (object)ReadProperty(AttachmentSizeProperty) : DBNull.Value).DbType = DbType.String;
          cmd.Parameters.AddWithValue("@DisplayName", ReadProperty(DisplayNameProperty) != null ? (object)ReadProperty(DisplayNameProperty) : DBNull.Value).DbType = DbType.String;
          cmd.Parameters.AddWithValue("@CertificateRequired", ReadProperty(CertificateRequiredProperty)).DbType = DbType.Boolean;
          cmd.Parameters.AddWithValue("@CreatedDate", ReadProperty(CreatedDateProperty)).DbType = DbType.DateTime;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Self deletes the Prerequisite object.
    /// </summary>
    private void Child_DeleteSelf()
    {
        // Runs when a loaded prerequisite that was removed from its list is saved; it passes this
        // object's own key values, read through the public getters, to Child_Delete.
        Child_Delete(DocumentORAssessementID, InternalName);
    }

    /// <summary>
    /// Deletes the Prerequisite object from database.
    /// </summary>
    protected void Child_Delete(Guid documentORAssessementID, string internalName)
    {
      // Deletes by the parent id and internal name pair alone; no other field is sent.
      using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
      {
        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeletePrerequisite", ctx.Connection))
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.Parameters.AddWithValue("@InternalName", internalName).DbType = DbType.String;
          cmd.Parameters.AddWithValue("@DocumentORAssessementID", documentORAssessementID).DbType = DbType.Guid;
          var args = new DataPortalHookArgs(cmd);
          cmd.ExecuteNonQuery();
        }
      }
    }
    #endregion

    /// <summary>
    /// Builds an item from the current reader row; the caller advances the reader, and this method
    /// only reads columns from it.
    /// </summary>
    internal static Prerequisite GetPrerequisite(SafeDataReader dr)
    {
      Prerequisite prerequisite = new Prerequisite();
      prerequisite.MarkAsChild();
      prerequisite.Fetch(dr);
      // MarkOld clears the new and dirty flags, so a later save treats the object as existing: it
      // is updated if edited and deleted if removed, but never inserted.
      prerequisite.MarkOld();
      // Rules are checked after loading because LoadProperty does not run them, so the broken-rule
      // state reflects the fetched values.
      prerequisite.BusinessRules.CheckRules();
      return prerequisite;
    }
  }
}
