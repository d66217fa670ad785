/*
 * Holds the question texts of one question as an editable list of child QuestionText objects. A
 * list is either loaded through DataPortal_Fetch or built empty and filled by Import from XML.
 * DataPortal_Fetch runs a stored procedure for a question id and turns each row into an old child.
 * Saving runs DataPortal_Update, which lets the framework insert, update or delete each child in
 * turn. Import saves this list before the variable map lists it builds, because those maps carry
 * the Ids of the texts just added.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionTextList : BusinessListBase<QuestionTextList, QuestionText>
    {

        /// <summary>
        /// Removes only the first item, if there is one; an empty list is left unchanged. A removed
        /// item that was loaded from the database goes to DeletedList, so the next save can delete
        /// it.
        /// </summary>
        public void Remove()
        {
            foreach (QuestionText _QuestionText in this)
            {
                Remove(_QuestionText);
                break;
            }
        }

        /// <summary>
        /// Reports whether the list holds at least one item, by returning on the first item the
        /// loop reaches.
        /// </summary>
        public bool Contains()
        {
            foreach (QuestionText _QuestionText in this)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test, applied to the removed items that a save will still delete.
        /// </summary>
        public bool ContainsDeleted()
        {
            foreach (QuestionText _QuestionText in DeletedList)
                return true;
            return false;
        }

        #region Factory Methods
        public static QuestionTextList NewQuestionTextList()
        {
            return DataPortal.Create<QuestionTextList>();
        }

        public static QuestionTextList GetQuestionTextList()
        {
            return DataPortal.Fetch<QuestionTextList>();
        }

        /// <summary>
        /// List change events are switched off while the permission settings are made, then
        /// restored to their earlier value. Setting up the list therefore notifies no bound
        /// control.
        /// </summary>
        private QuestionTextList()
        {
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldValue;
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Adds one child per row. Events stay off during the loop so a long result set raises no
        /// ListChanged event per row, and the earlier setting is restored at the end.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(QuestionText.GetQuestionText(dr));
            }
            RaiseListChangedEvents = oldValue;
        }

        /// <summary>
        /// base.Child_Update walks the deleted items first and then the live ones. It calls each
        /// child's delete, insert or update method as that child's state requires.
        /// </summary>
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                base.Child_Update();
            }
        }

        public static QuestionTextList GetQuestionTextList(string strQuestionId)
        {
            return DataPortal.Fetch<QuestionTextList>(strQuestionId);
        }

        /// <summary>
        /// Returns the texts whose question id equals strQuestionId. The reader is consumed inside
        /// LoadCollection while the connection and command are still open.
        /// </summary>
        protected void DataPortal_Fetch(string strQuestionId)
        {
            using (SqlConnectionManager mgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionTextList", mgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(new SqlParameter("@QuestionId", strQuestionId));
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    LoadCollection(cmd);
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds one question text per question_text element, saves this list, then saves each
        /// one's variable map list; throws when all the texts put together are empty.
        /// </summary>
        internal void Import(ImportParameter importData, XElement questionElement, string questionId)
        {
            // get the text elements from the xml
            IEnumerable<XElement> textElement  = importData.XMLDocumentHelper.GetElements(questionElement, "question_text");
            // Concatenation of every text found. It stays empty when there are no question_text
            // elements or when all of them are empty, and that is the case rejected below.
            string strQuestionTextKeeper = "";
            List<QuestionTextVariableMapList> qtvLists = new List<QuestionTextVariableMapList>();
            // for each text element create a new question text and next question text variable map list
            foreach (XElement e in textElement)
            {
                // create a new question text
                QuestionText newQuestionText = this.AddNew();
                newQuestionText.Id = System.Guid.NewGuid();
                newQuestionText.QuestionId = questionId;
                newQuestionText.Text = e.Value;
                strQuestionTextKeeper += e.Value;
                newQuestionText.CreatedDate = System.DateTime.UtcNow.ToString();
                newQuestionText.ModifiedDate = System.DateTime.UtcNow.ToString();

                // create a new question text variable map
                QuestionTextVariableMapList newQTVList = QuestionTextVariableMapList.NewQuestionTextVariableMapList();

                // extract sub elements which correspond to text variable
                // for each extracted sub element, create a new QuestionTextVariableMap
                IEnumerable<XElement> subElement = importData.XMLDocumentHelper.GetElements(e, "sub");
                foreach (XElement subEle in subElement)
                {
                    QuestionTextVariableMap newQTV = newQTVList.AddNew();
                    XAttribute varRef = subEle.Attribute("var_ref");
                    if (varRef != null)
                    {
                        newQTV.QuestionTextId = newQuestionText.Id;
                        newQTV.VaiableId = varRef.Value;
                    }
                }

                // keep the newQTVList to save after the question texts
                qtvLists.Add(newQTVList);
            }
            // Thrown before anything is saved, so neither question texts nor variable maps are
            // stored.
            if (String.IsNullOrEmpty(strQuestionTextKeeper))
            {
                string strErrorMessage = String.Format("Text is not found for question identifier {0}", questionId);
                Logger.Instance.Error(strErrorMessage);
                throw new Exception(strErrorMessage);
            }
            // Texts are saved first because each map list refers to a text Id set above. Every map
            // list is then saved on its own.
            this.Save();
            foreach (QuestionTextVariableMapList qtvList in qtvLists)
            {
                qtvList.Save();
            }
        }
    }
}
