/*
 * Holds a CSLA editable list of ArtifactResult items and the static workflows that load, save,
 * delete and import them. Each public GetArtifactResultList overload calls DataPortal.Fetch, which
 * picks the DataPortal_Fetch whose parameter type matches the argument. That method runs a stored
 * procedure and fills the list through one of three LoadCollection and Fetch pairs. Save takes a
 * batch of ArtifactResultInfo objects and either creates a placeholder artifact with a new
 * ArtifactResult or refetches the existing one. It fills each result through
 * PopulateArtifactResultValues, saves it, and then runs DeleteArtifactResults. Import builds new
 * items from XML and saves this list before the map lists and value lists that hold the new item
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;
using Alvovio.AM.Util;
using System.Xml.Linq;
using System.DirectoryServices;
using System.ServiceModel;


namespace Alvovio.AM.Business
{
    /// <summary>
    /// Marked serializable because CSLA's data portal serializes the list together with its
    /// ArtifactResult children.
    /// </summary>
    [Serializable()]
    public class ArtifactResultList : BusinessListBase<ArtifactResultList, ArtifactResult>
    {
        /// <summary>
        /// Result string written on the TestActionResult and QuestionnaireResult rows that this
        /// class creates when none exist yet for a question or questionnaire.
        /// </summary>
        private const string RESULT_NOT_TESTED = "NOT_TESTED";
        private const string DummyArtifactId = "ocil:DummyArtifact:artifact:1";
        #region Business Methods

        /// <summary>
        /// Removes only the first live item whose Id matches. If no item matches, the list is left
        /// unchanged.
        /// </summary>
        public void Remove(Guid id)
        {
            foreach (ArtifactResult artifactResult in this)
            {
                if (artifactResult.Id == id)
                {
                    // CSLA's Remove changes the collection, so the loop must stop right after it;
                    // going on with the same enumerator would throw.
                    Remove(artifactResult);
                    break;
                }
            }
        }

        /// <summary>
        /// Checks only the live items. Items already removed sit in DeletedList and are found by
        /// ContainsDeleted instead.
        /// </summary>
        public bool Contains(Guid id)
        {
            foreach (ArtifactResult artifactResult in this)
            {
                if (artifactResult.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same linear scan as Contains, but over DeletedList, which CSLA keeps for removed items
        /// until the list is saved.
        /// </summary>
        public bool ContainsDeleted(Guid id)
        {
            foreach (ArtifactResult artifactResult in DeletedList)
            {
                if (artifactResult.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method is get called when user attaches a new file in SMC. 
        /// When ArtifactResultId is Empty, we need to save the artifacts atatched info, create new dummy artifacts and return the id, so that 
        /// user can modify artifacts.
        /// if ArtifactResultId is non empty, there is already an artifiactId, so the dummy artifact does not need to be created.
        /// </summary>
        /// <param name="artifactInfoList"></param>
        /// <param name="artifactResultIdListToDelete"></param>
        /// <param name="resultId"></param>
        public static void Save(List<ArtifactResultInfo> artifactInfoList, List<Guid> artifactResultIdListToDelete,
            Guid resultId)
        {
            // Each of the three guards logs the message before throwing, so nothing is saved or
            // deleted when an argument is null or the result id is empty.
            if (artifactInfoList == null)
            {
                string message = "Null artifactInfo List";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }

            if (artifactResultIdListToDelete == null)
            {
                string message = "Null artifactResultId List to Delete List";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }

            if (resultId == Guid.Empty)
            {
                string message = "ResultId received is empty";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
            // Each info object is saved through its own list and its own Save call. If one fails
            // partway through, the items before it stay saved and the deletes at the end do not
            // run.
            foreach (var artifactInfo in artifactInfoList)
            {
                // skip if artifact is added by COT web service.
                if (!artifactInfo.IsAttached)
                {
                    ArtifactResultList artifactResultList;
                    // An empty ArtifactResultId means no ArtifactResult row exists yet for this
                    // file. A placeholder artifact is made first so the new result has an
                    // ArtifactId to point at.
                    if (Guid.Empty.Equals(artifactInfo.ArtifactResultId))
                    {
                        // if file is added using Attch button in SMC, then create a dummy artifact object.
                        artifactInfo.ArtifactId = CreateDummyArtifact();
                        // A freshly created list is empty, so the item added by AddNew is at index
                        // 0, and that is the one populated.
                        artifactResultList = NewArtifactResultList();
                        artifactResultList.AddNew();
                        // PopulateArtifactResultValues also writes the new item's Id back into
                        // artifactInfo.ArtifactResultId, so the caller can read the id of the
                        // created result from its own info object.
                        PopulateArtifactResultValues(artifactResultList[0], artifactInfo);
                    }
                    else
                    {
                        // Refetches through the Guid overload (RAM.GetArtifactResultListForId).
                        // Every row returned gets the same values from this info.
                        artifactResultList = GetArtifactResultList(artifactInfo.ArtifactResultId);
                        foreach (var artifac in artifactResultList)
                        {
                            PopulateArtifactResultValues(artifac, artifactInfo);
                        }
                    }
                    // Persists the result with its value root and any map entries that
                    // PopulateArtifactResultValues added.
                    artifactResultList.Save();
                }
            }
            // Runs after all saves, and runs even when artifactInfoList is empty. The delete list
            // may therefore be the only work done.
            DeleteArtifactResults(artifactResultIdListToDelete, resultId);

        }

        /// <summary>
        /// Get List of QuestionIds from ArtifactResultInfo list
        /// </summary>
        /// <param name="artifactResultInfoList"></param>
        /// <returns></returns>
        private static List<string> GetQuestionIdListFromArtifactResultInfo(List<ArtifactResultInfo> artifactResultInfoList)
        {
            // Keeps input order and duplicates. A null QuestionId is added as it is.
            List<string> questionIdList = new List<string>();
            foreach (var artifactInfo in artifactResultInfoList)
            {
                questionIdList.Add(artifactInfo.QuestionId);
            }

            return questionIdList;
        }

        /// <summary>
        /// Create Dummy Artifact
        /// </summary>
        private static string CreateDummyArtifact()
        {
            // Create ArtifactList object
            ArtifactList ArtifactModifiedList = ArtifactList.NewArtifactList();
            //Add new Artifact to ArtifactList
            Artifact newArtifactReference = ArtifactModifiedList.AddNew();
            // Fixed placeholder text and revision 0. The result that uses this artifact carries
            // the real file data in its ArtifactValueRoot.
            newArtifactReference.Description = "Dummy artifact description";
            newArtifactReference.DescriptionLang = "en-us";
            newArtifactReference.Revision = 0;
            newArtifactReference.Title = "Dummy artifact title";
            newArtifactReference.TitleLang = "en-us";

            // The artifact list is saved before the id is returned, so the artifact row exists by
            // the time the ArtifactResult referring to it is saved.
            ArtifactModifiedList.Save();
            // Returned as a string because ArtifactResultInfo.ArtifactId and
            // ArtifactResult.ArtifactId are strings.
            return Convert.ToString(newArtifactReference.Id);
        }

        /// <summary>
        /// This method creates new ArtifactResult and ArtifactValues for the same.
        /// When an artifact is modified, the existing entry is deleted and new artifact is added. The modified artifact 
        /// here is same as a newly added artifact.
        /// </summary>
        private static void PopulateArtifactResultValues(ArtifactResult artifactResult,
            ArtifactResultInfo artifactInfo)
        {
            // A null or empty ArtifactId in the info keeps the result's current ArtifactId.
            // Because of this, refetched results keep their artifact when the caller sends no id.
            if (!string.IsNullOrEmpty(artifactInfo.ArtifactId))
            {
                artifactResult.ArtifactId = artifactInfo.ArtifactId;
            }
            artifactResult.Timestamp = artifactInfo.Timestamp;
            artifactResult.SubmitterUserId = artifactInfo.SubmitterUserId;
            artifactResult.Provider = artifactInfo.Provider;

            var artifactValueRoot = artifactResult.ArtifactValueRoot;
            // Ties the value root to this result's Id before the result is saved, so both are
            // written with the same key.
            artifactValueRoot.ArtifactResultId = artifactResult.Id;
            artifactValueRoot.ReferenceArtifactValue = artifactInfo.ReferenceArtifactValue;
            artifactValueRoot.MIMEType = artifactInfo.MimeType;
            artifactValueRoot.TextArtifactValue = artifactInfo.TextArtifactValue;
            artifactValueRoot.ArtifactTypeId = (byte)artifactInfo.ArtifactType;
            artifactValueRoot.ArtifactDisplayName = artifactInfo.ArtifactDisplayName;
            artifactValueRoot.ArtifactInternalName = artifactInfo.ArtifactInternalName;

            // Writes the id back into the caller's info object. This is how Save hands the id of a
            // newly created result back out.
            artifactInfo.ArtifactResultId = artifactResult.Id;
            // Each of the three map kinds is added only when the result has none yet. Saving the
            // same result again therefore adds no duplicate links, and links that already exist
            // are never changed.
            if (artifactResult.ResultToArtifactResultMap.Count == 0)
            {
                artifactResult.AddResultArtifactResultMap(artifactInfo.ResultId);
            }
            // Test actions for the question are looked up on every call, even when the maps
            // already exist. GetTestActionResultList may also create and save NOT_TESTED rows as a
            // side effect.
            TestActionList testActionList = GetTestActionIdListForQuestionId(artifactInfo.QuestionId);
            TestActionResultList testActionResultList = GetTestActionResultList(artifactInfo, testActionList);
            // If this artifact result is beingadded for the first time then add the artifact result to testActionResult map.
            if (artifactResult.TestActionArtifactResultMapLst.Count == 0)
            {
                artifactResult.AddTestActionArtifactResultMap(testActionResultList);
            }
            // Questionnaire ids come from the test actions, not from the question directly. A
            // question with no test actions therefore yields no questionnaire results to map.
            HashSet<string> questionnaireIds = GetQuestionniareListForTestActionList(testActionList);
            HashSet<Guid> questionnarieResultIds = GetQuestionnaireResultIds(questionnaireIds, artifactInfo.ResultId);
            if (artifactResult.QuestionnaireArtifactResultMapLst.Count == 0)
            {
                artifactResult.AddQuestionnaireArtifactResultMap(questionnarieResultIds);
            }

        }

        private static TestActionList GetTestActionIdListForQuestionId(string questionId)
        {
            // Wraps the question id in the criteria type, which selects the TestActionList fetch
            // by question.
            TestActionList testActionList = TestActionList.GetTestActionList(new TestActionList.TestActionForQuestionIdCriteria()
            {
                QuestionId = questionId
            });
            return testActionList;
        }

        /// <summary>
        /// Fetches test action results for this question and result. When there are none, it
        /// creates one NOT_TESTED row for each test action and saves them, so there is always
        /// something to map the artifact to. With no test actions, the returned list is empty.
        /// </summary>
        private static TestActionResultList GetTestActionResultList(ArtifactResultInfo artifactInfo, TestActionList testActionList)
        {
            TestActionResultList testActionResultList =
                TestActionResultList.GetTestActionResultList(new TestActionResultList.TestActionResultForResultIdAndQuestionIdCriteria(artifactInfo.QuestionId, artifactInfo.ResultId));
            // If this is the first time an artifact is being added for this question then create testActionResult objects for all the associated testActions.
            // so that later they can be mapped to the test actions.
            if (testActionResultList.Count == 0)
            {
                // Runs only on the first artifact for a question and result. Later calls find the
                // rows saved here and skip creation.
                foreach (var testAction in testActionList)
                {
                    TestActionResult testActionResult = testActionResultList.AddNew();
                    testActionResult.ResultId = artifactInfo.ResultId;
                    testActionResult.Result = RESULT_NOT_TESTED;
                    testActionResult.TestActionId = testAction.Id;
                }
                testActionResultList.Save();
            }
            return testActionResultList;
        }

        private static HashSet<string> GetQuestionniareListForTestActionList(TestActionList testActionList)
        {
            // The HashSet removes duplicates, so a questionnaire shared by several test actions
            // appears once. One map fetch is made for each test action.
            HashSet<string> questionnaireIds = new HashSet<string>();
            foreach (var testAction in testActionList)
            {
                QuestionnaireTestActionMapList.QuestionnaireTestActionMapListForTestActionIdCriteria criteria = new QuestionnaireTestActionMapList.QuestionnaireTestActionMapListForTestActionIdCriteria();
                criteria.TestActionId = testAction.Id;
                QuestionnaireTestActionMapList questionnaireMapList = QuestionnaireTestActionMapList.GetQuestionnaireTestActionMapList(criteria);
                foreach (var questionnaireMap in questionnaireMapList)
                {
                    questionnaireIds.Add(questionnaireMap.QuestionnaireId);
                }
            }
            return questionnaireIds;
        }

        /// <summary>
        /// For each questionnaire, it gathers the ids of that questionnaire's results under
        /// resultId and creates and saves one NOT_TESTED result when none exist. Example:
        /// questionnaire A with two existing results and questionnaire B with none gives three ids,
        /// two read and one created.
        /// </summary>
        private static HashSet<Guid> GetQuestionnaireResultIds(HashSet<string> questionnaireIds, Guid resultId)
        {
            HashSet<Guid> questionnarieResultIdSet = new HashSet<Guid>();
            foreach (var questionnaireId in questionnaireIds)
            {
                QuestionnaireResultList questionnaireResultList =
                    QuestionnaireResultList.GetQuestionnaireResultList(
                    new QuestionnaireResultList.QuestionnaireResultListForCriteria()
                    { QuestionnaireId = questionnaireId, ResultId = resultId });
                if (questionnaireResultList.Count == 0)
                {
                    QuestionnaireResult questionnaireResult = questionnaireResultList.AddNew();
                    questionnaireResult.QuestionnaireId = questionnaireId;
                    questionnaireResult.Result = RESULT_NOT_TESTED;
                    questionnaireResult.ResultId = resultId;
                    // Saved before its Id is added, so the id put into the set belongs to a stored
                    // row.
                    questionnaireResultList.Save();
                    questionnarieResultIdSet.Add(questionnaireResult.Id);
                }
                else
                {
                    // Every existing result for the questionnaire and result is added, not just
                    // the first one.
                    foreach (var questionnaireResult in questionnaireResultList)
                    {
                        questionnarieResultIdSet.Add(questionnaireResult.Id);
                    }
                }
            }
            return questionnarieResultIdSet;
        }

        /// <summary>
        /// This method deletes the artifact result from DB. 
        /// </summary>
        /// <param name="artifactResultIdList"></param>
        private static void DeleteArtifactResults(List<Guid> artifactResultIdList, Guid resultId)
        {
            // Splits the fetched results by IsAttached. Results with IsAttached false are removed
            // from the list and deleted when it is saved. The ids of results with IsAttached true
            // are collected, and their question-result map rows for resultId are cleared.
            List<Guid> artifactResultIdListToDelete = new List<Guid>();
            // Only ids that match stored rows come back, so ids that are unknown or already
            // deleted are dropped quietly.
            var artifactResultList = GetArtifactResultList(artifactResultIdList);
            var artifactResultListFinalToDelete = new List<ArtifactResult>();
            // Some artifact Result were added using ChangeManager API. Don't delete them.
            foreach (var artifactResult in artifactResultList)
            {
                if (!artifactResult.IsAttached)
                {
                    artifactResultListFinalToDelete.Add(artifactResult);
                }
                else
                {
                    artifactResultIdListToDelete.Add(artifactResult.Id);
                }
            }
            // Removal happens in a second loop because removing from artifactResultList while
            // enumerating it would throw.
            foreach (var artifactResult in artifactResultListFinalToDelete)
            {
                artifactResultList.Remove(artifactResult);
            }
            // Saving the list sends deletes for the items removed above. Items left in the list
            // are saved as they are.
            artifactResultList.Save();
            // Delete em if user has removed the artifact from SMC and not saved
            // In this case there is no corresponding entry in artifactAll response
            QuestionResultArtifactResultMapList.ArtifactResultIdCriteria criteria =
                    new QuestionResultArtifactResultMapList.ArtifactResultIdCriteria(artifactResultIdListToDelete, resultId);
            QuestionResultArtifactResultMapList questionResultArtifactResultMapList =
                QuestionResultArtifactResultMapList.GetQuestionResultArtifactResultMapList(criteria);
            // Clear followed by Save deletes every map row that the criteria fetched. An empty id
            // list leads to a fetch and a save with nothing to clear.
            questionResultArtifactResultMapList.Clear();
            questionResultArtifactResultMapList.Save();
        }

        /// <summary>
        /// get the artifact result for given list of questionIds
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public static ArtifactResultList GetArtifactResultList(ArtifactResultListForQuestionIdsCriteria criteria)
        {
            // Dispatches to the DataPortal_Fetch overload that takes
            // ArtifactResultListForQuestionIdsCriteria.
            return DataPortal.Fetch<ArtifactResultList>(criteria);
        }
        protected void DataPortal_Fetch(ArtifactResultListForQuestionIdsCriteria criteria)
        {
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The stored procedure needs a result id, but this criteria carries an invitation
                // id, so the Result for that invitation is loaded first and its Id is passed on.
                ResultCriteria resultCriteria = new ResultCriteria();
                resultCriteria.InvitationId = criteria.InvitationID;
                Result result = Result.GetResult(resultCriteria);

                // All question ids travel as one XML string in a single parameter, which avoids
                // one procedure call per question.
                string xmlQuestionIds = Utils.Helper.GenerateXMLOfIDList(criteria.QuestionIds);

                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetArtifactResultListForQuestionId", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionIdXML", xmlQuestionIds).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ResultId", result.Id).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    // Loads rows through GetArtifactResultWithQuestionId, so each item also
                    // carries the question it belongs to.
                    LoadCollectionWithQuestionId(cmd);
                }
            }
        }

        /// <summary>
        /// get the artifact result list for the valid artifact result ids  in the given list
        /// </summary>
        /// <param name="artifactResultIdList"></param>
        /// <returns></returns>
        public static ArtifactResultList GetArtifactResultList(List<Guid> artifactResultIdList)
        {
            // Dispatches to the DataPortal_Fetch overload that takes a List of Guid. Save's
            // DeleteArtifactResults goes through here.
            return DataPortal.Fetch<ArtifactResultList>(artifactResultIdList);
        }
        protected void DataPortal_Fetch(List<Guid> artifactResultIdList)
        {
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // The ids are sent as one XML string, the same way as the question id list above.
                string xmlArtifactResultIds = Utils.Helper.GenerateXMLOfIDList(artifactResultIdList);
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetArtifactResultListForArtifactResultIds", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ArtifactResultIdXML", xmlArtifactResultIds).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Get artifactResult for the given artifact and question ID.
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public static ArtifactResultList GetArtifactResultList(ArtifactResultListForQuestionIdCriteria criteria)
        {
            // Rejects null criteria, and rejects empty QuestionId, ArtifactResultId or ResultId,
            // logging before it throws. Nothing reaches the database in those cases.
            if (criteria == null)
            {
                string message = "Null criteria received to get user list";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }

            if (string.IsNullOrEmpty(criteria.QuestionId) || string.IsNullOrEmpty(criteria.ArtifactResultId) || criteria.ResultId == Guid.Empty)
            {
                string message = "Parameters pass to get artifact result list are invalid ";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
            return DataPortal.Fetch<ArtifactResultList>(criteria);
        }

        protected void DataPortal_Fetch(ArtifactResultListForQuestionIdCriteria criteria)
        {
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetArtifactResultListForQuestionIdAndResultId", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionId", criteria.QuestionId).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ResultId", criteria.ResultId).DbType = DbType.Guid;
                    // The fixed DummyArtifactId string goes in as the artifact parameter, whatever
                    // the criteria holds.
                    cmd.Parameters.AddWithValue("@ArtifactId",DummyArtifactId).DbType = DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// No validation is done here. Guid.Empty is passed to the procedure as it is.
        /// </summary>
        public static ArtifactResultList GetArtifactResultList(Guid Id)
        {
            return DataPortal.Fetch<ArtifactResultList>(Id);
        }

        protected void DataPortal_Fetch(Guid Id)
        {
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetArtifactResultListForId", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", Id).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        public static ArtifactResultList GetArtifactResultList(ArtifactResultListForAssetCriteria criteria)
        {
            // Only QuestionId and AssetId are checked. The two invitation ids go to the procedure
            // even when they are empty.
            if (criteria == null)
            {
                string message = "Null criteria received to get user list";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }

            if (string.IsNullOrEmpty(criteria.QuestionId) || criteria.AssetId == Guid.Empty)
            {
                string message = "Parameters pass to get artifact result list are invalid ";
                Logger.Instance.Error(message);
                throw new Exception(message);
            }

            return DataPortal.Fetch<ArtifactResultList>(criteria);
        }

        protected void DataPortal_Fetch(ArtifactResultListForAssetCriteria criteria)
        {
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetArtifactResultListForAsset", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionId", criteria.QuestionId).DbType = DbType.String;
                    // DelegateInvitationId is bound to @InvitationId, and InvitationId is bound to
                    // @ParentInvitationId.
                    cmd.Parameters.AddWithValue("@InvitationId", criteria.DelegateInvitationId).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@AssetId", criteria.AssetId).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@ParentInvitationId", criteria.InvitationId).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    // Rows are read with GetArtifactResultWithIsAttached, so each item carries the
                    // IsAttached flag.
                    LoadCollectionWithIsAttached(cmd);
                }
            }
        }

        #endregion

        #region Factory Methods

        public static ArtifactResultList NewArtifactResultList()
        {
            // Goes through the data portal rather than the private constructor and returns an
            // empty list that allows new items.
            return DataPortal.Create<ArtifactResultList>();
        }

        public static ArtifactResultList GetArtifactResultList()
        {
            // The parameterless Fetch loads every row returned by RAM.GetArtifactResultList.
            return DataPortal.Fetch<ArtifactResultList>();
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Private, so instances come only from the factories and the data portal. List-changed
        /// events are turned off while the Allow flags are set and then restored to their earlier
        /// value.
        /// </summary>
        private ArtifactResultList()
        {
            /* Prevent direct creation */

            // show how to allow new items when using non-public constructor
            bool oldValue = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;
            this.AllowNew = true;
            this.AllowEdit = true;
            this.AllowRemove = true;
            this.RaiseListChangedEvents = oldValue;
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Target of the parameterless factory. It loads each row through the plain Fetch.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetArtifactResultList", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// The three loaders differ only in which Fetch variant, and so which ArtifactResult
        /// factory, reads each row. The reader is disposed once the loop ends.
        /// </summary>
        private void LoadCollectionWithQuestionId(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                FetchWithQuestionId(dr);
        }

        private void LoadCollectionWithIsAttached(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                FetchWithIsAttached(dr);
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dr);
        }

        /// <summary>
        /// Events are turned off during the bulk add so listeners are not notified once per row.
        /// The earlier setting is then restored rather than forced to true.
        /// </summary>
        private void FetchWithQuestionId(SafeDataReader dr)
        {
            bool oldValue = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(ArtifactResult.GetArtifactResultWithQuestionId(dr));
            }
            this.RaiseListChangedEvents = oldValue;
        }

        private void FetchWithIsAttached(SafeDataReader dr)
        {
            bool oldValue = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(ArtifactResult.GetArtifactResultWithIsAttached(dr));
            }
            this.RaiseListChangedEvents = oldValue;
        }

        private void Fetch(SafeDataReader dr)
        {
            bool oldValue = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(ArtifactResult.GetArtifactResult(dr));
            }
            this.RaiseListChangedEvents = oldValue;
        }

        protected override void DataPortal_Update()
        {
            // Child_Update runs inside this using block, so every child insert, update and delete
            // happens while the connection manager is open.
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }


        /// <summary>
        /// Static and list-free. One procedure call removes the artifact-result data tied to the
        /// invitation, without loading any objects first.
        /// </summary>
        public static void DeleteArtifactResultRelatedData(Guid invitationGuid)
        {
            using (var cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteArtifactResultRelatedData", cm.Connection))
                {

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationGUID", invitationGuid).DbType = DbType.Guid;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Import

        /// <summary>
        /// Imports the artifact results below the given element and maps them to the owning result.
        /// </summary>
        public void Import(ImportParameter importData, XElement parentElt, string resultGuid)
        {
            // Returns without changes when the artifact_results container or its artifact_result
            // elements are missing.
            XElement artifactResultsElement = importData.XMLDocumentHelper.GetElement(parentElt, "artifact_results");
            if (artifactResultsElement == null)
            {
                return;
            }
            IEnumerable<XElement> artifactResultElements = importData.XMLDocumentHelper.GetElements(artifactResultsElement, "artifact_result");
            if (artifactResultElements == null)
            {
                return;
            }
            NewArtifactResultList();

            // The local name of the parent element decides which map list is built, and the match
            // ignores case. Any name other than test_action_result, results or
            // questionnaire_result builds no map, but the items are still saved.
            string parentName = parentElt.Name.LocalName;
            List<ArtifactValueList> artifactValueLists = new List<ArtifactValueList>();
            TestActionArtifactResultMapList testActionMapList = null;
            ResultArtifactResultMapList resultMapList = null;
            QuestionnaireArtifactResultMapList questionnaireMapList = null;
            if (string.Compare(parentName, "test_action_result", true) == 0)
            {
                testActionMapList = TestActionArtifactResultMapList.NewTestActionArtifactResultMapList();
            }
            else if (string.Compare(parentName, "results", true) == 0)
            {
                resultMapList = ResultArtifactResultMapList.NewResultArtifactResultMapList();
            }
            else if (string.Compare(parentName, "questionnaire_result", true) == 0)
            {
                questionnaireMapList = QuestionnaireArtifactResultMapList.NewQuestionnaireArtifactResultMapList();
            }

            foreach (XElement artifactResultElement in artifactResultElements)
            {
                // The item is added before the artifact_ref check. An element without that
                // attribute is logged and skips the rest of its processing.
                ArtifactResult artifactResult = AddNew();
                XAttribute attribute = artifactResultElement.Attribute("artifact_ref");
                if (attribute != null)
                {
                    artifactResult.ArtifactId = attribute.Value;
                }
                else
                {
                    Logger.Instance.Error("Artifact element does not contain id");
                    continue;
                }
                attribute = artifactResultElement.Attribute("timestamp");
                if (attribute != null)
                {
                    artifactResult.Timestamp = attribute.Value;
                }
                XElement providerElement = importData.XMLDocumentHelper.GetElement(artifactResultElement, "provider");
                if (providerElement != null)
                {
                    artifactResult.Provider = providerElement.Value;
                }
                ArtifactValueList artifactValueList;
                // Builds a separate value list for each item. These are saved only after this list
                // and the map lists.
                ImportArtifactValues(importData, artifactResult, artifactResultElement, out artifactValueList);
                artifactValueLists.Add(artifactValueList);
                // ImportSumitter saves the submitter user right away, before this list is saved.
                // Its id is stored as SubmitterUserId.
                artifactResult.SubmitterUserId = ImportSumitter(importData, artifactResultElement);

                if (string.Compare(parentName, "test_action_result", true) == 0)
                {
                    TestActionArtifactResultMap testActionMap = testActionMapList.AddNew();
                    testActionMap.ArtifactResultId = artifactResult.Id;
                    // Guid.Parse throws FormatException when resultGuid is not a valid Guid, which
                    // stops the import before anything in this list is saved.
                    testActionMap.TestActionResultId = Guid.Parse(resultGuid);
                }
                else if (string.Compare(parentName, "results", true) == 0)
                {
                    ResultArtifactResultMap resultMap = resultMapList.AddNew();
                    resultMap.ResultId = Guid.Parse(resultGuid);
                    resultMap.ArtifactResultId = artifactResult.Id;
                }
                // This check is a separate if, not another else branch. Parent names are mutually
                // exclusive, so at most one map is added for each item.
                if (string.Compare(parentName, "questionnaire_result", true) == 0)
                {
                    QuestionnaireArtifactResultMap questionnaireMap = questionnaireMapList.AddNew();
                    questionnaireMap.ArtifactResultId = artifactResult.Id;
                    questionnaireMap.QuestionnaireResultId = Guid.Parse(resultGuid);
                }
            }
            // Saves in a fixed order: this list first, then the one map list that was built, then
            // each item's value list. The map rows and value rows hold the ids of these items.
            this.Save();

            if (string.Compare(parentName, "test_action_result", true) == 0)
            {
                testActionMapList.Save();
            }
            else if (string.Compare(parentName, "results", true) == 0)
            {
                resultMapList.Save();
            }
            else if (string.Compare(parentName, "questionnaire_result", true) == 0)
            {
                questionnaireMapList.Save();
            }
            foreach (ArtifactValueList artifactValueList in artifactValueLists)
            {
                artifactValueList.Save();
            }
        }

        /// <summary>
        /// Only the first form present is imported, in the order reference, binary, text. Each form
        /// sets ArtifactTypeId to 1, 2 or 3 in turn, and any later form in the same element is
        /// ignored. When none is found, the error is logged and an empty list is returned, which
        /// the caller still saves.
        /// </summary>
        private void ImportArtifactValues(ImportParameter importData, ArtifactResult artifactResult, XElement ArtifactResults, out ArtifactValueList artifactReferenceList)
        {
            artifactReferenceList = ArtifactValueList.NewArtifactValueList();
            if (ArtifactResults == null)
            {
                Logger.Instance.Error("ocil import error: artifact reference value node is null");
                return;
            }

            // A reference_artifact_value without an inner reference element does not count as
            // found, so the search goes on to the binary form.
            XElement valueElement = importData.XMLDocumentHelper.GetElement(ArtifactResults, "reference_artifact_value");
            if (valueElement != null)
            {
                XElement referenceElement = importData.XMLDocumentHelper.GetElement(valueElement, "reference");
                if (referenceElement != null)
                {
                    ArtifactValue referenceValue = artifactReferenceList.AddNew();
                    referenceValue.ArtifactResultId = artifactResult.Id;
                    referenceValue.BinaryArtifactValue = null;
                    referenceValue.ArtifactTypeId = 1;
                    XAttribute hrefAttribute = referenceElement.Attribute("href");
                    if (hrefAttribute != null)
                    {
                        referenceValue.ReferenceArtifactValue = hrefAttribute.Value;
                    }
                    return;
                }
            }

            valueElement = importData.XMLDocumentHelper.GetElement(ArtifactResults, "binary_artifact_value");
            if (valueElement != null)
            {
                ArtifactValue binaryValue = artifactReferenceList.AddNew();
                binaryValue.ArtifactResultId = artifactResult.Id;
                binaryValue.BinaryArtifactValue = null;
                binaryValue.ArtifactTypeId = 2;
                XAttribute mimeTypeAttribute = valueElement.Attribute("mime_type");
                if (mimeTypeAttribute != null)
                {
                    binaryValue.MIMEType = mimeTypeAttribute.Value;
                }
                XElement dataElement = importData.XMLDocumentHelper.GetElement(valueElement, "data");
                // The data text is encoded as UTF-8 bytes and is not decoded first; for example,
                // the text "AB" becomes the two bytes 0x41 0x42.
                if (dataElement != null && dataElement.Value != null)
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    binaryValue.BinaryArtifactValue = encoding.GetBytes(dataElement.Value);
                }
                return;
            }

            valueElement = importData.XMLDocumentHelper.GetElement(ArtifactResults, "text_artifact_value");
            if (valueElement != null)
            {
                ArtifactValue textValue = artifactReferenceList.AddNew();
                textValue.ArtifactResultId = artifactResult.Id;
                textValue.BinaryArtifactValue = null;
                textValue.ArtifactTypeId = 3;
                XAttribute mimeTypeAttribute = valueElement.Attribute("mime_type");
                if (mimeTypeAttribute != null)
                {
                    textValue.MIMEType = mimeTypeAttribute.Value;
                }
                XElement dataElement = importData.XMLDocumentHelper.GetElement(valueElement, "data");
                // Text content is stored as it is. A data element that is present but empty gives
                // an empty string, not null.
                if (dataElement != null)
                {
                    textValue.TextArtifactValue = dataElement.Value;
                }
                return;
            }

            Logger.Instance.Error("ocil import error: could not import artifact reference value");
        }

        /// <summary>
        /// Zero submitter elements save an empty UserList and return Guid.Empty. One element
        /// creates a user and returns that new user's Id. More than one throws before any user is
        /// created.
        /// </summary>
        private Guid ImportSumitter(ImportParameter importData, XElement parentElt)
        {
            IEnumerable<XElement> submitterElements = importData.XMLDocumentHelper.GetElements(parentElt, "submitter");
            Dictionary<Guid, XElement> userElements = new Dictionary<Guid, XElement>();
            if (submitterElements.Count() > 1)
            {
                throw new Exception("The element 'submitter' must occur once only. It can not be '" + submitterElements.Count().ToString() + " times'");
            }

            Guid submitterId = Guid.Empty;
            UserList userList = UserList.NewUserList();
            foreach (XElement submitterElement in submitterElements)
            {
                User user = userList.AddNew();
                // The id is taken from the new User right away, so notes and author details can be
                // keyed to it before the user is saved.
                submitterId = user.Id;
                XElement nameElement = importData.XMLDocumentHelper.GetElement(submitterElement, "name");
                if (nameElement != null)
                {
                    user.Name = nameElement.Value;
                }
                XAttribute revisionAttribute = submitterElement.Attribute("revision");
                int revision;
                // A revision that is missing or not an integer leaves the user's default Revision
                // in place.
                if (revisionAttribute != null && int.TryParse(revisionAttribute.Value, out revision))
                {
                    user.Revision = revision;
                }
                user.UserGUID = Guid.Empty;
                NotesList notesList = NotesList.NewNotesList();
                // Notes are imported under the new user id before userList.Save, so they do not
                // wait on the user row.
                notesList.Import(importData, submitterElement, user.Id.ToString());
                userElements[user.Id] = submitterElement;
            }
            userList.Save();

            // Author details are imported only after the users are saved, using the submitter
            // element stored for each new id.
            foreach (Guid userId in userElements.Keys)
            {
                UserDetailList userDetailList = UserDetailList.NewUserDetailList();
                userDetailList.ImportAuthorDetails(importData, userElements[userId], userId);
            }
            return submitterId;
        }

        #endregion

        #region ArtifactResultInfo Class

        /// <summary>
        /// Read-only criteria. Its type alone selects the question-id-list fetch, which also looks
        /// up the Result by InvitationID.
        /// </summary>
        [Serializable()]
        public class ArtifactResultListForQuestionIdsCriteria
        {
            private List<string> _questionIds;
            public List<string> QuestionIds
            {
                get { return _questionIds; }
            }
            private Guid _invitationID;
            public Guid InvitationID
            {
                get { return _invitationID; }
            }


            /// <summary>
            /// Stores the list reference it is given. Changes the caller makes to that list before
            /// the fetch runs will show up in the XML.
            /// </summary>
            public ArtifactResultListForQuestionIdsCriteria(List<string> questionIds, Guid invitationID)
            {
                _questionIds = questionIds;
                _invitationID = invitationID;
            }
        }

        [Serializable()]
        public class ArtifactResultListForQuestionIdCriteria
        {
            private string _questionId;
            public string QuestionId
            {
                get { return _questionId; }
            }
            private Guid _resultId;
            public Guid ResultId
            {
                get { return _resultId; }
            }
            private string _artifactResultId;
            public string ArtifactResultId
            {
                get { return _artifactResultId; }
            }

            /// <summary>
            /// The artifactId argument is stored as ArtifactResultId, which the factory requires to
            /// be non-empty.
            /// </summary>
            public ArtifactResultListForQuestionIdCriteria(string questionId, Guid resultId, string artifactId)
            {
                _questionId = questionId;
                _resultId = resultId;
                _artifactResultId = artifactId;
            }
        }

        [Serializable()]
        public class ArtifactResultListForAssetCriteria
        {
            private Guid _assetId;
            public Guid AssetId
            {
                get { return _assetId; }
            }
            private string _questionId;
            public string QuestionId
            {
                get { return _questionId; }
            }
            private Guid _invitationId;
            public Guid InvitationId
            {
                get { return _invitationId; }
            }
            private Guid _delegateInvitationId;
            public Guid DelegateInvitationId
            {
                get { return _delegateInvitationId; }
            }

            /// <summary>
            /// DelegateInvitationId and InvitationId go to different procedure parameters, so their
            /// argument order matters.
            /// </summary>
            public ArtifactResultListForAssetCriteria(Guid assetId, string questionId, Guid invitationId, Guid delegateInvitationId)
            {
                _assetId = assetId;
                _questionId = questionId;
                _invitationId = invitationId;
                _delegateInvitationId = delegateInvitationId;
            }
        }

        /// <summary>
        /// Mutable carrier between callers and Save. Save reads every field except the
        /// unused-on-input ArtifactResultId when empty, and writes ArtifactId and ArtifactResultId
        /// back into it.
        /// </summary>
        [Serializable()]
        public class ArtifactResultInfo
        {
            #region private Variables declaration

            private string _artifactId;
            private string _timestamp;
            private string _provider;
            private Guid _submitterUserId;
            private ArtifactTypeEnum _artifactType;
            private string _mimeType;
            private string _textArtifactValue;
            private string _referenceArtifactValue;
            private string _artifactDisplayName;
            private string _artifactInternalName;
            private Guid _resultId;
            private string _questionId;
            private Guid _artifactResultId;
            /// <summary>
            /// When true, Save skips this entry completely, with no value update and no new maps.
            /// </summary>
            private bool _isAttached;

            #endregion
            #region public Properties
            public string ArtifactId
            {
                get
                {
                    return _artifactId;
                }
                set
                {
                    _artifactId = value;
                }
            }
            public string Timestamp
            {
                get
                {
                    return _timestamp;
                }
                set
                {
                    _timestamp = value;
                }
            }
            public string Provider
            {
                get
                {
                    return _provider;
                }
                set
                {
                    _provider = value;
                }
            }
            public Guid SubmitterUserId
            {
                get
                {
                    return _submitterUserId;
                }
                set
                {
                    _submitterUserId = value;
                }
            }
            public ArtifactTypeEnum ArtifactType
            {
                get
                {
                    return _artifactType;
                }
                set
                {
                    _artifactType = value;
                }
            }
            public string MimeType
            {
                get
                {
                    return _mimeType;
                }
                set
                {
                    _mimeType = value;
                }
            }
            public string TextArtifactValue
            {
                get
                {
                    return _textArtifactValue;
                }
                set
                {
                    _textArtifactValue = value;
                }
            }
            public string ReferenceArtifactValue
            {
                get
                {
                    return _referenceArtifactValue;
                }
                set
                {
                    _referenceArtifactValue = value;
                }
            }
            public string ArtifactDisplayName
            {
                get
                {
                    return _artifactDisplayName;
                }
                set
                {
                    _artifactDisplayName = value;
                }
            }
            public string ArtifactInternalName
            {
                get
                {
                    return _artifactInternalName;
                }
                set
                {
                    _artifactInternalName = value;
                }
            }
            public Guid ResultId
            {
                get
                {
                    return _resultId;
                }
                set
                {
                    _resultId = value;
                }
            }
            public string QuestionId
            {
                get
                {
                    return _questionId;
                }
                set
                {
                    _questionId = value;
                }
            }
            public Guid ArtifactResultId
            {
                get
                {
                    return _artifactResultId;
                }
                set
                {
                    _artifactResultId = value;
                }
            }
            public bool IsAttached
            {
                get
                {
                    return _isAttached;
                }
                set
                {
                    _isAttached = value;
                }
            }

            #endregion

            #region Constructor

            public ArtifactResultInfo()
            {

            }

            #endregion
        }

        #endregion

        private enum ArtifactResultsOwner
        {
            Results,
            QuestionnaireResults,
            TestActionResults
        }
    }
}
