using System;
using System.Linq;
using System.Data;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using Alvovio.AM.Util;
using System.ComponentModel;

namespace Alvovio.AM.Business
{ 
  /// <summary>
  /// This is a generated <see cref="AssessmentInvitationInfoAssetNode"/> business object.
  /// </summary>
[Serializable()]
public class AssessmentInvitationInfoAssetNode : Csla.BusinessBase<AssessmentInvitationInfoAssetNode>
  {
    #region Business Methods

    /// <summary>
    /// Maintains metadata about <see cref="AssessmentId"/> property.
    /// </summary>
    public static readonly PropertyInfo<System.Guid> AssessmentIdProperty = RegisterProperty<System.Guid>(p => p.AssessmentId, "Assessment Id");
    /// <summary>
    /// Gets the Assessment Id.
    /// </summary>
    /// <value>The Assessment Id.</value>
    public System.Guid AssessmentId
    {
      get { return GetProperty(AssessmentIdProperty); }
      // Setting through SetProperty runs the property's rules and marks the node dirty. Fetch uses
      // LoadProperty, which does neither.
      set { SetProperty(AssessmentIdProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="AssetId"/> property.
    /// </summary>
    public static readonly PropertyInfo<System.Guid> AssetIdProperty = RegisterProperty<System.Guid>(p => p.AssetId, "Asset Id");
    /// <summary>
    /// Gets the Asset Id.
    /// </summary>
    /// <value>The Asset Id.</value>
    public System.Guid AssetId
    {
      get { return GetProperty(AssetIdProperty); }
      set { SetProperty(AssetIdProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="ParentId"/> property.
    /// </summary>
    public static readonly PropertyInfo<System.Guid?> ParentIdProperty = RegisterProperty<System.Guid?>(p => p.ParentId, "Parent Id", default(System.Guid?));
    /// <summary>
    /// Gets the Parent Id.
    /// </summary>
    /// <value>The Parent Id.</value>
    public System.Guid? ParentId
    {
      get { return GetProperty(ParentIdProperty); }
      // ParentId is nullable. A value of null is how a node is told apart as having no parent in
      // the tree.
      set { SetProperty(ParentIdProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="IsSeleted"/> property.
    /// </summary>
    public static readonly PropertyInfo<byte> IsSeletedProperty = RegisterProperty<byte>(p => p.IsSeleted, "Is Seleted");
    /// <summary>
    /// Gets the Is Seleted.
    /// </summary>
    /// <value>The Is Seleted.</value>
    public byte IsSeleted
    {
      get { return GetProperty(IsSeletedProperty); }
      // IsSeleted holds a byte, not a bool. Code comparing it must use numeric values.
      set { SetProperty(IsSeletedProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="Name"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name, "Name");
    /// <summary>
    /// Gets the Name.
    /// </summary>
    /// <value>The Name.</value>
    public string Name
    {
      get { return GetProperty(NameProperty); }
      set { SetProperty(NameProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="Version"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> VersionProperty = RegisterProperty<string>(p => p.Version, "Version");
    /// <summary>
    /// Gets the Version.
    /// </summary>
    /// <value>The Version.</value>
    public string Version
    {
      get { return GetProperty(VersionProperty); }
      set { SetProperty(VersionProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="SubType"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> SubTypeProperty = RegisterProperty<string>(p => p.SubType, "SubType");
    /// <summary>
    /// Gets the SubType.
    /// </summary>
    /// <value>The SubType.</value>
    public string SubType
    {
      get { return GetProperty(SubTypeProperty); }
      set { SetProperty(SubTypeProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="AssetType"/> property.
    /// </summary>
    public static readonly PropertyInfo<int> AssetTypeProperty = RegisterProperty<int>(p => p.AssetType, "AssetType");
    /// <summary>
    /// Gets the AssetType.
    /// </summary>
    /// <value>The AssetType.</value>
    public int AssetType
    {
      get { return GetProperty(AssetTypeProperty); }
      set { SetProperty(AssetTypeProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="OwnerSID"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> OwnerSIDProperty = RegisterProperty<string>(p => p.OwnerSID, "OwnerSID");
    /// <summary>
    /// Gets the OwnerSID.
    /// </summary>
    /// <value>The OwnerSID.</value>
    public string OwnerSID
    {
      get { return GetProperty(OwnerSIDProperty); }
      set { SetProperty(OwnerSIDProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="OwnerName"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> OwnerNameProperty = RegisterProperty<string>(p => p.OwnerName, "OwnerName");
    /// <summary>
    /// Gets the Owner Name.
    /// </summary>
    /// <value>The Owner Name.</value>
    public string OwnerName
    {
      get { return GetProperty(OwnerNameProperty); }
      set { SetProperty(OwnerNameProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="OwnerDisplayName"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> OwnerDisplayNameProperty = RegisterProperty<string>(p => p.OwnerDisplayName, "OwnerDisplayName");
    /// <summary>
    /// Gets the Owner DisplayName.
    /// </summary>
    /// <value>The Owner DisplayName.</value>
    public string OwnerDisplayName
    {
      get { return GetProperty(OwnerDisplayNameProperty); }
      // OwnerDisplayName and OwnerName come from separate columns, DisplayName and UserName.
      // Either can be null while the other is set.
      set { SetProperty(OwnerDisplayNameProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="OwnerEmail"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> OwnerEmailProperty = RegisterProperty<string>(p => p.OwnerEmail, "OwnerEmail");
    /// <summary>
    /// Gets the Owner Email.
    /// </summary>
    /// <value>The Owner Email.</value>
    public string OwnerEmail
    {
      get { return GetProperty(OwnerEmailProperty); }
      set { SetProperty(OwnerEmailProperty, value); }
    }
    
    /// <summary>
    /// Maintains metadata about <see cref="OwnerUserInfoType"/> property.
    /// </summary>
    public static readonly PropertyInfo<int> OwnerUserInfoTypeProperty = RegisterProperty<int>(p => p.OwnerUserInfoType, "Owner UserInfoType");
    /// <summary>
    /// Gets the Owner UserInfoType.
    /// </summary>
    /// <value>The Owner UserInfoType.</value>
    public int OwnerUserInfoType
    {
      get { return GetProperty(OwnerUserInfoTypeProperty); }
      // OwnerUserInfoType is a non-nullable int, but Fetch does not load it, so it keeps the
      // default of 0 for every fetched node.
      set { SetProperty(OwnerUserInfoTypeProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="OwnerDN"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> OwnerDNProperty = RegisterProperty<string>(p => p.OwnerDN, "Owner DN");
    /// <summary>
    /// Gets the Owner DN.
    /// </summary>
    /// <value>The Owner DN.</value>
    public string OwnerDN
    {
      get { return GetProperty(OwnerDNProperty); }
      set { SetProperty(OwnerDNProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="OwnerUserLevel"/> property.
    /// </summary>
    public static readonly PropertyInfo<int?> OwnerUserLevelProperty = RegisterProperty<int?>(p => p.OwnerUserLevel, "Owner UserLevel");
    /// <summary>
    /// Gets the Owner UserLevel.
    /// </summary>
    /// <value>The Owner UserLevel.</value>
    public int? OwnerUserLevel
    {
      get { return GetProperty(OwnerUserLevelProperty); }
      // OwnerUserLevel is nullable so a missing owner level stays null rather than 0.
      set { SetProperty(OwnerUserLevelProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="OwnerComments"/> property.
    /// </summary>
    public static readonly PropertyInfo<string> OwnerCommentsProperty = RegisterProperty<string>(p => p.OwnerComments, "Owner Comments");
    /// <summary>
    /// Gets the Owner Comments.
    /// </summary>
    /// <value>The Owner Comments.</value>
    public string OwnerComments
    {
      get { return GetProperty(OwnerCommentsProperty); }
      set { SetProperty(OwnerCommentsProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="OwnerEnabled"/> property.
    /// </summary>
    public static readonly PropertyInfo<bool?> OwnerEnabledProperty = RegisterProperty<bool?>(p => p.OwnerEnabled, "Owner Enabled");
    /// <summary>
    /// Gets the Owner Enabled.
    /// </summary>
    /// <value>The Owner Enabled.</value>
    public bool? OwnerEnabled
    {
      get { return GetProperty(OwnerEnabledProperty); }
      set { SetProperty(OwnerEnabledProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="OwnerInvitationStatus"/> property.
    /// </summary>
    public static readonly PropertyInfo<int?> OwnerInvitationStatusProperty = RegisterProperty<int?>(p => p.OwnerInvitationStatus, "Owner Invitation Status");
    /// <summary>
    /// Gets the Owner Invitation Status.
    /// </summary>
    /// <value>The Owner Invitation Status.</value>
    public int? OwnerInvitationStatus
    {
      get { return GetProperty(OwnerInvitationStatusProperty); }
      // OwnerInvitationStatus is null when the row has no invitation status, as opposed to a
      // status value of 0.
      set { SetProperty(OwnerInvitationStatusProperty, value); }
    }


    /// <summary>
    /// Maintains metadata about <see cref="InvitationId"/> property.
    /// </summary>
    public static readonly PropertyInfo<System.Guid?> InvitationIdProperty = RegisterProperty<System.Guid?>(p => p.InvitationId, "Invitation Id", default(System.Guid?));
    /// <summary>
    /// Gets the InvitationId.
    /// </summary>
    /// <value>The InvitationId.</value>
    public System.Guid? InvitationId
    {
      get { return GetProperty(InvitationIdProperty); }
      set { SetProperty(InvitationIdProperty, value); }
    }


    /// <summary>
    /// Maintains metadata about <see cref="IsEntireQuestionnaireAssigned"/> property.
    /// </summary>
    public static readonly PropertyInfo<bool?> IsEntireQuestionnaireAssignedProperty = RegisterProperty<bool?>(p => p.IsEntireQuestionnaireAssigned, "Is Entire Questionnaire Assigned");
    /// <summary>
    /// Gets the Is Entire Questionnaire Assigned.
    /// </summary>
    /// <value>The Is Entire Questionnaire Assigned.</value>
    public bool? IsEntireQuestionnaireAssigned
    {
      get { return GetProperty(IsEntireQuestionnaireAssignedProperty); }
      set { SetProperty(IsEntireQuestionnaireAssignedProperty, value); }
    }

    /// <summary>
    /// Maintains metadata about <see cref="SelectedNodeId"/> property.
    /// </summary>
    public static readonly PropertyInfo<System.Guid?> SelectedNodeIdProperty = RegisterProperty<System.Guid?>(p => p.SelectedNodeId, "Selected Node Id", default(System.Guid?));
    /// <summary>
    /// Gets the Selected Node Id.
    /// </summary>
    /// <value>The Selected Node Id.</value>
    public System.Guid? SelectedNodeId
    {
      get { return GetProperty(SelectedNodeIdProperty); }
      // SelectedNodeId is null both when the column holds NULL and when the query does not return
      // the column at all.
      set { SetProperty(SelectedNodeIdProperty, value); }
    }

    #endregion

    #region Factory Methods

    /// <summary>
    /// Builds a child node from the reader's current row. The steps run in this order for a reason.
    /// The node is marked as a child first, so it is saved through its parent list and not on its
    /// own. After the load it is marked old, so a later save treats it as an existing row, not an
    /// insert. Rules are then checked once, because LoadProperty runs no rules.
    /// </summary>
    internal static AssessmentInvitationInfoAssetNode GetAssessmentInvitationInfoAssetNode(SafeDataReader dr)
    {
      AssessmentInvitationInfoAssetNode obj = new AssessmentInvitationInfoAssetNode();
      obj.MarkAsChild();
      obj.Fetch(dr);
      obj.MarkOld();
      // Broken rules are computed from the loaded values. A node read with invalid data comes back
      // invalid instead of throwing.
      obj.BusinessRules.CheckRules();
      return obj;
    }

    /// <summary>
    /// The constructor is private, so callers must go through the factory method and always get a
    /// loaded, marked node.
    /// </summary>
    private AssessmentInvitationInfoAssetNode()
    { 
      /* require use of factory method */
      MarkAsChild();
    }

    /// <summary>
    /// Loads a <see cref="AssessmentInvitationInfoAssetNode"/> object from the database.
    /// </summary>
    private void Fetch(SafeDataReader dr)
    {
      // value properties
      LoadProperty(AssessmentIdProperty, dr.GetGuid("AssessmentId"));
      // AssessmentId and AssetId are non-nullable Guids. A NULL in either column loads as
      // Guid.Empty through SafeDataReader.
      LoadProperty(AssetIdProperty, dr.GetGuid("AssetId"));
      LoadProperty(ParentIdProperty, (System.Guid?)dr.GetValue("ParentId"));
      // IsSeleted is read with GetByte, so the column must come back as a single byte. A wider
      // integer type would fail the read.
      LoadProperty(IsSeletedProperty, dr.GetByte("IsSeleted"));
      // Name is filled from the AssetName column. Through SafeDataReader, a NULL there loads as an
      // empty string, not null.
      LoadProperty(NameProperty, dr.GetString("AssetName"));
      // An explicit DBNull check keeps SQL NULL as null. SafeDataReader.GetString would turn it
      // into an empty string, which is how Name on the line above behaves.
      LoadProperty(VersionProperty, !dr.IsDBNull("AssetVersion") ? dr.GetString("AssetVersion") : null);
      LoadProperty(SubTypeProperty, !dr.IsDBNull("AssetSubTypeName") ? dr.GetString("AssetSubTypeName") : null);
      // AssetTypeId is read without a DBNull check. With SafeDataReader, a NULL here loads as 0.
      LoadProperty(AssetTypeProperty, dr.GetInt32("AssetTypeId"));
      // All owner columns are checked for DBNull one by one. A row may carry an asset with no
      // owner, and then every owner string stays null.
      LoadProperty(OwnerSIDProperty, !dr.IsDBNull("UserSID") ? dr.GetString("UserSID") : null);
      LoadProperty(OwnerNameProperty, !dr.IsDBNull("UserName") ? dr.GetString("UserName") : null);
      LoadProperty(OwnerDisplayNameProperty, !dr.IsDBNull("DisplayName") ? dr.GetString("DisplayName") : null);
      LoadProperty(OwnerEmailProperty, !dr.IsDBNull("EmailAddress") ? dr.GetString("EmailAddress") : null);
      LoadProperty(OwnerDNProperty, !dr.IsDBNull("DN") ? dr.GetString("DN") : null);
      // Nullable numeric and bool columns are checked for DBNull so NULL stays distinct from 0 or
      // false. SafeDataReader's GetInt32 and GetBoolean would return 0 and false instead.
      LoadProperty(OwnerUserLevelProperty, dr.IsDBNull("UserLevel") ? default(int?) : (int?)dr.GetInt32("UserLevel"));
      LoadProperty(OwnerCommentsProperty, !dr.IsDBNull("Comments") ? dr.GetString("Comments") : null);
      // OwnerEnabled has three states: true, false, and null when the row carries no owner value.
      LoadProperty(OwnerEnabledProperty, dr.IsDBNull("Enabled") ? default(bool?) : (bool?)dr.GetBoolean("Enabled"));
      LoadProperty(OwnerInvitationStatusProperty, dr.IsDBNull("InvitationStatus") ? default(int?) : (int?)dr.GetInt32("InvitationStatus"));


      
      // InvitationId is null when the row has no invitation. Callers can test HasValue to tell
      // invited rows from rows with no invitation.
      LoadProperty(InvitationIdProperty, dr.IsDBNull("InvitationId") ? default(System.Guid?) : (System.Guid?)dr.GetValue("InvitationId"));

      // IsEntireQuestionnaireAssigned is null, not false, when the column is NULL.
      LoadProperty(IsEntireQuestionnaireAssignedProperty, dr.IsDBNull("IsEntireQuestionnaireAssigned") ? default(bool?) : (bool?)dr.GetBoolean("IsEntireQuestionnaireAssigned"));

      // SelectedNodeId is read last and on its own. A query that lacks the column throws
      // IndexOutOfRangeException when the column is looked up by name, so the property stays at
      // its registered default of null and the rest of the row is still loaded.
      try
      {
        LoadProperty(SelectedNodeIdProperty, (System.Guid?)dr.GetValue("SelectedNodeId"));
      }
      catch (IndexOutOfRangeException)
      {
        //Do nothing. The column is not returned by every query.
      }

      var args = new DataPortalHookArgs(dr);
    }

    #endregion
  }

}
