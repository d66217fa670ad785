/*
 * Holds a list of questionnaires that are loaded from the database, searched by GUID or by
 * identifier, and filled by importing XML. The static factories all go through the CSLA
 * DataPortal. The type of criteria object passed in picks the matching DataPortal_Fetch overload,
 * and each overload runs one stored procedure and reads its rows through LoadCollection and Fetch.
 * Import builds new questionnaires and their OCIL mappings. It saves the list and the mappings
 * before it imports any test actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using Csla;
using Csla.Data;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class QuestionnaireList : BusinessListBase<QuestionnaireList, Questionnaire>
    {
        #region Public methods
        /// <summary>
        /// Scans the items in order and returns the first one whose GUID matches, logging whether
        /// it was found. It returns null when nothing matches, so callers must check for null.
        /// </summary>
        public Questionnaire GetQuestionnaire(Guid questionnnarieGUID)
        {
            foreach (var oQuestionnaire in Items)
            {
                if (oQuestionnaire.QuestionnaireGUID == questionnnarieGUID)
                {
                    Logger.Instance.Write(LogMessageLevels.Information,
                        "Questionnaire id '{0}' found ", questionnnarieGUID.ToString());
                    return oQuestionnaire;
                }
            }
            Logger.Instance.Error("Questionnaire id '{0}' not found ", questionnnarieGUID.ToString());
            return null;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive equality, unlike Remove(string), which ignores case. For
        /// example, with an item whose id is "Q1", this returns null for "q1" while Remove("q1")
        /// removes that item.
        /// </summary>
        public Questionnaire GetQuestionnaire(string strQuestionnnarieId)
        {
            foreach (var oQuestionnaire in Items)
            {
                if (oQuestionnaire.QuestionnaireId == strQuestionnnarieId)
                {
                    Logger.Instance.Write(LogMessageLevels.Information,
                        "Questionnaire id '{0}' found ", strQuestionnnarieId);
                    return oQuestionnaire;
                }
            }
            Logger.Instance.Error("Questionnaire id '{0}' not found ", strQuestionnnarieId);
            return null;
        }
       
        #endregion

        #region Factory methods

        /// <summary>
        /// Uses the same string criteria, and so the same stored procedure, as
        /// GetQuestionnaireList(string).
        /// </summary>
        public static QuestionnaireList GetChildQuestionnaireList(string strQuestonnaireId)
        {
            return DataPortal.Fetch<QuestionnaireList>(strQuestonnaireId);
        }
        
        /// <summary>
        /// Criteria object that routes a fetch to the overload querying by OCIL id; it is
        /// serializable so the DataPortal can carry it.
        /// </summary>
        [Serializable]
        public class QuestionnaireListForOcilIdCriteria
        {
            #region member variables
            Guid _ocilId;
            #endregion

            #region properties
            public Guid OcilId
            {
                get { return _ocilId; }
                set { _ocilId = value; }
            }
            #endregion
        }

        public static QuestionnaireList GetQuestionnaireList(
            QuestionnaireGuidCriteria quesitonnaireGuidCriteria)
        {
            return DataPortal.Fetch<QuestionnaireList>(quesitonnaireGuidCriteria);
        }

        /// <summary>
        /// Builds a name criterion with the Contains operation and sends it to the SearchCriteria
        /// fetch overload.
        /// </summary>
        public static QuestionnaireList SearchQuestionnaire(string QuestionnaireName)
        {
            SearchCriteria criteria = new SearchCriteria(
                QuestionnaireName, SearhOperation.Contains, SearchCriteriaType.QuestionnaireName, 1);
            return DataPortal.Fetch<QuestionnaireList>(criteria);
        }

        /// <summary>
        /// Does nothing when the document has no questionnaires element. Each questionnaire node is
        /// turned into a new list item, with references, notes, audit fields and an OCIL mapping. A
        /// node without a non-empty title throws, which leaves any items already added in the list
        /// unsaved.
        /// </summary>
        public void Import(ImportParameter importData, Guid ocilId)
        {
            XElement questionnaires = importData.XMLDocumentHelper.GetElement("questionnaires");
            if (questionnaires == null)
                return;

            // Store the questionnaire action list as we import
            // Do this since actions may refer to questions which may not be available now 
            Dictionary<string, XElement> testActionList = new Dictionary<string, XElement>();

            // Collects one map entry per imported questionnaire, and these are saved together
            // after the loop.
            OCILToQuestionnaireMap OCILToQuestionnaireMaps = OCILToQuestionnaireMap.NewOCILToQuestionnaireMap();
            
            // import all the questionnaries
            var questionnaireNodes = importData.XMLDocumentHelper.GetElements(questionnaires, "questionnaire");
            foreach (XElement questionnnaire in questionnaireNodes)
            {
                Questionnaire newQuestionnaire = AddNew();

                XAttribute attribute = questionnnaire.Attribute("id");
                if (attribute != null)
                {
                    newQuestionnaire.QuestionnaireId = attribute.Value;
                }
                attribute = questionnnaire.Attribute("child_only");
                if (attribute != null)
                {
                    // The comparison ignores case, so "TRUE" gives true, while "yes" or any other
                    // value gives false, the same as a missing attribute.
                    if(String.Compare(attribute.Value, "true", true) == 0)
                    {
                        newQuestionnaire.ChildOnly = true;
                    }
                    else
                    {
                        newQuestionnaire.ChildOnly = false;
                    }
                }
                else
                {
                    newQuestionnaire.ChildOnly = false;
                }
                attribute = questionnnaire.Attribute("revision");
                // A missing attribute gives revision 0. A value that does not parse leaves
                // Revision untouched instead of setting 0.
                int revisionId = 0;
                if (attribute != null)
                {
                    if (Int32.TryParse(attribute.Value, out revisionId))
                    {
                        newQuestionnaire.Revision = revisionId;
                    }
                }
                else
                {
                    newQuestionnaire.Revision = revisionId;
                }
                XElement title = importData.XMLDocumentHelper.GetElement(questionnnaire, "title");
                if (title != null && !String.IsNullOrEmpty(title.Value))
                {
                    newQuestionnaire.QuestionnaireName = title.Value;
                    // Store the "lang" as well, BZPR: 19425
                    attribute = title.Attribute(XNamespace.Xml + "lang");
                    if (attribute != null)
                    {
                        newQuestionnaire.TitleLang = attribute.Value;
                    }
                }
                else 
                {
                    String strMessage =
                        String.Format("Title is not found for questionnaire identifier {0}",
                        newQuestionnaire.QuestionnaireId);
                    Logger.Instance.Error(strMessage);
                    throw new Exception(strMessage);
                }
                XElement description = 
                    importData.XMLDocumentHelper.GetElement(questionnnaire, "description");
                if (description != null)
                {
                    newQuestionnaire.Description = description.Value;
                    // Store the "lang" as well
                    attribute = description.Attribute(XNamespace.Xml + "lang");
                    if (attribute != null)
                    {
                        newQuestionnaire.DescriptionLang = attribute.Value;
                    }
                }
              
                // Get the actions
                XElement actions = importData.XMLDocumentHelper.GetElement(questionnnaire, "actions");
                if (actions != null)
                {
                    attribute = actions.Attribute("negate");
                    if (attribute != null)
                    {
                        if (String.Compare(attribute.Value, "true", true) == 0)
                        {
                            newQuestionnaire.ActionsNegate = true;
                        }
                        else
                        {
                            newQuestionnaire.ActionsNegate = false;
                        }
                    }
                    else
                    {
                        newQuestionnaire.ActionsNegate = false;
                    }
                    attribute = actions.Attribute("operation");
                    if (attribute != null)
                    {
                        // "and" or "AND" gives 1 and "or" gives 2, and a missing attribute
                        // defaults to 1. Any other value leaves ActionsOperationId unchanged.
                        if (String.Compare(attribute.Value, "AND", true) == 0)
                        {
                            newQuestionnaire.ActionsOperationId = 1;
                        }
                        else if (String.Compare(attribute.Value, "OR", true) == 0)
                        {
                            newQuestionnaire.ActionsOperationId = 2;
                        }
                    }
                    else
                    {
                        newQuestionnaire.ActionsOperationId = 1;
                    }
                    // Keyed by questionnaire id, so a later node with the same id replaces the
                    // earlier node's actions, and only the last one is imported.
                    testActionList[newQuestionnaire.QuestionnaireId] = actions;
                }

                // Get the references
                ReferenceList questionnaireReferenceList = ReferenceList.NewReferenceList();
                questionnaireReferenceList.Import(importData, questionnnaire, newQuestionnaire.QuestionnaireId);

                // Get the notes
                NotesList questionnaireNotesList = NotesList.NewNotesList();
                questionnaireNotesList.Import(importData, questionnnaire, newQuestionnaire.QuestionnaireId);
               
                // Assign the default values
                newQuestionnaire.CreatedDate = DateTime.UtcNow.ToString();
                newQuestionnaire.ModifiedDate = DateTime.UtcNow.ToString();
                newQuestionnaire.CreatedBy = importData.CreatedBy;
                newQuestionnaire.ModifiedBy = importData.CreatedBy;
                     
                // Map this questionnaire to the OCIL.
                OCILToQuestionnaire OCILToQuestionnaireMap = OCILToQuestionnaireMaps.AddNew();
                OCILToQuestionnaireMap.OcilId = ocilId;
                OCILToQuestionnaireMap.QuestionnaireId = newQuestionnaire.QuestionnaireId;
                 
            }
            // After importing all the questionnaires, save them
            this.Save();
            OCILToQuestionnaireMaps.Save();

            // Go through the list of questionnaire actions
            foreach (string questionnaireId in testActionList.Keys)
            {
                // Each questionnaire gets a fresh map list, which receives the saved actions
                // element and the questionnaire id.
                QuestionnaireTestActionMapList TestActionList = QuestionnaireTestActionMapList.NewQuestionnaireTestActionMapList();
                TestActionList.Import(importData, testActionList[questionnaireId], questionnaireId);
            }
            testActionList.Clear();
        }

        /// <summary>
        /// Removes only the first match. The break stops the foreach from going on over a
        /// collection that has just changed.
        /// </summary>
        public void Remove(Guid questionnaireGUID)
        {
            foreach (Questionnaire quesitonnaire in this)
            {
                if (quesitonnaire.QuestionnaireGUID == questionnaireGUID)
                {
                    Remove(quesitonnaire);
                    break;
                }
            }
        }
        /// <summary>
        /// Matching ignores case, so "q1" removes an item whose id is "Q1". Only the first match is
        /// removed.
        /// </summary>
        public void Remove(string questionnaireId)
        {
            foreach (Questionnaire quesitonnaire in this)
            {
                if (String.Compare(quesitonnaire.QuestionnaireId, questionnaireId, true) == 0)
                {
                    Remove(quesitonnaire);
                    break;
                }
            }
        }

        public bool Contains(Guid questionnaireGUID)
        {
            foreach (Questionnaire quesitonnaire in this)
            {
                if (quesitonnaire.QuestionnaireGUID == questionnaireGUID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Items removed from a BusinessListBase move to DeletedList, so this reports whether a
        /// questionnaire is pending deletion rather than present.
        /// </summary>
        public bool ContainsDeleted(Guid questionnaireGUID)
        {
            foreach (Questionnaire quesitonnaire in DeletedList)
            {
                if (quesitonnaire.QuestionnaireGUID == questionnaireGUID)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Factory Methods

        public static QuestionnaireList NewQuestionnaireList()
        {
            return DataPortal.Create<QuestionnaireList>();
        }

        public static QuestionnaireList GetQuestionnaireList(QuestionnaireListForOcilIdCriteria criteria)
        {
            return DataPortal.Fetch<QuestionnaireList>(criteria);
        }

        public static QuestionnaireList GetFirstLevelQuestionnaires(Guid ocilId)
        {
           return DataPortal.Fetch<QuestionnaireList>(ocilId);
        }

        public static QuestionnaireList GetQuestionnaireList(string strQuestonnaireId)
        {
            return DataPortal.Fetch<QuestionnaireList>(strQuestonnaireId);
        }
        
        /// <summary>
        /// Private so that instances come only from the DataPortal factories. List-changed events
        /// are turned off while the Allow flags are set, and the previous setting is put back
        /// afterwards.
        /// </summary>
        private QuestionnaireList()
        {
            var l_iHolder = base.RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            this.AllowNew = true;
            this.AllowEdit = true;
            this.AllowRemove = true;
            RaiseListChangedEvents = l_iHolder;
        }

        /// <summary>
        /// Used by BusinessListBase
        /// </summary>
        /// <param name="guidOCILId">Get all 1st level queastionaire</param>
        protected void DataPortal_Fetch(Guid guidOCILId)
        {
            using (SqlConnectionManager conMan = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetFirstLevelQuestionnaires",
                    conMan.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@OcilId", guidOCILId));
                    
                    DataPortalHookArgs args =
                        new DataPortalHookArgs(cmd);

                    this.LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Serves both GetQuestionnaireList(string) and GetChildQuestionnaireList.
        /// </summary>
        protected void DataPortal_Fetch(String strQuestonnaireId)
        {
            using (SqlConnectionManager conMan = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireListForQuestionnaire",
                    conMan.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@QuestionnaireId", strQuestonnaireId));
                     
                    DataPortalHookArgs args =
                        new DataPortalHookArgs(cmd);
                    this.LoadCollection(cmd);
                }
            }
        }
        
        /// <summary>
        /// Search Criteria
        /// </summary>
        protected void DataPortal_Fetch(SearchCriteria searchCriteria)
        {
            using (SqlConnectionManager conMan = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand())
                {
                    cmd.Connection = conMan.Connection;
                    this.GetSearchCommand(cmd,searchCriteria);
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    this.LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Fills in the command type, the procedure name and the parameter from the criteria type.
        /// Any type other than QuestionnaireName logs an error and throws. The name goes through
        /// OcilHelper.ReplaceSqlChars before it is bound.
        /// </summary>
        private void GetSearchCommand(SqlCommand cmd, SearchCriteria searchCriteria)
        {
            switch (searchCriteria.SearchCriteriaType)
            {
                case SearchCriteriaType.QuestionnaireName:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetQuestionnaireListForQuestionnaireName]";
                    cmd.Parameters.Add(new SqlParameter("@QuestionnaireName",
                        OcilHelper.ReplaceSqlChars(searchCriteria.Name)));
                    break;
                default:
                    {
                        String strMessage="Invalid seach criteria received for question search";
                        Logger.Instance.Error(strMessage);
                        throw new Exception(strMessage);
                    }
            }
        }

        protected void DataPortal_Fetch(QuestionnaireListForOcilIdCriteria criteria)
        {
            using (SqlConnectionManager conMan = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireListForOcilId",
                    conMan.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@OcilId", criteria.OcilId));

                    DataPortalHookArgs args =
                        new DataPortalHookArgs(cmd);

                    this.LoadCollection(cmd);
                }
            }
        }

        [Serializable]
        public class QuestionnaireGuidCriteria
        {
            private Guid questionnaireGuid;

            public Guid QuestionnaireGuid
            {
                get { return this.questionnaireGuid; }
            }

            public QuestionnaireGuidCriteria(Guid questionnaireGuid)
            {
                this.questionnaireGuid = questionnaireGuid;
            }
        }

        protected void DataPortal_Fetch(QuestionnaireGuidCriteria criteria)
        {
            using (SqlConnectionManager conMan = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireListForQuesitonnaireGuid", 
                    conMan.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;                  
                    cmd.Parameters.Add(new SqlParameter("@QuestionnaireGuid", criteria.QuestionnaireGuid));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    this.LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// The reader is disposed when Fetch returns or throws, and the command and connection are
        /// disposed by the calling overload's using blocks.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Adds one Questionnaire per row with list-changed events turned off, then puts back the
        /// earlier event setting. An empty result leaves the list unchanged.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            var l_iHolder = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(Questionnaire.GetQuestionnaire(dr));
            }
            RaiseListChangedEvents = l_iHolder;
        }

        /// <summary>
        /// Checks for administrator or power-user rights before anything is written. The connection
        /// manager stays open while Child_Update saves the items.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager conMan = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
        #endregion
    }
}
