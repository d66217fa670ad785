using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// InvitationQuestionnaireMapList (editable child list).<br/>
    /// This is a generated <see cref="InvitationQuestionnaireMapList"/> business object.
    /// </summary>
    [Serializable()]
    public class InvitationQuestionnaireMapList : BusinessListBase<InvitationQuestionnaireMapList, InvitationQuestionnaireMap>
    {
        /// <summary>
        /// Removes an InvitationQuestionnaireMap item from the collection.
        /// </summary>
        /// <param name="invitationId">The InvitationId of the item to be removed.</param>
        /// <param name="questionnaireId">The QuestionnaireId of the item to be removed.</param>
        public void Remove(Guid invitationId, string questionnaireId)
        {
            // Stops after the first match, so if the list holds two items with the same invitation
            // and questionnaire keys, only the first is removed.
            foreach (InvitationQuestionnaireMap item in this)
            {
                // QuestionnaireId is compared with string Equals, so the match is case-sensitive
                // and an item whose QuestionnaireId is null throws here.
                if (item.InvitationId.Equals(invitationId) && item.QuestionnaireId.Equals(questionnaireId))
                {
                    // Removing from the list while iterating it would invalidate the enumerator;
                    // the break right after keeps the loop from advancing past this call.
                    Remove(item);
                    break;
                }
            }
        }
    
        /// <summary>
        /// Determines whether a InvitationQuestionnaireMap item is in the collection.
        /// </summary>
        /// <param name="invitationId">The InvitationId of the item to search for.</param>
        /// <param name="questionnaireId">The QuestionnaireId of the item to search for.</param>
        /// <returns><c>true</c> if the InvitationQuestionnaireMap is a collection item; otherwise, <c>false</c>.</returns>
        public bool Contains(Guid invitationId, string questionnaireId)
        {
            foreach (InvitationQuestionnaireMap item in this)
            {
                if (item.InvitationId.Equals(invitationId) && item.QuestionnaireId.Equals(questionnaireId))
                {
                    return true;
                }
            }
            return false;
        }
    
        /// <summary>
        /// Determines whether a InvitationQuestionnaireMap item is in the collection's DeletedList.
        /// </summary>
        /// <param name="invitationId">The InvitationId of the item to search for.</param>
        /// <param name="questionnaireId">The QuestionnaireId of the item to search for.</param>
        /// <returns><c>true</c> if the InvitationQuestionnaireMap is a collection item; otherwise, <c>false</c>.</returns>
        public bool ContainsDeleted(Guid invitationId, string questionnaireId)
        {
            // Items removed with Remove are kept in DeletedList until the list is saved, so a key
            // can be found here even though Contains returns false for it.
            foreach (InvitationQuestionnaireMap item in DeletedList)
            {
                if (item.InvitationId.Equals(invitationId) && item.QuestionnaireId.Equals(questionnaireId))
                {
                    return true;
                }
            }
            return false;
        }
    
        #region Factory Methods
    
        /// <summary>
        /// Factory method. Creates a new <see cref="InvitationQuestionnaireMapList"/> collection.
        /// </summary>
        /// <returns>A reference to the created <see cref="InvitationQuestionnaireMapList"/> collection.</returns>
        public static InvitationQuestionnaireMapList NewInvitationQuestionnaireMapList() { return DataPortal.Create<InvitationQuestionnaireMapList>(); }
    
        /// <summary>
        /// Factory method. Loads a <see cref="InvitationQuestionnaireMapList"/> collection, based on given parameters.
        /// </summary>
        /// <param name="invitationId">The InvitationId parameter of the InvitationQuestionnaireMapList to fetch.</param>
        /// <returns>A reference to the fetched <see cref="InvitationQuestionnaireMapList"/> collection.</returns>
        public static InvitationQuestionnaireMapList GetInvitationQuestionnaireMapList(System.Guid invitationId)
        {
            // The Guid is passed to the DataPortal_Fetch overload that takes an invitation id.
            return DataPortal.Fetch<InvitationQuestionnaireMapList>(invitationId);
        }

        public static InvitationQuestionnaireMapList GetInvitationQuestionnaireMapList(InvitationQnrMapForAssessmentIdCriteria criteria) {
            return DataPortal.Fetch<InvitationQuestionnaireMapList>(criteria);
        }
        #endregion
       
        #region Data Access
        
        /// <summary>
        /// Constructor. Allows adding, editing and removing items.
        /// </summary>
        private InvitationQuestionnaireMapList() 
        {
            // Saves the current setting so the flag changes below raise no ListChanged events,
            // then puts it back as it was rather than forcing it on.
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        /// <summary>
        /// Loads a <see cref="InvitationQuestionnaireMapList"/> collection from the database, based on given criteria.
        /// </summary>
        /// <param name="invitationId">The Invitation Id.</param>
        protected void DataPortal_Fetch(System.Guid invitationId)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetInvitationQuestionnaireMapList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationId", invitationId).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    // The command must run inside the using blocks, because the connection is
                    // disposed when they end.
                    LoadCollection(cmd);
                }
            }
        }
        protected void DataPortal_Fetch (InvitationQnrMapForAssessmentIdCriteria criteria) {
            // The by-assessment fetch gets its connection from ConnectionManager with the name
            // treated as a raw connection string (false), unlike the by-invitation fetch, which
            // wraps it in SqlConnectionManager.
            using (var ctx = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false)) {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetInvitationQuestionnaireMapListForAssessmentId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentId", criteria.AssessmentId).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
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
    
        /// <summary>
        /// Loads all <see cref="InvitationQuestionnaireMapList"/> collection items from the given SafeDataReader.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            // show that we are not interested in ListChanged events while loading data
            var rlce = RaiseListChangedEvents;
            // Turned off so that adding each row raises no ListChanged event; the previous setting
            // is restored after the last row.
            RaiseListChangedEvents = false;
            // An empty result set leaves the list empty without error.
            while (dr.Read())
            {
                // One child item is built per row, in the order the stored procedure returns them.
                Add(InvitationQuestionnaireMap.GetInvitationQuestionnaireMap(dr));
            }
                
            RaiseListChangedEvents = rlce;
        }
            
        /// <summary>
        /// Update all child object's in the <see cref="InvitationQuestionnaireMapList"/> collection to the database.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Runs before any connection is opened, so a caller who is not an administrator or
            // power user is refused before any child is written.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            // The connection manager is held open around Child_Update so every child insert,
            // update and delete shares one connection and is closed when the block ends.
            using (new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
        #endregion

        /// <summary>
        /// Serializable so the criteria can cross the data portal; it gives the assessment-based
        /// fetch a DataPortal_Fetch overload distinct from the Guid one.
        /// </summary>
        [Serializable]
        public class InvitationQnrMapForAssessmentIdCriteria {
            private readonly Guid _assessmentId;
            public Guid AssessmentId
            {
                get { return _assessmentId; }
            }
            public InvitationQnrMapForAssessmentIdCriteria(Guid assessmentId)
            {
                _assessmentId = assessmentId;
            }
        }
    }
}
