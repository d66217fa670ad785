/*
 * Provides a read-only list of questionnaire sections, filled from one of two RAM stored
 * procedures. Which procedure runs depends on the criteria type. The top-level parents of a
 * document are selected by document GUID, and the subsections of a questionnaire by its string ID.
 * Each factory passes its criteria to DataPortal.Fetch, and CSLA routes the call to the
 * DataPortal_Fetch overload whose parameter matches that type. Both overloads share LoadCollection
 * and Fetch. Fetch briefly lifts the read-only flag to add one QuestionnaireSection per row.
 */
using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionnaireSectionList : ReadOnlyListBase<QuestionnaireSectionList, QuestionnaireSection>
    {

        public bool Contains()
        {
            foreach (QuestionnaireSection data in this)
            {
            }

            return false;
        }
        #region Criteria

        /// <summary>
        /// Criteria for loading the parent sections of a document. The criteria class is
        /// serializable because it travels through the data portal, and its type is what selects
        /// the fetch overload.
        /// </summary>
        [Serializable]
        public class ParentQuestionnaireSectionForDocumentIdCriteria
        {
           
          
            private Guid _documentId;
            #region Business Methods


            /// <summary>
            /// Read-only, set once through the constructor.
            /// </summary>
            public Guid DocumentId
            {
                get { return _documentId; }
            }
            #endregion
            #region Constructors
            public ParentQuestionnaireSectionForDocumentIdCriteria(Guid documentId)
            {
                _documentId = documentId;
            }
            #endregion
        }


        
            
        /// <summary>
        /// Criteria for loading the subsections of a questionnaire. The ID here is a string, unlike
        /// the GUID used for document lookups.
        /// </summary>
        [Serializable]
        public class ChildQuestionnaireSectionForQuestionnaireIdCriteria
        {
            private string _questionnaireId;
            #region Business Methods
            
            public string QuestionnaireId
            {
                get { return _questionnaireId; }
            }
            #endregion
            #region Constructors
            public ChildQuestionnaireSectionForQuestionnaireIdCriteria(string questionnaireId)
            {
                _questionnaireId = questionnaireId;
            }
            #endregion
        }
        

        #endregion

        #region Factory Methods
        /// <summary>
        /// Overloads are told apart only by criteria type. Passing the document criteria runs
        /// RAM.GetParentQuestionnairesForDocumentId.
        /// </summary>
        public static QuestionnaireSectionList GetQuestionnaireSectionList(ParentQuestionnaireSectionForDocumentIdCriteria criteria)
        {
            return DataPortal.Fetch<QuestionnaireSectionList>(criteria);
        }

        /// <summary>
        /// Passing the questionnaire criteria runs
        /// RAM.GetQuestionnaireSubSectionsForQuestionnaireId.
        /// </summary>
        public static QuestionnaireSectionList GetQuestionnaireSectionList(ChildQuestionnaireSectionForQuestionnaireIdCriteria criteria)
        {
          return DataPortal.Fetch<QuestionnaireSectionList>(criteria);
        }
        


        /// <summary>
        /// List-changed events are switched off while the Allow flags are set, then restored to
        /// their earlier value, so bound controls see no notifications during construction.
        /// </summary>
        private QuestionnaireSectionList()
        {
            // require use of factory method
            bool old_raise_events = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            // Callers can't add, edit or remove items through binding. Only Fetch fills the list.
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = old_raise_events;
        }

        #endregion
        #region Data Access

        protected void DataPortal_Fetch(ParentQuestionnaireSectionForDocumentIdCriteria criteria)
        {
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetParentQuestionnairesForDocumentId", connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DocumentId", criteria.DocumentId).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// The questionnaire ID is sent as a string parameter. A null ID is passed on to the
        /// procedure as given.
        /// </summary>
        protected void DataPortal_Fetch(ChildQuestionnaireSectionForQuestionnaireIdCriteria criteria)
        {
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireSubSectionsForQuestionnaireId", connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireId", criteria.QuestionnaireId).DbType = System.Data.DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
        /// <summary>
        /// The reader is disposed by the using block once Fetch has consumed every row. The
        /// connection stays open for the whole read because the caller's using block encloses this
        /// call.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Rows are read in the order the procedure returns them. An empty result leaves an empty
        /// list.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            // ReadOnlyListBase rejects Add while IsReadOnly is true, so the flag has to be lowered
            // before the loop and raised again afterwards.
            IsReadOnly = false;
            bool old_raise_events = RaiseListChangedEvents;
            // Events are suppressed so that loading N rows doesn't raise N list-changed
            // notifications. The earlier setting is restored instead of being forced on.
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(QuestionnaireSection.GetQuestionnaireSection(dr));
            }
            RaiseListChangedEvents = old_raise_events;
            IsReadOnly = true;
        }

        #endregion
    }
}
