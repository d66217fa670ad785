namespace Alvovio.AM.Business
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Csla;
    using Csla.Data;

    /// <summary>
    /// This Business calls stores data in RAM.AssessmentAssetTree for tracking what all assets or groups been selected for a job.
    /// </summary>
    [Serializable]
    public class AssessmentAssetTree : SqlBulkLoadBusinessListBase<AssessmentAssetTree, AssessmentAssetTreeNode>
    {
        /// remove the first node for the specified assessment.
        public void Remove(Guid AssessmentId)
        {
            // Only the first matching node is removed, and the loop breaks at once because
            // removing changes the list being enumerated.
            foreach (AssessmentAssetTreeNode node in this)
            {
                if (node.AssessmentId == AssessmentId)
                {
                    this.Remove(node);
                    break;
                }
            }
        }

        /// Checks whether a node exists in the tree for Specific Assessment
        public bool Contains(Guid AssessmentId)
        {
            foreach (AssessmentAssetTreeNode node in this)
            {
                if (node.AssessmentId == AssessmentId)
                {
                    return true;
                }
            }
            return false;
        }

        /// Checks whether a node exists in the tree for Specific Assessment
        public bool Contains(Guid AssessmentId, Guid AssetId, Guid? ParentId)
        {
            foreach (AssessmentAssetTreeNode node in this)
            {
                // ParentId is nullable; a null parent matches only a null argument, never
                // Guid.Empty.
                if (node.AssessmentId == AssessmentId && node.AssetId == AssetId && node.ParentId == ParentId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a tree node for the sepcified Assessment Id, AssetId and ParentID combination
        /// </summary>
        /// <param name="AssessmentId"></param>
        /// <param name="AssetId"></param>
        /// <param name="ParentId"></param>
        /// <returns></returns>
        public AssessmentAssetTreeNode GetNodeForAsessment(Guid AssessmentId, Guid AssetId, Guid? ParentId)
        {
            foreach (AssessmentAssetTreeNode node in this)
            {
                if (node.AssessmentId == AssessmentId && node.AssetId == AssetId && node.ParentId == ParentId)
                {
                    return node;
                }
            }
            return null;
        }

        /// Whether Any objects are marked for deletion for this specific Assessment
        public bool ContainsDeleted(Guid AssessmentId)
        {
            // Looks only at items already removed and waiting for deletion on save, not at the
            // live list.
            foreach (AssessmentAssetTreeNode node in this.DeletedList)
            {
                if (node.AssessmentId == AssessmentId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a new Assessment Asset Tree
        /// </summary>
        /// <returns></returns>
        public static AssessmentAssetTree NewAssessmentAssetTree()
        {
            return DataPortal.Create<AssessmentAssetTree>();
        }

        /// <summary>
        /// Calls Fetch  method
        /// </summary>
        /// <returns></returns>
        public static AssessmentAssetTree GetAssessmentAssetTree()
        {
            return DataPortal.Fetch<AssessmentAssetTree>();
        }
        /// <summary>
        /// Calls Fetch  method
        /// </summary>
        /// <returns></returns>
        public static AssessmentAssetTree GetAssessmentAssetTreeWithoutIndividualAssets(Guid assessmentId)
        {
            return DataPortal.Fetch<AssessmentAssetTree>(assessmentId);
        }

        /// <summary>
        /// List change events are muted while the flags are set, then restored to their earlier
        /// state.
        /// </summary>
        private AssessmentAssetTree()
        {
            bool oldAllowNew = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;
            this.AllowNew = true;
            this.AllowEdit = true;
            this.AllowRemove = true;
            this.RaiseListChangedEvents = oldAllowNew;
        }

        #region DataPortal Implementation

        /// <summary>
        /// DataPortal_Fetch method is called by the Framework where as Actual GetAssessmentAssetTree is called by the UI
        /// </summary>
        protected void DataPortal_Fetch()
        {
            // Authorization is checked before any connection is opened.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetAssessmentAssetTree", connMgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    //Hook to allow user code to proceed before data layer is invoked
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    // The hook args are built but not passed anywhere before the reader runs.
                    LoadCollection(cmd);
                }
            }
        }

        
        /// <summary>
        /// Same as the parameterless fetch, but limited to one assessment and loaded from a
        /// different stored procedure.
        /// </summary>
        protected void DataPortal_Fetch(Guid assessmentId)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetAssessmentAssetTreeWithoutIndividualAssets", connMgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentId", assessmentId).DbType = DbType.Guid;

                    //Hook to allow user code to proceed before data layer is invoked
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // Events stay off while rows are added so bound views are not notified once per row;
            // the earlier setting is restored afterwards.
            bool oldRaiseListChangedEvents = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;

            // Load all children
            while (dr.Read())
            {
                // Each node is loaded marked old and as a child, so it is not treated as new on
                // the next save.
                this.Add(AssessmentAssetTreeNode.GetAssessmentAssetTreeNode(dr));
            }

            this.RaiseListChangedEvents = oldRaiseListChangedEvents;
        }

        /// <summary>
        /// The Update/Save Method. 
        /// </summary>
        protected override void DataPortal_Update()
        {
            // The list itself stores nothing; saving is handed to the child update path.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            //Sames as CSLA Sample code Parent object does not have a save. All logic has been pushed to the child. 
            this.Child_BulkUpdate();
        }

        public override string GetDestinationTableName()
        {
            return "RAM.AssessmentAssetTree";
        }

        /// <summary>
        /// Column order and types must match RAM.AssessmentAssetTree, because no column mappings
        /// are returned and the copy maps by position.
        /// </summary>
        public override DataTable GetDataTableSchema()
        {
            DataTable table = new DataTable()
            {
                Columns = {
                        { "AssessmentId", typeof(Guid) },
                        { "AssetId", typeof(Guid) },
                        { "ParentID", typeof(Guid) },
                        { "IsSeleted", typeof(byte) },
                        { "SelectedNodeId", typeof(Guid) }
                    }
            };

            return table;
        }

        #endregion
    }
}
