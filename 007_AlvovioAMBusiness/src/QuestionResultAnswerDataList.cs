/*
 * Loads the stored answers for one invitation and result into a list of answer items, then adds to
 * each item the names of the questionnaires that enclose it and its question texts. A static
 * factory checks the criteria and hands them to the CSLA data portal, which runs the fetch method.
 * That method first reads the invitation's questionnaire-to-test-action map; if the map is empty,
 * nothing is loaded. Otherwise it walks the questionnaire tree recursively and builds two XML id
 * lists, one of test action and question pairs and one of question ids alone. It sends the pairs
 * to the answers procedure, builds group names from the map, and then sends the question ids to
 * the question text procedure. Each database read turns off list-changed events while it adds or
 * updates items, and restores the earlier setting afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Csla;
using Csla.Data;
using Csla.Validation;
using System.Data.SqlClient;
using System.Data;

using Alvovio.Logging;

using Alvovio.AM.Business;
using Alvovio.AM.Util;

using System.Collections;

namespace Alvovio.AM.Business
{

    /// <summary>
    /// This class fetches the answers given to the questions of a
    /// questionnaire for an invitation and result
    /// </summary>

    [Serializable]
    public class QuestionResultAnswerDataList : BusinessListBase<QuestionResultAnswerDataList, QuestionResultAnswerDataCSLA>
    {
        /// <summary>
        /// The culture name is carried to the fetch in the criteria. An empty or null name means no
        /// culture is used.
        /// </summary>
        public static QuestionResultAnswerDataList GetQuestionResultAnswerDataList(QuestionResultAnswerDataListCriteria criteria, string cinfo=null)
        {
            // Both checks run before the data portal is called, so a bad request fails here with
            // an ArgumentException; the result id is not checked and is parsed as a Guid only
            // later, during the fetch.
            if (criteria == null)
                throw new ArgumentException("Criteria cannot be null");

            if (String.IsNullOrEmpty(criteria.InvitationID))
                throw new ArgumentException("Invitation id cannot be null or empty");

            // The culture name travels inside the criteria because only the criteria reach the
            // fetch method; this overwrites any name already set on the criteria.
            criteria.CultureName = cinfo;
            // The data portal creates the list through its private constructor and calls
            // DataPortal_Fetch with these criteria.
            return DataPortal.Fetch<QuestionResultAnswerDataList>(criteria);
        }

        /// <summary>
        ///  InvitationID and result id
        /// </summary>
        [Serializable]
        public class QuestionResultAnswerDataListCriteria
        {
            /// <summary>
            /// Parsed with new Guid for the group map query, so it must be a valid GUID string.
            /// </summary>
            public string InvitationID
            {
                get;
                set;
            }
            /// <summary>
            /// Parsed with new Guid for the answers query; the factory does not check it, so a null
            /// or malformed value fails only inside the fetch.
            /// </summary>
            public string resultID
            {
                get;
                set;
            }

            /// <summary>
            /// Filled in by the factory from its optional argument; it is used to build a
            /// CultureInfo for numeric answers, and its name is passed on to each new item.
            /// </summary>
            public string CultureName
            {
                get;
                set;
            }

            /// <summary>
            /// The culture name is left null here and is set later by the factory.
            /// </summary>
            public QuestionResultAnswerDataListCriteria(string InvitationID, string resultID)
            {
                this.InvitationID = InvitationID;
                this.resultID = resultID;
            }
        }
        /// <summary>
        /// Collects one &lt;ID&gt; element for each non-questionnaire entry found during the walk;
        /// DataPortal_Fetch wraps it in &lt;IDs&gt; only after the walk and the answer fetch are
        /// done.
        /// </summary>
        string _questionIdsInXML = String.Empty;
        /// <summary>
        /// Private, so instances come only from the data portal; list-changed events are off while
        /// the Allow flags are set and are then put back to their previous value.
        /// </summary>
        private QuestionResultAnswerDataList()
        {
            bool bRaiseListChanged = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = bRaiseListChanged;
        }
        /// <summary>
        /// The steps must run in this order: the answer items have to exist first, because grouping
        /// and question text only change items already in the list.
        /// </summary>
        protected void DataPortal_Fetch(QuestionResultAnswerDataListCriteria criteria)
        {
            try
            {
                // A null result means the procedure returned no rows, and the list then stays
                // empty.
                IEnumerable<QuestionnaireTestActionGroupMap> questionGroupMap = FetchQuesntionnaireTestActionMap(criteria.InvitationID);
                if (questionGroupMap != null && questionGroupMap.Count() > 0)                
                {
                    // Each first-level questionnaire is expanded recursively; the pairs build up
                    // in the local string through the ref parameter, and the question ids build up
                    // in the field.
                    IEnumerable<RecQuestionnaireInfo> RecList = QuestionDataList.GetFirstLevelQuestionnaire(criteria.InvitationID);
                    string strAllQuestionIdList = string.Empty;
                    foreach (RecQuestionnaireInfo recItem in RecList)
                    {
                        loadQuestions(recItem.Id, ref strAllQuestionIdList, criteria.InvitationID);
                    }
                    // For example, two questions give
                    // <RECs><REC><TAID>t1</TAID><QID>q1</QID></REC><REC><TAID>t2</TAID><QID>q2</QID></REC></RECs>,
                    // which is the string passed to the answers procedure.
                    strAllQuestionIdList = "<RECs>" + strAllQuestionIdList + "</RECs>";

                    FetchQuestionsResultAnswers(criteria, strAllQuestionIdList);
                    // Grouping uses the invitation-level map read at the start, not the
                    // per-questionnaire maps loaded during the walk.
                    populateGroupingForQuestions(questionGroupMap);

                    _questionIdsInXML = "<IDs>" + _questionIdsInXML + "</IDs>";
                    // Failures in this step are logged inside the called method and not rethrown,
                    // so the list is still returned, only without question texts.
                    FetchQuestionTextForQuestions(_questionIdsInXML);
                }
            }
            catch (Exception ex)
            {
                // Errors from the earlier steps are logged and rethrown, so the caller of the
                // factory still receives them.
                Logger.Instance.Error(ex);
                throw;
            }
        }
        /// <summary>
        /// Walks the tree depth first. An entry flagged as a questionnaire is descended into, with
        /// its TestActionId used as the next questionnaire id. Any other entry adds one pair to the
        /// ref string and one question id to the field. A null map from the lookup ends that
        /// branch. For example, questionnaire A holding q1 and sub-questionnaire B holding q2
        /// yields q1 then q2, in map order.
        /// </summary>
        private void loadQuestions(string questionnaireId, ref string strAllQuestionIdList, string InvitationID)
        {
            IEnumerable<QuestionnaireTestActionGroupMap> questionGroupMap = QuestionDataList.GetQuestionnaireTestActionMapList(questionnaireId);
            if (questionGroupMap == null)
                return;

            foreach (QuestionnaireTestActionGroupMap groupMap in questionGroupMap)
            {
                if (groupMap.IsQuestionnaire)
                {
                    loadQuestions(groupMap.TestActionId, ref strAllQuestionIdList, InvitationID);
                }
                else
                {
                    strAllQuestionIdList += "<REC><TAID>" + groupMap.TestActionId + "</TAID><QID>" + groupMap.QuestionId + "</QID></REC>";
                    // A question reached through several test actions is added once for each
                    // occurrence, so it can appear more than once in this list.
                    _questionIdsInXML += "<ID>" + groupMap.QuestionId + "</ID>";
                }
            }
        }
        /// <summary>
        /// Walks up the chain from the given id and inserts each ancestor's name at the front of
        /// the item's group list, so the list reads outermost first. The walk stops when no entry
        /// has that test action id or when the entry's name is null or empty. Only the first
        /// matching entry is used at each level.
        /// </summary>
        private void GetGroupPrevName(QuestionResultAnswerData data, string groupQuestnId, IEnumerable<QuestionnaireTestActionGroupMap> questionGroupMap)
        {
            IEnumerable<QuestionnaireTestActionGroupMap> groupMaps = questionGroupMap.Where(o => o.TestActionId == groupQuestnId);
            if (groupMaps.Count() > 0)
            {
                QuestionnaireTestActionGroupMap groupMap = groupMaps.First();

                if (string.IsNullOrEmpty(groupMap.QuestionnaireName) == false)
                {
                    if (data.GroupTextList == null)
                        data.GroupTextList = new List<string>() { };
                    data.GroupTextList.Insert(0, groupMap.QuestionnaireName);
                    // Continues with this entry's parent questionnaire id.
                    GetGroupPrevName(data, groupMap.ParentQuestionnaireId, questionGroupMap);
                }
            }
        }
        /// <summary>
        /// For each answer item, finds the map entry with the same TestActionId, appends that
        /// entry's questionnaire name, and lets GetGroupPrevName put the ancestors in front. For
        /// example, if the item's entry is named B and its parent entry is named A, GroupTextList
        /// ends as [A, B].
        /// </summary>
        private void populateGroupingForQuestions(IEnumerable<QuestionnaireTestActionGroupMap> questionGroupMap)
        {
            if (questionGroupMap == null && questionGroupMap.Count() == 0)
                return;

            foreach (QuestionResultAnswerDataCSLA data in this)
            {
                // Only the first match is used; items with no matching entry or an empty name get
                // no group list.
                IEnumerable<QuestionnaireTestActionGroupMap> groupMaps = questionGroupMap.Where(o => o.TestActionId == data.QuestionResultAnswerData.TestActionId);
                if (groupMaps.Count() > 0)
                {
                    QuestionnaireTestActionGroupMap groupMap = groupMaps.First();
                    if (string.IsNullOrEmpty(groupMap.QuestionnaireName) == false)
                    {
                        if (data.QuestionResultAnswerData.GroupTextList == null)
                            data.QuestionResultAnswerData.GroupTextList = new List<string>() { };
                        // Add is used here and Insert(0) is used for the ancestors, so the item's
                        // own group always ends up last.
                        data.QuestionResultAnswerData.GroupTextList.Add(groupMap.QuestionnaireName);
                        GetGroupPrevName(data.QuestionResultAnswerData, groupMap.ParentQuestionnaireId, questionGroupMap);
                    }
                }
            }
        }
        /// <summary>
        /// To fetch questionnaire and test action ids as a map, while it is questionnaire or else it is null 
        /// </summary>
        /// <param name="invitationID"></param>
        /// <returns></returns>
        private IEnumerable<QuestionnaireTestActionGroupMap> FetchQuesntionnaireTestActionMap(string invitationID)
        {
            // Returns null rather than an empty sequence when the procedure yields no rows,
            // because the collection is only created on the first row; the callers test for null.
            using (SqlConnectionManager conn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchQuestionnaireGroup", conn.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // new Guid throws if the invitation id is not a valid GUID string.
                    cmd.Parameters.Add(new SqlParameter("@InvitaionGUID", new Guid(invitationID)));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        bool bCreated = RaiseListChangedEvents;
                        RaiseListChangedEvents = false;

                        IList<QuestionnaireTestActionGroupMap> collection = null;
                        while (dr.Read())
                        {
                            if (collection == null)
                                collection = new List<QuestionnaireTestActionGroupMap>();

                            QuestionnaireTestActionGroupMap c = new QuestionnaireTestActionGroupMap();
                            c.ParentQuestionnaireId = dr.GetString("QuestionnaireId");
                            c.TestActionId = dr.GetString("TestActionId");
                            // QuestionId and QuestionnaireName may be database nulls and then
                            // become null; the two id columns are read without a null check.
                            c.QuestionId = !dr.IsDBNull("QuestionId") ? dr.GetString("QuestionId") : null;
                            c.QuestionnaireName = !dr.IsDBNull("QuestionnaireName") ? dr.GetString("QuestionnaireName") : null;
                            collection.Add(c);
                        }
                        RaiseListChangedEvents = bCreated;
                        return collection;
                    }
                }
            }
        }
        /// <summary>
        /// Returns a deferred LINQ query over this list, so the filter runs each time the result is
        /// enumerated, not inside this try block.
        /// </summary>
        private IEnumerable<QuestionResultAnswerDataCSLA> FindQuestionDataList(string id)
        {
            try
            {
                IEnumerable<QuestionResultAnswerDataCSLA> QACollection = this.Where(o => (o.QuestionResultAnswerData.QuestionId == id));
                return QACollection;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// The question ids arrive as one &lt;IDs&gt; XML string; any exception is logged together
        /// with that string and then swallowed.
        /// </summary>
        protected void FetchQuestionTextForQuestions(string QuestionIdListXML)
        {
            try
            {
                using (SqlConnectionManager conn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchQuestionTextForQuestion", conn.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@QuestionIdList", QuestionIdListXML));
                        DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                        LoadQuestionTextCollection(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Fetching question text failed for questionids {0} : {1}", QuestionIdListXML, ex);
            }
        }
        /// <summary>
        /// Matches each row to list items by question id. The items are looked up again only when
        /// the id differs from the previous row's id, so consecutive rows for one question reuse
        /// the same query. Each matching item gets one text per row, in row order.
        /// </summary>
        private void LoadQuestionTextCollection(SqlCommand cmd)
        {

            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                bool bCreated = RaiseListChangedEvents;
                RaiseListChangedEvents = false;
                IEnumerable<QuestionResultAnswerDataCSLA> QACollection = null;
                string id = string.Empty;
                while (dr.Read())
                {
                    string curid = dr.GetString("Id");
                    // The null test forces a lookup on the first row, while id is still empty.
                    if (QACollection == null || !id.Equals(curid))
                    {
                        QACollection = FindQuestionDataList(curid);
                        id = curid;
                    }
                    // A row whose id matches no item adds nothing.
                    if (QACollection != null)
                    {
                        foreach (QuestionResultAnswerDataCSLA C in QACollection)
                        {

                            if (C.QuestionResultAnswerData.QuestionTextList == null)
                            {
                                C.QuestionResultAnswerData.QuestionTextList = new List<string>() { };
                            }
                            // A non-empty reference id becomes a prefix followed by one space:
                            // ReferenceId "2.1" and Text "Age" give "2.1 Age". A null reference id
                            // leaves the text unchanged.
                            string refId = !dr.IsDBNull("ReferenceId") ? dr.GetString("ReferenceId") : String.Empty;
                            if (!string.IsNullOrEmpty(refId))
                                refId += " ";
                            C.QuestionResultAnswerData.QuestionTextList.Add(refId + dr.GetString("Text"));
                        }
                    }
                }
                RaiseListChangedEvents = bCreated;
            }
        }
        /// <summary>
        /// Reads the answer rows for the result, limited by the XML list of test action and
        /// question pairs. Choice and numeric rows are merged into existing items with the same
        /// pair when the setters accept them. Every other row that has its ids and type becomes a
        /// new item.
        /// </summary>
        private void FetchQuestionsResultAnswers(QuestionResultAnswerDataListCriteria criteria, string TAIdQuestionIdListXML)
        {

            using (SqlConnectionManager conn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchQuestionsResultAnswers", conn.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // new Guid throws when the result id is null or is not a valid GUID.
                    cmd.Parameters.Add(new SqlParameter("@ResultID", new Guid(criteria.resultID)));
                    cmd.Parameters.Add(new SqlParameter("@TestActionIDAndQuestionIdList", TAIdQuestionIdListXML));

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        bool bCreated = RaiseListChangedEvents;
                        RaiseListChangedEvents = false;
                        bool isCorrectValueInfoAlreadySet = false;
                        byte type = 0;
                        // When no culture name was given, a null culture is passed to the numeric
                        // setter; an unknown name makes the CultureInfo constructor throw before
                        // any row is read.
                        System.Globalization.CultureInfo culture = string.IsNullOrEmpty(criteria.CultureName) ? null : new System.Globalization.CultureInfo(criteria.CultureName);
                        while (dr.Read())
                        {
                            // Rows that lack a question id, a type or a test action id are skipped
                            // completely.
                            if (!dr.IsDBNull("QuestionId") && !dr.IsDBNull("TypeId") && !dr.IsDBNull("TestActionId"))
                            {
                                // Reset for each row so that a merge on the previous row does not
                                // stop this row from being added.
                                isCorrectValueInfoAlreadySet = false;
                                type = dr.GetByte("TypeId");

                                if ((type == (byte)Alvovio.AM.Business.QuestionType.Choice) || (type == (byte)Alvovio.AM.Business.QuestionType.Numeric))
                                {
                                    // The query reads both ids from the reader's current row, so
                                    // it is enumerated by Count and by the loop before the next
                                    // Read moves the reader on.
                                    IEnumerable<QuestionResultAnswerDataCSLA> QACollection = this.Where(o => o.QuestionResultAnswerData.TestActionId == dr.GetString("TestActionId") && o.QuestionResultAnswerData.QuestionId == dr.GetString("QuestionId"));
                                    if (QACollection.Count() > 0)
                                    {
                                        // The row is assumed to merge; a setter returning false
                                        // clears the flag and stops the loop, and the row is then
                                        // added as a new item.
                                        isCorrectValueInfoAlreadySet = true;
                                        foreach (QuestionResultAnswerDataCSLA o in QACollection)
                                        {
                                            if (type == (byte)Alvovio.AM.Business.QuestionType.Choice)
                                            {
                                                if (o.QuestionResultAnswerData.SetCorrectBooleanValues(dr) == false)
                                                {
                                                    isCorrectValueInfoAlreadySet = false;
                                                    break;
                                                }
                                            }
                                            else if (type == (byte)Alvovio.AM.Business.QuestionType.Numeric)
                                            {
                                                if (o.QuestionResultAnswerData.SetCorrectNumericValues(dr, culture) == false)
                                                {
                                                    isCorrectValueInfoAlreadySet = false;
                                                    break;
                                                }
                                            }
                                            else if (type == (byte)Alvovio.AM.Business.QuestionType.String)
                                            {
                                                if (o.QuestionResultAnswerData.SetCorrectStringValues(dr) == false)
                                                {
                                                    isCorrectValueInfoAlreadySet = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Reached when the type is neither choice nor numeric, when no
                                // item with the same pair exists yet, or when a setter rejected
                                // the row; the new item gets the culture's name, or null when
                                // there is no culture.
                                if (isCorrectValueInfoAlreadySet == false)
                                    this.Add(QuestionResultAnswerDataCSLA.GetQuestionResultAnswerData(dr, culture != null ? culture.Name : null));
                            }
                        }
                        RaiseListChangedEvents = bCreated;
                    }
                }
            }
        }
    }
}
