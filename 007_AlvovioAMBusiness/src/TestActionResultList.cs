/*
 * Holds an editable collection of TestActionResult children and moves it between SQL Server stored
 * procedures and the CSLA data portal. Static factories call DataPortal.Create or
 * DataPortal.Fetch, and CSLA routes each Fetch to the DataPortal_Fetch overload whose parameter
 * matches the criteria type. Every fetch overload runs one stored procedure and hands the command
 * to LoadCollection, which reads the rows through Fetch. Saving goes through DataPortal_Update and
 * the child data portal. Import builds results from an XML result element and saves them, then
 * passes the elements that carry artifact results to ArtifactResultList, so artifact rows are
 * written after the test action results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Data;
using Alvovio.Logging;


namespace Alvovio.AM.Business
{
    /// <summary>
    /// Marked serializable so the list and its items can travel across the data portal.
    /// </summary>
    [Serializable()]
    public class TestActionResultList : BusinessListBase<TestActionResultList, TestActionResult>
    {
        #region Find
        /// <summary>
        /// Removes a <see cref="TestActionResult"/> item from the collection.
        /// </summary>
        /// <param name="id">The Id of the item to be removed.</param>
        public void Remove(Guid id)
        {
            // Linear scan over live items. Only the first item with a matching Id is removed, and
            // an Id that is not present leaves the list unchanged.
            foreach (TestActionResult testActionResult in this)
            {
                if (testActionResult.Id == id)
                {
                    // Removing inside the foreach changes the collection, so the loop must stop at
                    // once. The break keeps the enumerator from advancing over the modified list,
                    // which would throw.
                    Remove(testActionResult);
                    break;
                }
            }
        }

        /// <summary>
        /// Determines whether a <see cref="TestActionResult"/> item is in the collection.
        /// </summary>
        /// <param name="id">The Id of the item to search for.</param>
        /// <returns><c>true</c> if the TestActionResult is a collection item; otherwise, <c>false</c>.</returns>
        public bool Contains(Guid id)
        {
            // Checks live items only. Items already removed sit in DeletedList and are not found
            // here; ContainsDeleted covers those.
            foreach (TestActionResult testActionResult in this)
                if (testActionResult.Id == id)
                    return true;
            return false;
        }

        /// <summary>
        /// Determines whether a <see cref="TestActionResult"/> item is in the collection's DeletedList.
        /// </summary>
        /// <param name="id">The Id of the item to search for.</param>
        /// <returns><c>true</c> if the TestActionResult is a collection item; otherwise, <c>false</c>.</returns>
        public bool ContainsDeleted(Guid id)
        {
            // CSLA keeps removed items in DeletedList until the next save deletes them from the
            // database. This lets a caller tell whether an Id is waiting to be deleted.
            foreach (TestActionResult testActionResult in DeletedList)
                if (testActionResult.Id == id)
                    return true;
            return false;
        }
        #endregion

        #region Factory Methods
        /// <summary>
        /// Factory method. Creates a new <see cref="TestActionResultList"/> collection.
        /// </summary>
        /// <returns>A reference to the created <see cref="TestActionResultList"/> collection.</returns>
        public static TestActionResultList NewTestActionResultList()
        {
            // Returns an empty list. Import uses this to collect new items before saving them.
            return DataPortal.Create<TestActionResultList>();
        }

        /// <summary>
        /// Factory method. Loads a <see cref="TestActionResultList"/> collection.
        /// </summary>
        /// <returns>A reference to the fetched <see cref="TestActionResultList"/> collection.</returns>
        public static TestActionResultList GetTestActionResultList()
        {
            // Without criteria this reaches the parameterless DataPortal_Fetch, which loads every
            // row that RAM.GetTestActionResultList returns.
            return DataPortal.Fetch<TestActionResultList>();
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Events are switched off while the Allow flags are set, so bound consumers get no change
        /// notifications for this setup. The earlier setting is put back afterwards rather than
        /// forced to true.
        /// </summary>
        private TestActionResultList()
        {
            // Internal constructor prevents direct creation.
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldValue;        // restore RaiseListChangedEvents after processing
        }

        #endregion

        #region Data Access
        /// <summary>
        /// Loads all <see cref="TestActionResultList"/> collection items.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            // The command runs on connectionManager.Connection, so every row has to be read before
            // this using block ends.
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestActionResultList", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);


                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            // SafeDataReader turns database nulls into default values for its typed getters. The
            // using block closes the reader once Fetch has consumed every row.
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                Fetch(dr);
        }

        private void Fetch(SafeDataReader dr)
        {
            // load the parent list from teh db
            bool oldValue = RaiseListChangedEvents;
            // Suppressing list-changed events while adding means bound consumers are not notified
            // once per row. For 50 rows that is 50 skipped notifications, and the earlier setting
            // comes back after the last row.
            RaiseListChangedEvents = false;
            while (dr.Read())
                Add(TestActionResult.GetTestActionResult(dr));
            RaiseListChangedEvents = oldValue;
        }
        /// <summary>
        /// Called when updating the collection to its data store.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Update()
        {
            // RunLocal keeps this on the calling side instead of sending it to a remote data
            // portal server. Child_Update first processes the items in DeletedList, then the
            // remaining new and changed items, through their own Child_ methods.
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {


                Child_Update();

            }

        }


        /// <summary>
        /// Static and outside the data portal. It runs RAM.DeleteTestActionResultRelatedData
        /// directly for one invitation and leaves any list already in memory as it was.
        /// </summary>
        public static void DeleteTestActionResultRelatedData(Guid invitationGuid)
        {
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteTestActionResultRelatedData", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // DbType.Guid makes the invitation Guid reach the procedure as a
                    // uniqueidentifier.
                    cmd.Parameters.AddWithValue("@InvitationGUID", invitationGuid).DbType = DbType.Guid;
                    cmd.ExecuteNonQuery();
                }

            }
        }

        /// <summary>
        /// Pairs a new test action result's Id with the XML element it came from, so the artifact
        /// import can run after the whole list has been saved.
        /// </summary>
        internal class TAResultMapData
        {
            public Guid testActionResultID;
            public XElement testActionElt;
        }


        public void Import(ImportParameter importData, XElement resultElt, Result result, Guid invitationGuid)
        {
            // If 'test_action_results' or its 'test_action_result' children are missing, the
            // import ends quietly, before any list is created or anything is deleted.
            XElement testActionResults = importData.XMLDocumentHelper.GetElement(resultElt, "test_action_results");
            if (testActionResults == null) return;
            IEnumerable<XElement> testActionResultEles = importData.XMLDocumentHelper.GetElements(testActionResults, "test_action_result");
            if (testActionResultEles == null) return;

            List<TAResultMapData> taResultMapList = new List<TAResultMapData>();
            // Items go into a fresh list rather than into this instance, so the list Import is
            // called on does not change.
            TestActionResultList testActionResultList = TestActionResultList.NewTestActionResultList();
            TestActionResult testActionResult;
            XElement artifactResults;
            TAResultMapData taResultMapData;

            foreach (XElement testActionResultEle in testActionResultEles)
            {
                // AddNew creates a child and appends it. Its Id is read below, before Save runs,
                // and that value is what the artifact import later receives.
                testActionResult = testActionResultList.AddNew();
                testActionResult.TestActionId = OcilHelper.GetAttributeValue(testActionResultEle, "test_action_ref", true);
                testActionResult.Result = OcilHelper.GetAttributeValue(testActionResultEle, "result", true);
                // Every imported item gets the same ResultId, which ties all of them to the one
                // Result passed in.
                testActionResult.ResultId = result.Id;

                artifactResults = importData.XMLDocumentHelper.GetElement(testActionResultEle, "artifact_results");
                // Only elements that contain 'artifact_results' are queued for the artifact
                // import; the others are still saved but log a warning. For example, with three
                // elements of which two carry artifact results, three rows are saved, two map
                // entries are kept and one warning is logged.
                if (artifactResults != null)
                {
                    taResultMapData = new TAResultMapData();
                    taResultMapData.testActionResultID = testActionResult.Id;
                    taResultMapData.testActionElt = testActionResultEle;
                    taResultMapList.Add(taResultMapData);
                }
                else
                {
                    Logger.Instance.Warning("ocil import warning: 'artifact_results' xml element is null");
                }
            }
            // Saving here, before the artifact step, stores every test action result row before
            // any artifact result that names one of their Ids is imported.
            testActionResultList.Save();
            ArtifactResultList artifactResultList;
            //if re-import, delete all related db records
            if (taResultMapList.Count > 0)
                ArtifactResultList.DeleteArtifactResultRelatedData(invitationGuid);
            // The invitation-wide delete runs once, and only when at least one element had
            // artifact results. With none, the existing artifact data is left alone and this loop
            // does nothing.
            foreach (TAResultMapData taResultMap in taResultMapList)
            {
                // A fresh ArtifactResultList is made for each test action result, and the Id is
                // passed as a string.
                artifactResultList = ArtifactResultList.NewArtifactResultList();
                artifactResultList.Import(importData, taResultMap.testActionElt, taResultMap.testActionResultID.ToString());
            }
        }
        #endregion

        #region TestActionResultForResultIdAndQuestionIdCriteria
        /// <summary>
        /// Serializable so the criteria can cross the data portal. Both values are set only by the
        /// constructor and are read-only after that.
        /// </summary>
        [Serializable]
        public class TestActionResultForResultIdAndQuestionIdCriteria
        {
            private string _questionId;
            public string QuestionId
            {
                get
                {
                    return _questionId;
                }
            }

            private Guid _resultId;
            public Guid ResultId
            {
                get
                {
                    return _resultId;
                }
            }

            public TestActionResultForResultIdAndQuestionIdCriteria(string questionId, Guid resultId)
            {
                _questionId = questionId;
                _resultId = resultId;
            }
        }
        
        /// <summary>
        /// DataPortal.Fetch picks the DataPortal_Fetch overload by the criteria's type, so this
        /// reaches the question-and-result fetch below.
        /// </summary>
        public static TestActionResultList GetTestActionResultList(TestActionResultForResultIdAndQuestionIdCriteria criteria)
        {
            return DataPortal.Fetch<TestActionResultList>(criteria);
        }

        /// <summary>
        /// RunLocal keeps this fetch on the calling side. The authorization call runs before any
        /// connection is opened, so if it throws, no query is made.
        /// </summary>
        [RunLocal]
        protected void DataPortal_Fetch(TestActionResultForResultIdAndQuestionIdCriteria criteria)
        {
            //Authorization 
            ValidateHelper.AuthorizeQuestionnaireResultUsers(criteria.ResultId);

            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestActionResultForResultIdAndQuestionId", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Stored procedure parameters are matched by name, so the order here
                    // (ResultId, then QuestionId) need not match the other criteria fetch.
                    cmd.Parameters.AddWithValue("@ResultId", criteria.ResultId).DbType = System.Data.DbType.Guid;
                    cmd.Parameters.AddWithValue("@QuestionId", criteria.QuestionId).DbType = System.Data.DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);


                }
            }
        }
        #endregion




        #region TestActionResultForTestActionAndResultIdCriteria
        /// <summary>
        /// Same shape as the other criteria class: serializable and unchanged after construction.
        /// It holds the test action Id as a string and the result Id as a Guid.
        /// </summary>
        [Serializable]
        public class TestActionResultForTestActionAndResultIdCriteria
        {
            private string _testActionId;
            public string TestActionId
            {
                get
                {
                    return _testActionId;
                }
            }

            private Guid _resultId;
            public Guid ResultId
            {
                get
                {
                    return _resultId;
                }
            }

            public TestActionResultForTestActionAndResultIdCriteria(string testActionId, Guid resultId)
            {
                _testActionId = testActionId;
                _resultId = resultId;
            }
        }

        /// <summary>
        /// Dispatches to the test-action-and-result fetch below, chosen by the criteria's type.
        /// </summary>
        public static TestActionResultList GetTestActionResultList(TestActionResultForTestActionAndResultIdCriteria criteria)
        {
            return DataPortal.Fetch<TestActionResultList>(criteria);
        }

        /// <summary>
        /// Runs RAM.GetTestActionResultForTestActionAndResultId with the two criteria values and
        /// loads the matching rows through the shared LoadCollection and Fetch path.
        /// </summary>
        protected void DataPortal_Fetch(TestActionResultForTestActionAndResultIdCriteria criteria)
        {
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestActionResultForTestActionAndResultId", connectionManager.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@TestActionId", criteria.TestActionId).DbType = System.Data.DbType.String;
                    cmd.Parameters.AddWithValue("@ResultId", criteria.ResultId).DbType = System.Data.DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);


                }
            }
        }
        #endregion
    }
}
