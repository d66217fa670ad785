/*
 * Builds a paged, flattened list of questions for an invitation or an OcilID. It walks a tree of
 * questionnaires read through SQL Server stored procedures, then fills each question's texts,
 * choices, instructions, notes, answers, attachment counts and delegate responses. The static
 * factory checks the criteria and hands them to the CSLA data portal. DataPortal_Fetch picks the
 * root questionnaires and walks them depth-first through loadQuestions, which adds the questions
 * in the page window to the list in batches and also collects their ids in two instance strings.
 * updateQuestionDetails wraps those ids in <IDs> XML for the detail queries, whose loaders change
 * matching questions while list-changed events are off. On the invitation path, a thread-static
 * questionnaire map set while loading the root list goes to ParentHierarchyParser together with
 * the parent/child links gathered during the walk.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Csla;
using Csla.Data;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Instances are created only inside this class. The paging window and the id accumulators
    /// below are set during one DataPortal_Fetch and are not reset afterwards.
    /// </summary>
    [Serializable]
    public class QuestionDataList : BusinessListBase<QuestionDataList, QuestionData>
    {
        /// <summary>
        /// Number of question positions skipped before the page starts; a question is included once
        /// its running position is greater than this value. It stays 0 when PageSize is -1.
        /// </summary>
        private int _questionStartIndex;
        /// <summary>
        /// Running position at which the walk stops. Despite the name it is the last position of
        /// the page, not its length: PageNo 2 with PageSize 10 gives 20.
        /// </summary>
        private int _pageSize;
        /// <summary>
        /// True when the stored total question count is greater than the number of positions
        /// walked, so at least one question lies beyond this page.
        /// </summary>
        public Boolean IsMoreDataAvail { get; private set; }
        /// <summary>
        /// Every parent/child link met during the walk, questions and sub-questionnaires alike,
        /// with at most one entry per pair of parent questionnaire and TestActionId. It feeds
        /// ParentHierarchyParser on the invitation path.
        /// </summary>
        public List<QuestionnaireTestActionGroupMap> TestActionQuestionnaireMap { get; private set; }
        /// <summary>
        /// This field is thread-static, so each thread has its own copy. It is set by
        /// GetInvitationQuestionnaireList and read by the parser at the end of DataPortal_Fetch.
        /// </summary>
        [ThreadStatic]
        private static InvitationQuestionnaireMapList invitationQuestionnaireMapList;
        /// <summary>
        /// Checks the criteria and runs the CSLA fetch. A null criteria or an empty InvitationID is
        /// logged and thrown to the caller. A zero PageNo or any failure inside the fetch is
        /// caught, logged and turned into an empty list, so a failed fetch and an invitation with
        /// no questions both return an empty list.
        /// </summary>
        public static QuestionDataList GetQuestionDataList(QuestionDataListCriteria criteria)
        {
            if (null == criteria)
            {
                string msg = "Null criteria received to get question data list";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            // InvitationID must be non-empty even when OcilID will drive the fetch, because this
            // check runs before DataPortal_Fetch chooses which id to use.
            if (String.IsNullOrEmpty(criteria.InvitationID))
            {
                string msg = "Invitation Id is invalid";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }
            try
            {
                // Thrown inside the try, so a zero page number reaches the catch below and yields
                // an empty list, not an exception.
                if (criteria.PageNo == 0)
                { throw (new Exception("Page number cannot be 0")); }
                return DataPortal.Fetch<QuestionDataList>(criteria);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("An exception occurred fetching question list " + ex);
                return new QuestionDataList();
            }
        }
        #region Private Constructor

        //Constructors should be private so the object must
        //be created using the factory methods
        private string _stringQuestionIds = String.Empty;
        /// <summary>
        /// Together with the question id string above, collects &lt;ID&gt;..&lt;/ID&gt; fragments
        /// for every question in the page window and for its parent questionnaire. Fragments from
        /// all recursion levels are appended in walk order. updateQuestionDetails wraps them in
        /// &lt;IDs&gt; to drive the detail queries.
        /// </summary>
        private string _stringQuestionnaireIds = String.Empty;
        /// <summary>
        /// Sets the list permissions while list-changed events are off, then restores the earlier
        /// event setting, so construction raises no change notifications.
        /// </summary>
        private QuestionDataList()
        {
            bool raiseChangedFlag = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = raiseChangedFlag;
        }

        #endregion Private Constructor

        #region Data Access

        /// <summary>
        /// This method retrieves the list of questions for given invitation Id 
        /// </summary>
        /// <param name="criteria">Is the criteria that was passed form presenter</param>
        protected void DataPortal_Fetch(QuestionDataListCriteria criteria)
        {
            // Reset before any early return, so criteria with no usable id leave the flag false
            // and the list empty.
            IsMoreDataAvail = false;
            IEnumerable<RecQuestionnaireInfo> qnrInfoList = null;
            int totalQuestionCount = 0;
            Guid invitationID = Guid.Empty;
            bool isInvitation = false;

            // A parsable OcilID takes precedence over InvitationID. This branch clears
            // criteria.InvitationID, so loadQuestions and updateQuestionDetails get null. As a
            // result the answer, attachment-count and delegate-response queries are skipped, and
            // the parser below does not run.
            if (!String.IsNullOrEmpty(criteria.OcilID) && Guid.TryParse(criteria.OcilID, out invitationID))
            {
                qnrInfoList = GetFirstLevelQuestionnaireForOcilId(criteria.OcilID);
                totalQuestionCount = GetOcilQuestionIdCountForOcilId(criteria.OcilID);
                criteria.InvitationID = null;
            }
            else if (!String.IsNullOrEmpty(criteria.InvitationID) && Guid.TryParse(criteria.InvitationID, out invitationID))
            {
                // Loads the root questionnaires from the invitation map. As a side effect this
                // sets the thread-static invitationQuestionnaireMapList, which the parser at the
                // end of this method reads on the same thread.
                qnrInfoList = GetInvitationQuestionnaireList(new Guid(criteria.InvitationID));

                // A stored procedure totals the questions across the root questionnaires; the
                // total is compared with the final walk position to set IsMoreDataAvail.
                totalQuestionCount = GetQuestionCount(qnrInfoList.ToList());
                isInvitation = true;
            }
            else
            {
                // Neither id parses as a Guid, so the list stays empty and
                // TestActionQuestionnaireMap stays null.
                return;
            }

            // Created before the walk because loadQuestions appends to it at every level.
            TestActionQuestionnaireMap = new List<QuestionnaireTestActionGroupMap>();

            if (criteria.PageSize != -1)
            {
                // Paging turns into a window of question positions counted across all
                // questionnaires. For example, PageNo 3 and PageSize 10 give _pageSize 30 and
                // _questionStartIndex 20, so the page holds questions 21 to 30. With PageSize -1
                // the window starts at 0 and covers every question.
                _pageSize = criteria.PageNo * criteria.PageSize;
                _questionStartIndex = (criteria.PageNo * criteria.PageSize) - criteria.PageSize;
            }
            else
            {
                // With this bound, the stop check in loadQuestions is not reached in practice, so
                // the walk ends only when the questionnaires run out.
                _pageSize = int.MaxValue;
            }

            // Shared running position of questions across all root questionnaires. It is passed by
            // ref so nested calls advance the same counter; after the loop it equals the last
            // position walked.
            int index = 0;
            foreach (RecQuestionnaireInfo qnrInfo in qnrInfoList)
            {
                // A false result means the page end was reached somewhere in this subtree, so the
                // remaining root questionnaires are not visited.
                if (!loadQuestions(qnrInfo.Id, ref index, criteria.InvitationID))
                {
                    break;
                }
            }
            // The detail queries run once for the whole page, after every question object is in
            // the list, because each loader finds its targets by searching the list.
            if(!String.IsNullOrEmpty(_stringQuestionIds) && !String.IsNullOrEmpty(_stringQuestionnaireIds))
                updateQuestionDetails(_stringQuestionIds, _stringQuestionnaireIds, criteria.InvitationID);

            // Example: 25 questions, PageNo 2, PageSize 10. The walk stops at position 20 and 25 >
            // 20, so more data is flagged. With PageNo 3 the walk ends at 25 and the flag stays
            // false.
            if (totalQuestionCount > index)
                IsMoreDataAvail = true;

            if (isInvitation)
            {
                // Combines the links gathered in the walk with the invitation map that
                // GetInvitationQuestionnaireList loaded earlier in this fetch on the same thread.
                var parser = new ParentHierarchyParser(TestActionQuestionnaireMap, invitationQuestionnaireMapList);
                parser.Parse();
            }
        }

        /// <summary>
        /// Collects the questionnaire ids in list order and counts all their questions with one
        /// ExecuteStoredProcedure.GetQuestionCount call.
        /// </summary>
        private int GetQuestionCount(IList<RecQuestionnaireInfo> qnrInfoList)
        {
            List<string> qnrIds = new List<string>();
            foreach (RecQuestionnaireInfo info in qnrInfoList)
            {
                qnrIds.Add(info.Id);
            }
            return ExecuteStoredProcedure.GetQuestionCount(qnrIds);
        }

        /// <summary>
        /// Reads the QuestionIdCount column. If several rows come back the last one wins, and with
        /// no rows the result is 0. new Guid throws a FormatException when invitationID is not a
        /// Guid string.
        /// </summary>
        public static int GetOcilQuestionIdCount(String invitationID)
        {
            int count = 0;
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetOcilQuestionCount", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@InvitaionGUID", new Guid(invitationID)));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            count = dr.GetInt32("QuestionIdCount");
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Unlike the invitation variant, the count comes back as the stored procedure's return
        /// value, read through a ReturnValue parameter. DataPortal_Fetch calls this only after
        /// ocilID has passed Guid.TryParse.
        /// </summary>
        public static int GetOcilQuestionIdCountForOcilId(String ocilID)
        {
            int count = 0;
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetOcilQuestionCountForOcilId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@OcilId", new Guid(ocilID)));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    SqlParameter questionCount = cmd.Parameters.Add("@QuestionsCount", SqlDbType.Int);
                    // The return value is filled only once the command has run, which is why it is
                    // read after ExecuteNonQuery.
                    questionCount.Direction = ParameterDirection.ReturnValue;
                    cmd.ExecuteNonQuery();
                    count =(int)cmd.Parameters["@QuestionsCount"].Value;
                }
            }
            return count;
        }
        /// <summary>
        /// Builds the root questionnaire info from the invitation map, in map order. It assigns the
        /// thread-static field first, so DataPortal_Fetch can later pass it to
        /// ParentHierarchyParser on the same thread.
        /// </summary>
        internal static IEnumerable<RecQuestionnaireInfo> GetInvitationQuestionnaireList(Guid invitationId)
        {
            IList<RecQuestionnaireInfo> qnrInfoList = new List<RecQuestionnaireInfo>();
            invitationQuestionnaireMapList =
                InvitationQuestionnaireMapList.GetInvitationQuestionnaireMapList(invitationId);
            foreach (InvitationQuestionnaireMap map in invitationQuestionnaireMapList)
            {
                RecQuestionnaireInfo info = new RecQuestionnaireInfo();
                info.Id = map.QuestionnaireId;
                info.Name = map.QuestionnaireName;
                qnrInfoList.Add(info);
            }
            return qnrInfoList;
        }

        /// <summary>
        /// Returns null, not an empty list, when the procedure returns no rows, because the list is
        /// created only on the first row. The list is complete before the reader and connection are
        /// disposed on return.
        /// </summary>
        internal static IEnumerable<RecQuestionnaireInfo> GetFirstLevelQuestionnaire(String invitationID)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetFirstLevelQnrsForUserIdInvitaionId", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@InvitaionGUID", new Guid(invitationID)));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        IList<RecQuestionnaireInfo> qnrInfoList = null;
                        while (dr.Read())
                        {
                            if (qnrInfoList == null)
                            {
                                qnrInfoList = new List<RecQuestionnaireInfo>();
                            }
                            //should loop through and get info
                            RecQuestionnaireInfo info = new RecQuestionnaireInfo();
                            info.Id = dr.GetString("QuestionnaireId");
                            info.Name = dr.GetString("QuestionnaireName");
                            qnrInfoList.Add(info);
                        }
                        return qnrInfoList;
                    }
                }
            }
        }

        /// <summary>
        /// Same as GetFirstLevelQuestionnaire but keyed by OcilId; it also returns null when there
        /// are no rows.
        /// </summary>
        internal static IEnumerable<RecQuestionnaireInfo> GetFirstLevelQuestionnaireForOcilId(String ocilID)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetFirstLevelQuestionnaires", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@OcilId", new Guid(ocilID)));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        IList<RecQuestionnaireInfo> qnrInfoList = null;
                        while (dr.Read())
                        {
                            if (qnrInfoList == null)
                            {
                                qnrInfoList = new List<RecQuestionnaireInfo>();
                            }
                            //should loop through and get info
                            RecQuestionnaireInfo info = new RecQuestionnaireInfo();
                            info.Id = dr.GetString("QuestionnaireId");
                            info.Name = dr.GetString("QuestionnaireName");
                            qnrInfoList.Add(info);
                        }
                        return qnrInfoList;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the direct children of one questionnaire, or null when there are none, which
        /// loadQuestions treats as an empty questionnaire. Each row is either a sub-questionnaire,
        /// whose id loadQuestions takes from TestActionId, or a question, whose id is in
        /// QuestionId.
        /// </summary>
        internal static IEnumerable<QuestionnaireTestActionGroupMap> GetQuestionnaireTestActionMapList(string questinnaireId)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireTestActionMapList", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@QuestionnaireId", questinnaireId));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        IList<QuestionnaireTestActionGroupMap> testActionList = null;
                        while (dr.Read())
                        {
                            if (testActionList == null)
                            {
                                testActionList = new List<QuestionnaireTestActionGroupMap>();
                            }
                            //should loop through and get info
                            QuestionnaireTestActionGroupMap qTAMap = new QuestionnaireTestActionGroupMap();
                            qTAMap.ParentQuestionnaireId = dr.GetString("QuestionnaireId");
                            qTAMap.TestActionId = dr.GetString("TestActionId");
                            qTAMap.QuestionId = !dr.IsDBNull("QuestionId") ? dr.GetString("QuestionId") : null;
                            qTAMap.IsQuestionnaire = dr.GetBoolean("isQuestionnaire");
                            qTAMap.QnrReferenceId = !dr.IsDBNull("ReferenceId") ? dr.GetString("ReferenceId") : null;
                            string qReferenceValue = null;
                            if (!String.IsNullOrEmpty(qTAMap.QnrReferenceId))
                            {
                                qReferenceValue = "[" + qTAMap.QnrReferenceId + "] ";
                            }
                            // Puts the bracketed reference in front of the name: ReferenceId A1
                            // and name Access give [A1] Access. Joining null strings yields empty
                            // text, so a row with neither a reference nor a name gets an empty
                            // string, not null.
                            qTAMap.QuestionnaireName = qReferenceValue + (!dr.IsDBNull("QuestionnaireName") ? dr.GetString("QuestionnaireName") : null);
                            testActionList.Add(qTAMap);
                        }
                        return testActionList;
                    }
                }
            }
        }
        /// <summary>
        /// Walks one questionnaire depth-first, advancing counterIndex for each question and adding
        /// the questions inside the page window to the list. It returns false once the page end is
        /// reached, and each caller passes that up so the whole walk stops. It returns true when
        /// the subtree runs out or is skipped. Questions are fetched in batches per level, and each
        /// batch is flushed before descending into a sub-questionnaire so that list order matches
        /// walk order.
        /// </summary>
        private bool loadQuestions(String questionnaireId, ref int counterIndex, String InvitationID)
        {
            // Once the position has passed the page end, the subtree is skipped; returning true
            // lets the caller carry on with its loop.
            if (_pageSize >= counterIndex)
            {
                bool continueLoad = true;
                // Batch of question and parent questionnaire ids for this level that are not yet
                // fetched. It is separate from the instance-wide accumulators, which keep growing
                // for the detail queries.
                string QuestionIdList = string.Empty;
                string QuestionnaireIdList = string.Empty;
                IEnumerable<QuestionnaireTestActionGroupMap> testActionList = GetQuestionnaireTestActionMapList(questionnaireId);

                if (testActionList == null)
                {
                    // Empty questionnaire: nothing is counted and the walk goes on with the next
                    // sibling.
                    return true; //No test items
                }

                // Set while the current batch holds at least one id, so the flush before recursion
                // happens only when there is something to fetch.
                bool expansionFlag = false;
                foreach (QuestionnaireTestActionGroupMap questnTAMap in testActionList)
                {
                    // Does not record a link already stored for the same parent and TestActionId;
                    // the child is still walked.
                    IEnumerable<QuestionnaireTestActionGroupMap> qtaMaps =
                                TestActionQuestionnaireMap.Where(o => (o.ParentQuestionnaireId == questnTAMap.ParentQuestionnaireId)
                                    && (o.TestActionId == questnTAMap.TestActionId));
                    if (qtaMaps.Count() == 0)
                    TestActionQuestionnaireMap.Add(questnTAMap);

                    if (questnTAMap.IsQuestionnaire)
                    {
                        // Fetches this level's pending questions before the sub-questionnaire adds
                        // its own, which keeps the list in walk order, then starts a fresh batch.
                        if (expansionFlag)
                        {
                            FetchQuestionDataListForQuestionnaire(QuestionIdList,
                                QuestionnaireIdList);
                            expansionFlag = false;
                            QuestionnaireIdList = QuestionIdList = string.Empty;
                        }
                        // For a questionnaire row, TestActionId is the child questionnaire's id,
                        // so the recursion walks into it with the shared counter.
                        if (!loadQuestions(questnTAMap.TestActionId,
                            ref counterIndex, InvitationID))
                        {
                            continueLoad = false;
                            break;
                        }
                    }
                    else
                    {
                        // Every question advances the position, including those before the page
                        // window, so the window is measured across all questionnaires. Example:
                        // start index 10 and page end 20. Positions 1 to 10 are only counted, 11
                        // to 20 are batched, and reaching 20 stops the walk.
                        counterIndex++;
                        if (_questionStartIndex < counterIndex)
                        {
                            expansionFlag = true;
                            QuestionIdList += "<ID>" + questnTAMap.QuestionId + "</ID>";
                            QuestionnaireIdList += "<ID>" + questnTAMap.ParentQuestionnaireId + "</ID>";

                            _stringQuestionIds += "<ID>" + questnTAMap.QuestionId + "</ID>";
                            _stringQuestionnaireIds += "<ID>" + questnTAMap.ParentQuestionnaireId + "</ID>";
                        }

                        // The page is full, so stop here and return false so that every enclosing
                        // level stops too. The flush after the loop still fetches this level's
                        // batch.
                        if (_pageSize <= counterIndex)
                        {
                            continueLoad = false;
                            break;
                        }

                    }
                }

                // Fetches whatever is left in this level's batch, including after an early stop;
                // the call is made even when the batch is empty.
                FetchQuestionDataListForQuestionnaire(QuestionIdList, QuestionnaireIdList);
                return continueLoad;
            }
            return true;
        }

        /// <summary>
        /// Runs the detail queries for the whole page. Question texts and notes use the accumulated
        /// ids. Choices and instructions use id lists built from the questions now in the list, so
        /// this must run after the walk. The last three queries need an InvitationID that parses as
        /// a Guid and are skipped on the OcilID path.
        /// </summary>
        private void updateQuestionDetails(
            string strAllQuestionIdList,
            string strQuestionnaireList,
            String InvitationID)
        {
            if (!String.IsNullOrEmpty(strAllQuestionIdList))
            {
                strAllQuestionIdList = "<IDs>" + strAllQuestionIdList + "</IDs>";
            }
            if (!String.IsNullOrEmpty(strQuestionnaireList))
            {
                strQuestionnaireList = "<IDs>" + strQuestionnaireList + "</IDs>";
            }

            if (!String.IsNullOrEmpty(strAllQuestionIdList))
                FetchQuestionTextForQuestionnaire(strAllQuestionIdList);

            // Includes only choice questions that have no choices yet; an empty result skips the
            // query.
            string questionIdListForChoice = GenerateXMLOfQusetionIDListForChoiceQuestion();
            if (!String.IsNullOrEmpty(questionIdListForChoice))
                FetchChoiceQuestionDataListForQuestionIdList(questionIdListForChoice);

            string questionIdListForInstruction = GenerateXMLOfQusetionIDListForInstruction();
            if (!String.IsNullOrEmpty(questionIdListForInstruction))
                FetchInstructionListForQuestionIdList(questionIdListForInstruction);

            if (!String.IsNullOrEmpty(strAllQuestionIdList))
                FetchNoteListForQuestionIdList(strAllQuestionIdList);

            // Unlike the text, choice, instruction and note fetches, the three invitation queries
            // below catch nothing here. Their failures pass out of DataPortal_Fetch to the catch
            // in GetQuestionDataList.
            Guid invitationID = Guid.Empty;
            if (!String.IsNullOrEmpty(InvitationID) && Guid.TryParse(InvitationID, out invitationID))
            {
                Guid invitationGuid = new Guid(InvitationID);

                FetchResultForQuestionIdList(invitationGuid);
                FetchArtifactsAttachedCountOfDelegates(invitationGuid);
                FetchDelegatesResponses(invitationGuid, strAllQuestionIdList);
            }
        }

        /// <summary>
        /// Attaches at most one response per delegate to each question matching the row's
        /// QuestionId. A row whose UserGUID already has a response on that question is ignored, so
        /// the first row per delegate and question wins. The same response object is added to every
        /// matching question. A failure on one row is logged and the remaining rows are still read.
        /// </summary>
        private void FetchDelegatesResponses(Guid invitationID, string strAllQuestionIdList)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchDelegatesResponsesForQuestions", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@InvitatoinGUID", invitationID));
                    cmd.Parameters.Add(new SqlParameter("@QuestionIdList", strAllQuestionIdList));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        bool flag = RaiseListChangedEvents;
                        RaiseListChangedEvents = false;
                        while (dr.Read())
                        {
                            if (!dr.IsDBNull("QuestionId"))
                            {
                                var matching = FindQuestionDataList(dr.GetString("QuestionId"));
                                try
                                {
                                    var delegateResponseObj = DelegateResponseData.GetDelegateResponseData(dr);

                                    foreach (var queData in matching)
                                    {
                                        if (queData.DelegateResponseList == null)
                                        {
                                            queData.DelegateResponseList = new List<DelegateResponseData>();
                                        }
                                        if (queData.DelegateResponseList.Where(o => o.DelegateGuid == dr.GetGuid("UserGUID")).Count() == 0)
                                        {
                                            queData.DelegateResponseList.Add(delegateResponseObj);
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Instance.Error(ex);
                                }
                            }
                        }
                        RaiseListChangedEvents = flag;
                    }
                }
            }
        }

        #region Private Methods
        /// <summary>
        /// Returns null for an empty instruction id, so questions without an instruction are never
        /// matched; otherwise returns a deferred query over this list.
        /// </summary>
        private IEnumerable<QuestionData> FindQuestionDataListOnInstructionId(Guid instructionId)
        {
            try
            {
                if (instructionId == Guid.Empty)
                    return null;
                return this.Where(o => o.InstructionId == instructionId);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Deferred filter over this list. Each enumeration scans the current items again and
        /// returns every item with that id, not just the first.
        /// </summary>
        private IEnumerable<QuestionData> FindQuestionDataList(String id)
        {
            try
            {
                return this.Where(o => o.QuestionId == id);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Appends each row's text, with its bracketed reference in front, to every question with
        /// that Id, so a question can collect several texts. Rows whose id is not in the list find
        /// no matches and are ignored.
        /// </summary>
        private void LoadQuestionTextCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                bool flag = RaiseListChangedEvents;
                RaiseListChangedEvents = false;
                IEnumerable<QuestionData> matching = null;
                string prevQuestionId = string.Empty;
                while (dr.Read())
                {
                    string thisQuestionId = dr.GetString("Id");
                    // Reuses the lookup while consecutive rows share an Id. Rows that are not
                    // grouped by id still work; they only cause more lookups.
                    if (matching == null || !prevQuestionId.Equals(thisQuestionId))
                    {
                        matching = FindQuestionDataList(thisQuestionId);
                        prevQuestionId = thisQuestionId;
                    }
                    if (matching != null)
                    {
                        foreach (QuestionData quesData in matching)
                        {
                            if (quesData.QuestionTextList == null)
                            {
                                quesData.QuestionTextList = new List<string>();
                            }
                            string qReferenceValue = !dr.IsDBNull("ReferenceId") ? dr.GetString("ReferenceId") : string.Empty;
                            if (!String.IsNullOrEmpty(qReferenceValue))
                            {
                                qReferenceValue = "[" + qReferenceValue + "] ";
                            }
                            quesData.QuestionTextList.Add(qReferenceValue + dr.GetString("Text"));
                        }
                    }
                }
                RaiseListChangedEvents = flag;
            }
        }

        /// <summary>
        /// Adds each row's Note to the NoteList of every matching question. Unlike the question
        /// texts, the list is not created here, so it must already exist on QuestionData.
        /// </summary>
        private void LoadNoteCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                bool flag = RaiseListChangedEvents;
                RaiseListChangedEvents = false;
                IEnumerable<QuestionData> matching = null;
                string prevQuestionId = string.Empty;
                while (dr.Read())
                {
                    string thisQuestionId = dr.GetString("Id");
                    if (matching == null || !prevQuestionId.Equals(thisQuestionId))
                    {
                        matching = FindQuestionDataList(thisQuestionId);
                        prevQuestionId = thisQuestionId;
                    }
                    if (matching != null)
                    {
                        foreach (QuestionData quesData in matching)
                        {
                            quesData.NoteList.Add(dr.GetString("Note"));
                        }
                    }
                }
                RaiseListChangedEvents = flag;
            }
        }

        /// <summary>
        /// Attaches child steps recursively. Each instruction whose Id is a key in the map gets
        /// that step list, and the same is done for its children. Example: A has steps B and C, and
        /// B has D; A.InstructionList becomes [B, C] and B.InstructionList becomes [D].
        /// </summary>
        private void SetStepListtoInstruction(List<QuestionInstruction> instructionDataList,
                                                Dictionary<Guid, List<QuestionInstruction>> instructionStepListMap)
        {
            List<QuestionInstruction> instructionList = null;
            foreach (QuestionInstruction instruction in instructionDataList)
            {
                if (instructionStepListMap.TryGetValue(instruction.Id, out instructionList))
                {
                    instruction.InstructionList = instructionList;
                    if (instructionStepListMap != null)
                    {
                        SetStepListtoInstruction(instruction.InstructionList, instructionStepListMap);
                    }
                }
            }
        }

        /// <summary>
        /// For each instruction id that has top-level steps, assigns that step list to every
        /// question whose InstructionId matches, then hangs the nested steps beneath it. All
        /// matching questions share the same list instance.
        /// </summary>
        private void SetInstructionToStepForQuestionData(
            Dictionary<Guid, List<QuestionInstruction>> parentInstructionStepMap,
            Dictionary<Guid, List<QuestionInstruction>> instructionStepListMap)
        {
            IEnumerable<QuestionData> matching = null;
            Guid prevInstructionId = Guid.Empty;
            if (parentInstructionStepMap == null)
            {
                return;
            }
            foreach (var instructionStep in parentInstructionStepMap)
            {
                if (matching == null || !prevInstructionId.Equals(instructionStep.Key))
                {
                    matching = this.FindQuestionDataListOnInstructionId(instructionStep.Key);
                    prevInstructionId = instructionStep.Key;
                }
                if (matching != null)
                {
                    foreach (QuestionData quesData in matching)
                    {
                        quesData.InstructionData = instructionStep.Value;
                        if (instructionStepListMap != null)
                        {
                            SetStepListtoInstruction(quesData.InstructionData, instructionStepListMap);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads every step first and splits them. Rows without a ParentStepId (null or an empty
        /// Guid) are top-level steps grouped by InstructionId; the others are child steps grouped
        /// by their parent step id. The tree is built only after all rows are read, so the result
        /// does not depend on row order.
        /// </summary>
        private void LoadInstructionCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                bool flag = RaiseListChangedEvents;
                RaiseListChangedEvents = false;
                Dictionary<Guid, List<QuestionInstruction>> parentInstructionStepMap = null;
                Dictionary<Guid, List<QuestionInstruction>> instructionStepListMap = null;
                while (dr.Read())
                {
                    if (dr.IsDBNull("ParentStepId") || (dr.GetGuid("ParentStepId")) == Guid.Empty)
                    {
                        if (parentInstructionStepMap == null)
                        {
                            parentInstructionStepMap = new Dictionary<Guid, List<QuestionInstruction>>();
                        }
                        List<QuestionInstruction> questionInstructions = null;
                        if (!parentInstructionStepMap.TryGetValue(dr.GetGuid("InstructionId"), out questionInstructions))
                        {
                            questionInstructions = new List<QuestionInstruction>();
                            parentInstructionStepMap.Add(dr.GetGuid("InstructionId"), questionInstructions);
                        }
                        questionInstructions.Add(QuestionInstruction.GetQuestionInstruction(dr));
                    }
                    else
                    {
                        if (instructionStepListMap == null)
                        {
                            instructionStepListMap = new Dictionary<Guid, List<QuestionInstruction>>();
                        }
                        List<QuestionInstruction> questionInstructions = null;
                        if (!instructionStepListMap.TryGetValue(dr.GetGuid("ParentStepId"), out questionInstructions))
                        {
                            questionInstructions = new List<QuestionInstruction>();
                            instructionStepListMap.Add(dr.GetGuid("ParentStepId"), questionInstructions);
                        }
                        questionInstructions.Add(QuestionInstruction.GetQuestionInstruction(dr));
                    }
                }
                RaiseListChangedEvents = flag;
                SetInstructionToStepForQuestionData(parentInstructionStepMap, instructionStepListMap);
            }
        }

        /// <summary>
        /// Stores the answer as text, choosing the column by the question's type. A DBNull answer
        /// becomes an empty string, and types without a case leave Answer unchanged.
        /// </summary>
        private void LoadResultCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                bool flag = RaiseListChangedEvents;
                RaiseListChangedEvents = false;
                IEnumerable<QuestionData> matching = null;
                string prevQuestionId = string.Empty;
                while (dr.Read())
                {
                    string thisQuestionId = dr.GetString("QuestionId");
                    if (matching == null || !prevQuestionId.Equals(thisQuestionId))
                    {
                        matching = FindQuestionDataList(thisQuestionId);
                        prevQuestionId = thisQuestionId;
                    }
                    if (matching != null)
                    {
                        foreach (QuestionData quesData in matching)
                        {
                            switch (quesData.Type)
                            {
                                case QuestionType.Boolean:
                                    quesData.Answer = !dr.IsDBNull("BooleanAnswer") ? dr.GetValue("BooleanAnswer").ToString() : string.Empty;
                                    break;
                                case QuestionType.Choice:
                                    quesData.Answer = !dr.IsDBNull("ChoiceAnswerId") ? dr.GetString("ChoiceAnswerId") : string.Empty;
                                    break;
                                case QuestionType.Numeric:
                                    quesData.Answer = !dr.IsDBNull("NumericAnswer") ? dr.GetValue("NumericAnswer").ToString() : string.Empty;
                                    break;
                                case QuestionType.String:
                                    quesData.Answer = !dr.IsDBNull("StringAnswer") ? dr.GetString("StringAnswer") : string.Empty;
                                    break;
                            }
                        }
                    }
                }
                RaiseListChangedEvents = flag;
            }
        }

        /// <summary>
        /// Sets the delegates' document and URL counts on each matching question; if a question has
        /// several rows, the last row's counts remain.
        /// </summary>
        private void LoadDelegatesAttachmentCountCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                bool flag = RaiseListChangedEvents;
                RaiseListChangedEvents = false;
                IEnumerable<QuestionData> matching = null;
                string prevQuestionId = string.Empty;
                while (dr.Read())
                {
                    string thisQuestionId = dr.GetString("QuestionId");
                    if (matching == null || !prevQuestionId.Equals(thisQuestionId))
                    {
                        matching = FindQuestionDataList(thisQuestionId);
                        prevQuestionId = thisQuestionId;
                    }
                    if (matching != null)
                    {
                        foreach (QuestionData quesData in matching)
                        {
                            quesData.NoOfDelegatesDocsAttached = dr.GetInt32("DocumentsCount");
                            quesData.NoOfDelegatesUrlsSelected = dr.GetInt32("UrlsCount");
                        }
                    }
                }
                RaiseListChangedEvents = flag;
            }
        }

        /// <summary>
        /// Appends one choice per row to the ChoiceList of every matching question.
        /// </summary>
        private void LoadChoiceCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                bool flag = RaiseListChangedEvents;
                RaiseListChangedEvents = false;
                IEnumerable<QuestionData> matching = null;
                string prevQuestionId = string.Empty;
                while (dr.Read())
                {
                    string thisQuestionId = dr.GetString("QuestionId");
                    if (matching == null || !prevQuestionId.Equals(thisQuestionId))
                    {
                        matching = FindQuestionDataList(thisQuestionId);
                        prevQuestionId = thisQuestionId;
                    }
                    if (matching != null)
                    {
                        foreach (QuestionData quesData in matching)
                        {
                            quesData.ChoiceList.Add(ChoiceQuestionData.GetChoiceQuestionData(dr));
                        }
                    }
                }
                RaiseListChangedEvents = flag;
            }
        }

        /// <summary>
        /// Adds the fetched questions to this list through Fetch; the reader is disposed when Fetch
        /// returns.
        /// </summary>
        private void LoadCollection(SqlCommand cmd, string questionIdListXML)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr, questionIdListXML);
            }
        }

        /// <summary>
        /// Buffers every row, then adds rows to this list in the order of the ids in
        /// questionIdListXML, not in row order. For each id occurrence, only the first row not
        /// already in the list under object.Equals is added, so an id listed twice can add two
        /// rows.
        /// </summary>
        private void Fetch(SafeDataReader dr, string questionIdListXML)
        {
            bool flag = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            List<QuestionData> lstQuestionData = new List<QuestionData>();
            while (dr.Read())
            {
                lstQuestionData.Add(QuestionData.GetQuestionData(dr));
            }

            questionIdListXML.Replace("<IDs><ID>","");
            questionIdListXML.Replace("</ID></IDs>","");
            // Splitting on the wrapper and separator tokens yields the ids with an empty entry at
            // each end. Example: <IDs><ID>q1</ID><ID>q2</ID></IDs> gives an empty string, q1, q2
            // and an empty string.
            string[] qids = questionIdListXML.Split(new string[] { "<IDs><ID>", "</ID><ID>", "</ID></IDs>" }, StringSplitOptions.None);
            foreach (string questionId in qids )
            {
                IEnumerable<QuestionData> resultSet = lstQuestionData.Where<QuestionData>(o => o.QuestionId == (questionId));
                if (resultSet.Count() > 0)
                {
                    foreach (QuestionData questData in resultSet)
                    {
                        if (this.Where<QuestionData>(o => object.Equals(o, questData)).Count() == 0)
                        {
                            this.Add(questData);
                            // Stops after one addition, so each id occurrence adds at most one
                            // question.
                            break;
                        }
                    }
                }
            }
            
            RaiseListChangedEvents = flag;
        }

        /// <summary>
        /// Wraps the per-level batches in &lt;IDs&gt; and fetches those questions. An empty batch
        /// stays an empty string rather than becoming &lt;IDs&gt;&lt;/IDs&gt;.
        /// </summary>
        protected void FetchQuestionDataListForQuestionnaire(string QuestionIdListXML, string QuestionnaireIdListXML)
        {
            if (!String.IsNullOrEmpty(QuestionIdListXML))
            {
                QuestionIdListXML = "<IDs>" + QuestionIdListXML + "</IDs>";
            }
            if (!String.IsNullOrEmpty(QuestionnaireIdListXML))
            {
                QuestionnaireIdListXML = "<IDs>" + QuestionnaireIdListXML + "</IDs>";
            }

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchQuestionsForIds", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@QuestionIdList", QuestionIdListXML));
                    cmd.Parameters.Add(new SqlParameter("@QuestionnaireIdList", QuestionnaireIdListXML));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd, QuestionIdListXML);
                }
            }
        }

        /// <summary>
        /// Fetches every result for the invitation, not just this page. LoadResultCollection
        /// applies only the rows whose QuestionId is in the list.
        /// </summary>
        protected void FetchResultForQuestionIdList(Guid InvitationID)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchQuestionResultListForUserOnInvitation", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@InvitationID", InvitationID));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadResultCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Keyed only by the invitation, so counts for questions outside the page find no match in
        /// the lookup and are dropped.
        /// </summary>
        protected void FetchArtifactsAttachedCountOfDelegates(Guid InvitationID)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchArtifactsAttachedCountOfDelegates", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@InvitationId", InvitationID));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadDelegatesAttachmentCountCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so a failed choice query leaves choices empty while
        /// the rest of the list is still returned.
        /// </summary>
        protected void FetchChoiceQuestionDataListForQuestionIdList(string QuestionIdListXML)
        {
            try
            {
                using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchChoicesForChoiceQuestion", ctx.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@QuestionIdList", QuestionIdListXML));
                        DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                        LoadChoiceCollection(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Fetching choices failed " + ex);
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so questions keep no instruction steps when this
        /// query fails.
        /// </summary>
        protected void FetchInstructionListForQuestionIdList(string QuestionIdListXML)
        {
            try
            {
                using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchInstructionForQuestion", ctx.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@QuestionIdList", QuestionIdListXML));
                        DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                        LoadInstructionCollection(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Fetching instruction failed " + ex);
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so question texts stay unset when this query fails.
        /// </summary>
        protected void FetchQuestionTextForQuestionnaire(string QuestionIdListXML)
        {
            try
            {
                using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchQuestionTextForQuestion", ctx.Connection))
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
                Logger.Instance.Error("Fetching question text failed " + ex);
            }
        }

        /// <summary>
        /// Errors are logged and not rethrown, so notes stay empty when this query fails.
        /// </summary>
        protected void FetchNoteListForQuestionIdList(string QuestionIdListXML)
        {
            try
            {
                using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchNotesForQuestion", ctx.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@QuestionIdList", QuestionIdListXML));
                        DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                        LoadNoteCollection(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Fetching notes failed " + ex);
            }
        }

        /// <summary>
        /// Builds &lt;IDs&gt;&lt;ID&gt;..&lt;/ID&gt;&lt;/IDs&gt; from every question in the list,
        /// in list order and keeping duplicates; an empty list gives an empty string.
        /// </summary>
        protected string GenerateXMLOfAllQuestionIdList()
        {
            IEnumerable<string> questionIDList = this.ToList().Select<QuestionData, string>(o => o.QuestionId);
            string strIDList = string.Empty;
            foreach (string qId in questionIDList)
            {
                strIDList += "<ID>" + qId + "</ID>";
            }
            if (!String.IsNullOrEmpty(strIDList))
            {
                strIDList = "<IDs>" + strIDList + "</IDs>";
            }
            return strIDList;
        }

        /// <summary>
        /// Same XML shape, limited to questions whose InstructionId is not an empty Guid.
        /// </summary>
        protected string GenerateXMLOfQusetionIDListForInstruction()
        {
            IEnumerable<string> questionIDList = this.ToList().Where(
                o => o.InstructionId != Guid.Empty).Select<QuestionData, string>(o => o.QuestionId);

            string strIDList = string.Empty;
            foreach (string qId in questionIDList)
            {
                strIDList += "<ID>" + qId + "</ID>";
            }
            if (!String.IsNullOrEmpty(strIDList))
            {
                strIDList = "<IDs>" + strIDList + "</IDs>";
            }
            return strIDList;
        }

        /// <summary>
        /// Limited to choice questions with no choices yet, so questions that already hold choices
        /// are not queried again.
        /// </summary>
        protected string GenerateXMLOfQusetionIDListForChoiceQuestion()
        {
            IEnumerable<string> questionIDList = this.ToList().Where(
                o => (o.Type == QuestionType.Choice && o.ChoiceList.Count == 0)).Select<QuestionData, string>(o => o.QuestionId);
            string strIDList = string.Empty;
            foreach (string qId in questionIDList)
            {
                strIDList += "<ID>" + qId + "</ID>";
            }
            if (!String.IsNullOrEmpty(strIDList))
            {
                strIDList = "<IDs>" + strIDList + "</IDs>";
            }
            return strIDList;
        }

        #endregion Data Access
    }


}
