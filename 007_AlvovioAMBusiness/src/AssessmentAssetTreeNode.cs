namespace Alvovio.AM.Business
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    using Csla;
    using Csla.Data;
    using Alvovio.AM.Business.Interfaces;

    /// <summary>
    ///  This class stores one node of the asset tree selected for an assessment. 
    /// </summary>
    [Serializable]
    public class AssessmentAssetTreeNode : BusinessBase<AssessmentAssetTreeNode>, ISqlBulkUpdateChild
    {
        #region Business Methods

        #region Property NameDefinitions

        /// <summary>
        /// Backs Method as a Static field for better prformance.
        /// The propertyinfo and methodinfo entities are used to track client-side metadata.
        /// </summary>
        public static readonly PropertyInfo<Guid> AssessmentIdProperty = RegisterProperty<Guid>
           (p => p.AssessmentId, "Assessment Id");

        /// <summary>
        /// Backs Method as a Static field for better prformance.
        /// The propertyinfo and methodinfo entities are used to track client-side metadata.
        /// </summary>
        public static readonly PropertyInfo<Guid> AssetIdProperty = RegisterProperty<Guid>
           (p => p.AssetId, "Asset Id");

        /// <summary>
        /// Backs Method as a Static field for better prformance.
        /// The propertyinfo and methodinfo entities are used to track client-side metadata.
        /// </summary>
        public static readonly PropertyInfo<Guid?> ParentIdProperty = RegisterProperty<Guid?>
           (p => p.ParentId, "Parent Id", null);

        /// <summary>
        /// Backs Method as a Static field for better prformance.
        /// The propertyinfo and methodinfo entities are used to track client-side metadata.
        /// </summary>
        public static readonly PropertyInfo<byte> IsSeletedProperty = RegisterProperty<byte>
           (p => p.IsSeleted, "Is Seleted");

        /// <summary>
        /// Backs Method as a Static field for better prformance.
        /// The propertyinfo and methodinfo entities are used to track client-side metadata.
        /// </summary>
        public static readonly PropertyInfo<Guid?> SelectedRootIdProperty = RegisterProperty<Guid?>
           (p => p.SelectedRootId, "Selected Asset Id");
        #endregion

        /// <summary>
        /// Gets or Sets the AssessmentId
        /// </summary>
        public Guid AssessmentId
        {
            get
            {
                return this.GetProperty<Guid>(AssessmentIdProperty);
            }
            set
            {
                this.SetProperty<Guid>(AssessmentIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or Sets the AssetId
        /// </summary>
        public Guid AssetId
        {
            get
            {
                return this.GetProperty<Guid>(AssetIdProperty);
            }
            set
            {
                this.SetProperty<Guid>(AssetIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or Sets the ParentId
        /// </summary>
        public Guid? ParentId
        {
            get
            {
                return this.GetProperty<Guid?>(ParentIdProperty);
            }
            set
            {
                this.SetProperty<Guid?>(ParentIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or Sets the IsSeleted
        /// </summary>
        public byte IsSeleted
        {
            get
            {
                return this.GetProperty<byte>(IsSeletedProperty);
            }
            set
            {
                this.SetProperty<byte>(IsSeletedProperty, value);
            }
        }

        /// <summary>
        /// Holds the asset id of the selected node that this node falls under; it is not read back
        /// by Fetch, so fetched nodes leave it null.
        /// </summary>
        public Guid? SelectedRootId
        {
            get
            {
                return this.GetProperty<Guid?>(SelectedRootIdProperty);
            }
            set
            {
                this.SetProperty<Guid?>(SelectedRootIdProperty, value);
            }
        }

        #region Factory Methods

        internal static AssessmentAssetTreeNode GetAssessmentAssetTreeNode(SafeDataReader dr)
        {
            AssessmentAssetTreeNode obj = new AssessmentAssetTreeNode();
            // The constructor already marks the node as a child; MarkOld afterwards keeps a
            // fetched node from being inserted again on save.
            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();
            obj.BusinessRules.CheckRules();
            return obj;
        }
        #endregion

        #region DataPortal Implementation

        private AssessmentAssetTreeNode()
        {
            //Explicitly mark as child
            MarkAsChild();
        }

        private void Fetch(SafeDataReader dr)
        {
            this.LoadProperty<Guid>(AssessmentIdProperty, dr.GetGuid("AssessmentId"));
            this.LoadProperty<Guid>(AssetIdProperty, dr.GetGuid("AssetId"));

            // A database NULL becomes a null Guid? through the cast; any other type in this column
            // would make the cast throw.
            this.LoadProperty<Guid?>(ParentIdProperty, (Guid?)dr.GetValue("ParentId"));

            this.LoadProperty<byte>(IsSeletedProperty, dr.GetByte("IsSeleted"));
            //Hook to allow user code to proceed after the data load
            DataPortalHookArgs args = new DataPortalHookArgs(dr);
        }

        /// <summary>
        /// Insert DataPortal Method
        /// </summary>
        private void Child_Insert()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.AddAssessmentAssetTreeNode", connMgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@AssessmentId", this.ReadProperty<Guid>(AssessmentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", this.ReadProperty<Guid>(AssetIdProperty)).DbType = DbType.Guid;
                    // A parent of Guid.Empty is stored as NULL, so an empty parent and no parent
                    // end up the same in the table.
                    cmd.Parameters.AddWithValue("@ParentId", this.ReadProperty<Guid?>(ParentIdProperty).GetValueOrDefault().Equals(Guid.Empty) ? DBNull.Value : (object)this.ReadProperty<Guid?>(ParentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@IsSeleted", this.ReadProperty<byte>(IsSeletedProperty)).DbType = DbType.Byte;
                    Guid? rootId = this.ReadProperty<Guid?>(SelectedRootIdProperty);
                    // A missing root is sent as DBNull because AddWithValue cannot infer a type
                    // from a null Guid?.
                    cmd.Parameters.AddWithValue("@SelectedNodeId", rootId.HasValue == false ? (object)DBNull.Value : rootId);

                    //Hook to allow user code to proceed before data layer is invoked
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();

                }
            }
        }

        private void Child_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateAssessmentAssetTreeNode", connMgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@AssessmentId", this.ReadProperty<Guid>(AssessmentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", this.ReadProperty<Guid>(AssetIdProperty)).DbType = DbType.Guid;
                    // Unlike insert, the update does not send SelectedNodeId, so a changed root is
                    // not saved through this path.
                    cmd.Parameters.AddWithValue("@ParentId", this.ReadProperty<Guid?>(ParentIdProperty).GetValueOrDefault().Equals(Guid.Empty) ? DBNull.Value : (object)this.ReadProperty<Guid?>(ParentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@IsSeleted", this.ReadProperty<byte>(IsSeletedProperty)).DbType = DbType.Byte;

                    //Hook to allow user code to proceed before data layer is invoked
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();

                }
            }
        }

        /// <summary>
        /// Delete Data Portal.
        /// </summary>
        private void Child_DeleteSelf()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {

                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteAssessmentAssetTreeNode", connMgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentId", this.ReadProperty<Guid>(AssessmentIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", this.ReadProperty<Guid>(AssetIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ParentId", this.ReadProperty<Guid?>(ParentIdProperty).GetValueOrDefault().Equals(Guid.Empty) ? DBNull.Value : (object)this.ReadProperty<Guid?>(ParentIdProperty)).DbType = DbType.Guid;

                    //Hook to allow user code to proceed before data layer is invoked
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();

                }
            }
        }
        #endregion

        #endregion

        #region ISqlBulkUpdateChild Members
        /// <summary>
        /// Columns not set here stay DBNull, so a null or empty parent and a missing root are
        /// written as NULL.
        /// </summary>
        DataRow ISqlBulkUpdateChild.GetChildRow(DataTable table)
        {
            DataRow row = table.NewRow();

            row["AssessmentId"] = this.AssessmentId;
            row["AssetId"] = this.AssetId;
            row["IsSeleted"] = this.IsSeleted;
            if (this.ParentId.HasValue && this.ParentId != Guid.Empty)
            {
                // The schema column is named "ParentID"; DataTable column lookup ignores case, so
                // "ParentId" still finds it.
                row["ParentId"] = this.ParentId;
            }
          
            if (this.SelectedRootId.HasValue)
            {
                row["SelectedNodeId"] = this.SelectedRootId;
            }

            return row;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Fills a new node in place and returns it. When IsSelected is 1, the node becomes its own
        /// root and any selectedNode is overridden; otherwise it inherits selectedNode's asset id,
        /// or keeps its old root when selectedNode is null.
        /// </summary>
        public static AssessmentAssetTreeNode FillAssessmentAssetTreeNode(AssessmentAssetTreeNode node, Guid AssessmentId, Guid assetID, Guid? ParentId, byte IsSelected, AssessmentAssetTreeNode selectedNode)
        {
            node.AssessmentId = AssessmentId;
            node.AssetId = assetID;
            node.ParentId = ParentId;
            node.IsSeleted = IsSelected;
            if (selectedNode != null)
            {
                node.SelectedRootId = selectedNode.AssetId;
            }
            if (IsSelected == 1)
            {
                //If Row is selected then SelectedRoot Id is that row it self. 
                node.SelectedRootId = assetID;
            }
            return node;
        }

        #endregion

    }
}
