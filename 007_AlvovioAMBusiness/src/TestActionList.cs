/*
 * Manages a list of TestAction children. The data portal loads them unfiltered, by question id or
 * by questionnaire id, each path ending in LoadCollection and Fetch, and saves them as a batch.
 * Import walks the test action elements of an XML document and adds one TestAction per element
 * with its attributes, title, notes and type. It then saves the list and afterwards imports each
 * element's conditions against its saved test action. GetTestActionType and GetTestActionName
 * convert between element names and OcilTypes values.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
using System.Xml.Linq;
using System.ServiceModel;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class TestActionList
        : BusinessListBase<TestActionList, TestAction>
    {

        
        /// <summary>
        /// Removes only the first item whose Id equals the given id, compared case-sensitively, and
        /// does nothing when none match. The break ends the loop before enumeration continues over
        /// the changed list.
        /// </summary>
        public void Remove(string id)
        {
            foreach (TestAction item in this)
            {
                if (item.Id == id)
                {
                    Remove(item);
                    break;
                }
            }
        }

        
        /// <summary>
        /// A linear, case-sensitive search on Id, so the cost grows with the list length.
        /// </summary>
        public bool Contains(string id)
        {
            foreach (TestAction item in this)
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        
        /// <summary>
        /// Searches DeletedList, which holds items removed from the list and still waiting to be
        /// deleted on save.
        /// </summary>
        public bool ContainsDeleted(string id)
        {
            foreach (TestAction item in DeletedList)
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }



        #region Factory Methods

        public static TestActionList NewTestActionList()
        {
            return DataPortal.Create<TestActionList>();
        }

        
        public static TestActionList GetTestActionList()
        {
            return DataPortal.Fetch<TestActionList>();
        }

        
        protected void DataPortal_Fetch()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestActionList", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    var args = new DataPortalHookArgs(cmd);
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
        /// Change events are muted while each row becomes a child through TestAction.GetTestAction,
        /// and the earlier setting is restored afterwards.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(TestAction.GetTestAction(dr));
            }
            RaiseListChangedEvents = rlce;
        }
        #endregion

        #region DataPortal Methods

        protected override void DataPortal_Update()
        {
            // The authorization call runs before the connection manager opens. The base
            // Child_Update then saves deleted items first and active children after.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                base.Child_Update();
            }
        }


        /// <summary>
        /// Private, so instances come from the data portal. The flags are changed with events muted
        /// and the earlier setting restored.
        /// </summary>
        private TestActionList()
        {
            // Prevent direct creation
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }
        #endregion

        //New Methods
        #region Import XHQ/OCIL File methods

        public void Import(ImportParameter importData)
        {
            XElement tasElements = importData.XMLDocumentHelper.GetElement("test_actions");

            // If the document has no test_actions element, the method returns before anything is
            // added or saved.
            if (tasElements == null)
            {
                return;
            }

            // Pairs each new TestAction with its XML child elements, so the conditions can be
            // imported after the save.
            List<TempTestActionElementMap> tempActionMapList = new List<TempTestActionElementMap>();
            var testActionElements = tasElements.Elements();
            foreach (var taEle in testActionElements)
            {
                OcilTypes taType = GetTestActionType(taEle);
                // AddNew both creates the child and appends it to this list, so the later Save
                // includes it.
                TestAction taItem = this.AddNew();
                taItem.OcilId = importData.OcilId;
                // Attribute returns null when the attribute is missing, so a missing id here or
                // question_ref below makes .Value throw. The import then stops before Save.
                taItem.Id = taEle.Attribute("id").Value;
                XAttribute revisionAttr = taEle.Attribute("revision");
                // With no revision attribute, Revision is 0. The value "3" gives 3. The value
                // "abc" fails TryParse, and Revision keeps TestAction's own default.
                int revision = 0;
                if (revisionAttr != null)
                {
                    if (Int32.TryParse(revisionAttr.Value, out revision))
                    {
                        taItem.Revision = revision;
                    }
                }
                else
                {
                    taItem.Revision = revision;
                }
                taItem.QuestionId = taEle.Attribute("question_ref").Value;

                XElement taTitle = importData.XMLDocumentHelper.GetElement(taEle, "title");
                if (taTitle != null)
                {
                    taItem.Title = taTitle.Value;
                    // xml:lang is read through XNamespace.Xml, and TitleLang stays null when the
                    // attribute is absent.
                    XAttribute lTitle = taTitle.Attribute(XNamespace.Xml + "lang");
                    taItem.TitleLang = lTitle != null ? lTitle.Value : null;
                }

                NotesList taNotesList = NotesList.NewNotesList();
                // Notes are imported from this element and keyed by the test action's id, which is
                // already set above.
                taNotesList.Import(importData, taEle, taItem.Id);

                IEnumerable<XElement> taSubElements = taEle.Elements();
                TempTestActionElementMap tempTARpt = new TempTestActionElementMap();
                tempTARpt.ta = taItem;
                tempTARpt.elt = taSubElements;

                tempActionMapList.Add(tempTARpt);
                // TypeId is set only for recognized element names; for Unknown it keeps its
                // default.
                if (OcilTypes.Unknown != taType)
                {
                    taItem.TypeId = (byte)taType;
                }
            }

            // All added test actions are written in one save before any condition is imported.
            this.Save();


            // Each element's children are handed to ConditionList.Import along with the test
            // action built from that element.
            foreach (TempTestActionElementMap element in tempActionMapList)
            {
                ConditionList conditionList = ConditionList.NewConditionList();
                conditionList.Import(importData, element.elt, element.ta);
            }

            tempActionMapList.Clear();

        }

        /// <summary>
        /// Matches the local name only, so the namespace is ignored, and the comparison ignores
        /// case. "Boolean_Question_Test_Action" gives Boolean, while any other name gives Unknown.
        /// </summary>
        private OcilTypes GetTestActionType(XElement testAction)
        {
            OcilTypes otType = OcilTypes.Unknown;
            if (string.Compare(testAction.Name.LocalName, "boolean_question_test_action", true) == 0)
            {
                otType = OcilTypes.Boolean;
            }
            else if (string.Compare(testAction.Name.LocalName, "numeric_question_test_action", true) == 0)
            {
                otType = OcilTypes.Numeric;
            }
            else if (string.Compare(testAction.Name.LocalName, "choice_question_test_action", true) == 0)
            {
                otType = OcilTypes.Choice;
            }

            else if (string.Compare(testAction.Name.LocalName, "string_question_test_action", true) == 0)
            {
                otType = OcilTypes.String;
            }

            return otType;
        }

        /// <summary>
        /// The inverse of GetTestActionType, returning lowercase names. Unknown, or any other
        /// value, gives an empty string. The name returned for Choice maps back to Choice.
        /// </summary>
        public String GetTestActionName(OcilTypes taType)
        {
            String TestActionName = "";

            if (OcilTypes.Boolean == taType)
            {
                TestActionName = "boolean_question_test_action";
            }
            else if (OcilTypes.Numeric == taType)
            {
                TestActionName = "numeric_question_test_action";
            }
            else if (OcilTypes.Choice == taType)
            {
                TestActionName = "choice_question_test_action";
            }
            else if (OcilTypes.String == taType)
            {
                TestActionName = "string_question_test_action";
            }

            return TestActionName;
        }
        #endregion

        //New methods
        #region fetch criteria
        [Serializable()]
        public class TestActionForQuestionIdCriteria
        {
            /// <summary>
            /// A settable question id with a parameterless constructor. The class is serializable
            /// so the criteria can cross the data portal.
            /// </summary>
            private string _questionId;

            public string QuestionId
            {
                get { return _questionId; }
                set { _questionId = value; }
            }
            public TestActionForQuestionIdCriteria() { }
        }
        #endregion

        /// <summary>
        /// Passing this criteria type makes the data portal choose the matching DataPortal_Fetch
        /// overload.
        /// </summary>
        public static TestActionList GetTestActionList(TestActionForQuestionIdCriteria criteria)
        {
            return DataPortal.Fetch<TestActionList>(criteria);
        }

        protected void DataPortal_Fetch(TestActionForQuestionIdCriteria criteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestActionForQuestionId", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The question id is the only parameter and is sent typed as String.
                    cmd.Parameters.AddWithValue("@QuestionId", criteria.QuestionId).DbType = System.Data.DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        public static TestActionList GetTestActionListOnQnrId(string qnrId)
        {
            // A bare string argument sends the data portal to the string overload below, which
            // treats it as a questionnaire id.
            return DataPortal.Fetch<TestActionList>(qnrId);
        }

        protected void DataPortal_Fetch(string qnrId)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetTestActionListOnQnrId", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The id is sent as @QuestionnaireId, typed as String.
                    cmd.Parameters.AddWithValue("@QuestionnaireId", qnrId).DbType = System.Data.DbType.String;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }
    }
}
