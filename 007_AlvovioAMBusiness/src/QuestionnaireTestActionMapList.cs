/*
 * Holds an editable list of questionnaire-to-test-action maps. It can be loaded in full, for one
 * questionnaire, or for one test action, through three fetch overloads that share LoadCollection
 * and Fetch. The list can also be grown from XML test_action_ref elements by Import, which fills
 * new child maps and saves them. Saving goes through DataPortal_Update. That method runs the
 * admin-or-power-user check and then hands off to CSLA's Child_Update. Child_Update calls
 * Child_DeleteSelf on every removed item and Child_Insert or Child_Update on the remaining items,
 * by each item's state. Remove, Contains and ContainsDeleted are small helpers over the current
 * items and the deleted list.
 */
using System; 
using System.Collections.Generic; 
using Csla;
using System.Data.SqlClient;
using System.Data; 
using System.Security;
using System.Xml.Linq;
using Csla.Validation;
using Alvovio.Logging;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionnaireTestActionMapList : BusinessListBase<QuestionnaireTestActionMapList, QuestionnaireTestActionMap>
    {
        /// <summary>
        /// Criteria for fetching by test action ID. Unlike the other criteria classes, it has a
        /// public setter and no constructor, so the caller must set TestActionId after
        /// construction.
        /// </summary>
        [Serializable]
        public class QuestionnaireTestActionMapListForTestActionIdCriteria
        {
            private string _testActionId;
            public string TestActionId
            {
                get
                {
                    return _testActionId;
                }
                set
                {
                    _testActionId = value;
                }
            }
        }
        /// <summary>
        /// Removes only the first item, if there is one. An empty list is left unchanged. The
        /// removed item moves to DeletedList, so it is deleted in the database on the next save.
        /// </summary>
        public void Remove()
        {
            foreach (QuestionnaireTestActionMap data in this)
            {
               
                    Remove(data);
                    break;
                
            }
        }

        /// <summary>
        /// Removes only the first item whose questionnaire and test action IDs both match. The
        /// matches are case-sensitive, because the third argument to string.Compare is false, which
        /// means case is not ignored.
        /// </summary>
        public void Remove(string qnrId, string testActionId)
        {
            foreach (QuestionnaireTestActionMap data in this)
            {
                    if (string.Compare(data.QuestionnaireId, qnrId, false) == 0 &&
                        string.Compare(data.TestActionId, testActionId, false) == 0)
                    {
                        Remove(data);
                        // The loop must stop after a removal. Continuing a foreach over a
                        // collection that has just been changed would throw on the next step.
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns true when the list holds at least one item.
        /// </summary>
        public bool Contains()
        {
            foreach (QuestionnaireTestActionMap data in this)
            {

                return true;

            }

            return false;
        }

        /// <summary>
        /// Returns true when at least one removed item is waiting in DeletedList to be deleted on
        /// the next save.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (QuestionnaireTestActionMap data in this.DeletedList)
            {
                return true;
            }
            return false;
        }

        #region Factory Methods

        /// <summary>
        /// Returns an empty, editable list, with no database access shown here.
        /// </summary>
        public static QuestionnaireTestActionMapList NewQuestionnaireTestActionMapList()
        {
            return DataPortal.Create<QuestionnaireTestActionMapList>();
        }

        /// <summary>
        /// Runs the parameterless fetch, which calls the map-list procedure with no questionnaire
        /// ID.
        /// </summary>
        public static QuestionnaireTestActionMapList GetQuestionnaireTestActionMapList()
        {
            return DataPortal.Fetch<QuestionnaireTestActionMapList>();
        }



        /// <summary>
        /// Binding may add, edit and remove items, unlike the read-only section list. List-changed
        /// events are suppressed while the flags are set.
        /// </summary>
        private QuestionnaireTestActionMapList()
        {
            // require use of factory method
            bool old_raise_events = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = old_raise_events;
        }
        #endregion
        #region Data Access

        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireTestActionMapList",connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
            {
                
                Fetch(dr);
            }
        }

        /// <summary>
        /// Each row becomes a child map marked old. Events are off during the load and restored to
        /// their previous value afterwards.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool old_raise_events = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(QuestionnaireTestActionMap.GetQuestionnaireTestActionMap(dr));
            }
            RaiseListChangedEvents = old_raise_events;
        }
        
            /// <summary>
            /// All database writes for the list start here. The authorization check runs before any
            /// child is saved.
            /// </summary>
            protected override void DataPortal_Update()
            {
                ValidateHelper.AuthorizeAdminOrPowerUsers();
                using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    // CSLA's Child_Update first calls Child_DeleteSelf on every item in
                    // DeletedList. It then calls Child_Insert on new items and Child_Update on
                    // dirty ones.
                    Child_Update();
                }
        }

        /// <summary>
        /// Uses the same procedure as the parameterless fetch, but supplies a questionnaire ID.
        /// </summary>
        public static QuestionnaireTestActionMapList GetQuestionnaireTestActionMapList(string strQuestionnaireId)
        {
            return DataPortal.Fetch<QuestionnaireTestActionMapList>(strQuestionnaireId);
        }

        protected void DataPortal_Fetch(string strQuestionnaireId)
        {
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireTestActionMapList",connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // No DbType is set, so the parameter type is inferred from the string value.
                    cmd.Parameters.Add(new SqlParameter("@QuestionnaireId", strQuestionnaireId));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Each test_action_ref child of the parent element becomes a new map for the given
        /// questionnaire. When the helper returns null, nothing is added and nothing is saved.
        /// </summary>
        public void Import(ImportParameter importData, XElement parentElement, string questionnaireId)
        {
            IEnumerable<XElement> lstTestActionRefs = importData.XMLDocumentHelper.GetElements(parentElement, "test_action_ref");
            if (lstTestActionRefs != null)
            {
                foreach (XElement action in lstTestActionRefs)
                {
                    // AddNew creates the child and attaches it to this list before its fields are
                    // filled in.
                    QuestionnaireTestActionMap qnrTestActionMap = base.AddNew();
                    qnrTestActionMap.QuestionnaireId = questionnaireId;
                    qnrTestActionMap.TestActionId = action.Value;
                    // IsQuestionnaire is set only when the element's text matches the
                    // questionnaire ID pattern. Otherwise the value left by the constructor stays.
                    if (OcilHelper.IsValidOcilPattern(PatternType.QuestionnaireId, action.Value, false))
                    {
                        qnrTestActionMap.IsQuestionnaire = true;
                    }

                    XAttribute negateAttribute = action.Attribute("negate");
                    if (negateAttribute != null)
                    {
                        // The match ignores case, so "TRUE" and "True" both set Negate. Any other
                        // value clears it. A missing attribute leaves Negate untouched.
                        if (string.Compare(negateAttribute.Value, "true", true) == 0)
                        {
                            qnrTestActionMap.Negate = true;
                        }
                        else
                        {
                            qnrTestActionMap.Negate = false;
                        }
                    }
                    // Overwrites the timestamps the constructor set with the time of import.
                    qnrTestActionMap.CreatedDate = DateTime.UtcNow.ToString();
                    qnrTestActionMap.ModifiedDate = DateTime.UtcNow.ToString();
                }
                // A single save after the loop writes every imported map, along with any other
                // pending changes in the list.
                Save();
            }
        }

        #endregion

        /// <summary>
        /// Passing this criteria type routes the fetch to
        /// RAM.GetQuestionnaireTestActionMapListForTestActionId.
        /// </summary>
        public static QuestionnaireTestActionMapList GetQuestionnaireTestActionMapList(QuestionnaireTestActionMapListForTestActionIdCriteria criteria)
        {
            return DataPortal.Fetch<QuestionnaireTestActionMapList>(criteria);
        }

        protected void DataPortal_Fetch(QuestionnaireTestActionMapListForTestActionIdCriteria criteria)
        {
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireTestActionMapListForTestActionId", connMgr.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // A null TestActionId, the state of a criteria object whose setter was never
                    // called, is passed on to the procedure as given.
                    cmd.Parameters.AddWithValue("@TestActionId", criteria.TestActionId).DbType = System.Data.DbType.String;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
    }
}
