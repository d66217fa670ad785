/*
 * Loads the asset nodes tied to an assessment's invitations into an editable CSLA list. Each
 * public factory builds an AssessmentAssetNodeListCriteria with a list type and hands it to the
 * data portal, which calls the DataPortal_Fetch overload matching the criteria's type. That
 * overload checks the caller is an admin or power user, opens a connection, picks a stored
 * procedure from the list type and passes the command to LoadCollection. Fetch then adds one node
 * per row with list-changed events held off.
 */
using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;

namespace Alvovio.AM.Business
{
	[Serializable]
	public class AssessmentInvitationInfoAssetNodeList : BusinessListBase<AssessmentInvitationInfoAssetNodeList, AssessmentInvitationInfoAssetNode>
	{
        /// <summary>
        /// Linear scan that returns on the first node whose AssetId matches, and false for an empty
        /// list.
        /// </summary>
        public bool Contains(Guid AssetId)
        {
            foreach (AssessmentInvitationInfoAssetNode asset in this)
            {
                if (asset.AssetId == AssetId)
                    return true;
            }
            return false;
        }



        /// <summary>
        /// Carries the fetch inputs through the data portal; ParentAssetId and SelectedNodeId are
        /// sent to the database only for IndividualAssetsOnly.
        /// </summary>
        public class AssessmentAssetNodeListCriteria
        {
            public Guid AssessmentId { get; set; }
            public Guid ParentAssetId { get; set; }
            public Guid? SelectedNodeId { get; set; }
            public AssestNodeListType getListType { get; set; }
        }

        /// <summary>
        /// Chooses which stored procedure DataPortal_Fetch runs; the values start at 1, so a
        /// default (0) getListType matches none of the switch cases below.
        /// </summary>
        public enum AssestNodeListType
        {
            AllAssets = 1,
            IndividualAssetsOnly = 2,
            ExcludeIndividualAssets = 3
        };

        public static AssessmentInvitationInfoAssetNodeList GetAssessmentInvitationInfoAssetNodeList(Guid AssessmentId)
        {
            AssessmentAssetNodeListCriteria criteria = new AssessmentAssetNodeListCriteria() { AssessmentId = AssessmentId, ParentAssetId = Guid.Empty, getListType = AssestNodeListType.AllAssets };
            return Csla.DataPortal.Fetch<AssessmentInvitationInfoAssetNodeList>(criteria);
        }

        /// <summary>
        /// Fetches only the individual assets under parentAssetId; a null selectedNodeId is sent as
        /// a database null.
        /// </summary>
        public static AssessmentInvitationInfoAssetNodeList GetAssessmentInvitationInfoAssetNodeList(Guid AssessmentId, Guid parentAssetId, Guid? selectedNodeId = null)
        {
            AssessmentAssetNodeListCriteria criteria = new AssessmentAssetNodeListCriteria() { AssessmentId = AssessmentId, ParentAssetId = parentAssetId, SelectedNodeId = selectedNodeId, getListType = AssestNodeListType.IndividualAssetsOnly };
            return Csla.DataPortal.Fetch<AssessmentInvitationInfoAssetNodeList>(criteria);
        }

        /// <summary>
        /// Same as the one-argument GetAssessmentInvitationInfoAssetNodeList except that the tree
        /// leaves out individual assets.
        /// </summary>
        public static AssessmentInvitationInfoAssetNodeList GetAssessmentInvitationInfoAssetTreeNodeList(Guid AssessmentId)
        {
            AssessmentAssetNodeListCriteria criteria = new AssessmentAssetNodeListCriteria() { AssessmentId = AssessmentId, ParentAssetId = Guid.Empty, getListType = AssestNodeListType.ExcludeIndividualAssets };
            return Csla.DataPortal.Fetch<AssessmentInvitationInfoAssetNodeList>(criteria);
        }

        /// <summary>
        /// Private so instances come from the factories through the data portal; event raising is
        /// switched off while the Allow flags are set, then restored to its prior value.
        /// </summary>
        private AssessmentInvitationInfoAssetNodeList()
        {
            bool enableEvent = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = enableEvent;
        }

        /// <summary>
        /// Runs the full-tree procedure straight from an assessment id, the same procedure the
        /// AllAssets criteria selects in the other overload.
        /// </summary>
        protected void DataPortal_Fetch(Guid AssessmentId)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetAssessmentAssetTreeForAssessmentId", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@AssessmentId", AssessmentId).DbType = DbType.Guid;
                    new DataPortalHookArgs(command);
                    LoadCollection(command);
                }
            }
        }

        protected void DataPortal_Fetch(AssessmentAssetNodeListCriteria criteria)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Connection = connectionManager.Connection;
                    
                    // Each case sets both the procedure name and its parameters on the same
                    // command, so parameter names must match the procedure chosen.
                    switch (criteria.getListType)
                    {
                        case AssestNodeListType.AllAssets:
                            command.CommandText = "RAM.GetAssessmentAssetTreeForAssessmentId";
                            command.Parameters.AddWithValue("@AssessmentId", criteria.AssessmentId).DbType = DbType.Guid;
                            break;

                        case AssestNodeListType.IndividualAssetsOnly:
                            command.CommandText = "RAM.GetIndividualAssetsForAssessment";
                            command.Parameters.AddWithValue("@AssessmentId", criteria.AssessmentId).DbType = DbType.Guid;
                            command.Parameters.AddWithValue("@AssetId", criteria.ParentAssetId).DbType = DbType.Guid;
                            // The cast to object lets both branches share one type; a null
                            // SelectedNodeId sends DBNull.Value rather than Guid.Empty.
                            command.Parameters.AddWithValue("@SelectedNodeId", criteria.SelectedNodeId.HasValue ? criteria.SelectedNodeId.Value : (object)DBNull.Value).DbType = DbType.Guid;
                            break;

                        case AssestNodeListType.ExcludeIndividualAssets:
                            command.CommandText = "RAM.GetAssessmentAssetTreeWithoutIndividualAssets";
                            command.Parameters.AddWithValue("@AssessmentId", criteria.AssessmentId).DbType = DbType.Guid;
                            break;
                    }

                    new DataPortalHookArgs(command);
                    // Rows are read while the connection owned by connectionManager is still open,
                    // so this call must stay inside both using blocks.
                    LoadCollection(command);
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

        /// <summary>
        /// Event raising is saved and turned off so adding N rows does not raise N change events;
        /// the saved value is put back after the last row.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool savedState = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            while (dr.Read())
            {
                Add(AssessmentInvitationInfoAssetNode.GetAssessmentInvitationInfoAssetNode(dr));
            }
            RaiseListChangedEvents = savedState;
        }
	}
}
