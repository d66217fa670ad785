/*
 * Editable list of QuestionnaireResult children with fetch, save and delete routines, plus an XML
 * import. Import reads the questionnaire_result elements under a result element, saves them as new
 * rows in one list, clears the invitation's old artifact result data, and then imports the
 * artifact results of each questionnaire result with that result's Id as their parent. A static
 * method deletes all questionnaire result data for an invitation, and a criteria class selects
 * results by questionnaire id and result id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;
using Alvovio.AM.Util;
using Alvovio.Logging;

using Csla;
using Csla.Data;


namespace Alvovio.AM.Business
{
    [Serializable]

    public class QuestionnaireResultList : BusinessListBase<QuestionnaireResultList, QuestionnaireResult>
    {
        /// <summary>
        /// Removes the first item whose Id matches and stops; an unknown id changes nothing.
        /// </summary>
        public void Remove(Guid id)
        {
            foreach (var item in this)
            {
                if (item.Id == id)
                {
                    Remove(item);
                    break;
                }
            }
        }

        public bool Contains(Guid id)
        {
            foreach (var item in this)
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks in DeletedList, where removed items wait until the next save deletes them.
        /// </summary>
        public bool ContainsDeleted(Guid id)
        {
            foreach (var item in DeletedList)
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }


        #region Factory Method

        /// <summary>
        /// DataPortal.Create gives an empty list with adding, editing and removing allowed.
        /// </summary>
        public static QuestionnaireResultList NewQuestionnaireResultList()
        {
            return DataPortal.Create<QuestionnaireResultList>();
        }

        public static QuestionnaireResultList GetQuestionnaireResultList()
        {
            return DataPortal.Fetch<QuestionnaireResultList>();
        }

        #endregion

        #region etc...

        private QuestionnaireResultList()
            : base()
        {
            bool oldvalue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = oldvalue;
        }

        protected void DataPortal_Fetch()
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireResultList", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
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

        private void Fetch(SafeDataReader dr)
        {
            bool oldvalue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(QuestionnaireResult.GetQuestionnaireResult(dr));
            }
            RaiseListChangedEvents = oldvalue;
        }

        [RunLocal]
        protected override void DataPortal_Update()
        {
            // Child_Update runs the pending deletes first and then inserts or updates each
            // remaining item while this connection manager is in scope.
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                Child_Update();
            }
        }
        #endregion

        /// <summary>
        /// Delete the questionnaire result related data of the given invitation
        /// </summary>
        /// <param name="invitationGUID"></param>
        public static void DeleteQuestionnaireResultRelatedData(Guid invitationGUID)
        {
            // Static, so it needs no list instance; it runs one stored procedure for the
            // invitation and reads no result.
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionnaireResultRelatedData", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationGUID", invitationGUID).DbType = DbType.Guid;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Pairs the Id of a questionnaire result with its XML element, so its artifact results can
        /// be imported once the results are saved.
        /// </summary>
        internal class QnrResultMapData
        {
            public Guid qnrResultID;
            public XElement qnrElt;
            public QnrResultMapData()
            { }
        }

        public void Import(ImportParameter importData, XElement resultElt, Result result, Guid invitationGuid)
        {
            //Check to see if this result has any questionnaire results
            XElement qnrResultsElt = importData.XMLDocumentHelper.GetElement(resultElt, "questionnaire_results");
            // A missing questionnaire_results or questionnaire_result element ends the import with
            // nothing written.
            if (qnrResultsElt == null) return;
            IEnumerable<XElement> qnrResultElts = importData.XMLDocumentHelper.GetElements(qnrResultsElt, "questionnaire_result");
            if (qnrResultElts == null) return;

            //Collection qnr result ids - for later artifact results import
            List<QnrResultMapData> qnrEltList = new List<QnrResultMapData>();

            //First import all the questionnaire results
            QuestionnaireResultList qnrResultList = NewQuestionnaireResultList();
            foreach (XElement qnrResultElt in qnrResultElts)
            {
                // The results go into a new list, not into this one, so this instance is left
                // unchanged by the import. The Id of each new child is read below before Save, so
                // the value it holds at creation is the one handed to its artifact results.
                QuestionnaireResult qnrResultObj = qnrResultList.AddNew();
                qnrResultObj.QuestionnaireId = OcilHelper.GetAttributeValue(qnrResultElt, "questionnaire_ref", true);
                qnrResultObj.Result = OcilHelper.GetAttributeValue(qnrResultElt, "result", true);
                qnrResultObj.ResultId = result.Id;

                //Artifact results are only imported for questionnaire results that contain an artifact_results xml element
                XElement artifactResultsElt = importData.XMLDocumentHelper.GetElement(qnrResultElt, "artifact_results");
                // A questionnaire result without artifact_results is still saved, but only a
                // warning is logged and no artifact import is queued for it.
                if (artifactResultsElt != null)
                {
                    QnrResultMapData idAndElt = new QnrResultMapData();
                    idAndElt.qnrResultID = qnrResultObj.Id;
                    idAndElt.qnrElt = qnrResultElt;
                    qnrEltList.Add(idAndElt);
                }
                else
                {
                    Logger.Instance.Warning("ocil import warning: 'artifact_results' xml element is null");
                }
            }
            // Saving here, before any artifact result is imported, means the parent rows exist
            // when the artifact results refer to them.
            qnrResultList.Save();

            // Runs once for the invitation, before any artifact results are imported.
            if (qnrEltList.Count > 0)
                ArtifactResultList.DeleteArtifactResultRelatedData(invitationGuid); //Allow to delete old data 

            foreach (QnrResultMapData item in qnrEltList)
            {

                // A fresh ArtifactResultList is made per questionnaire result, so each one's
                // artifacts are imported separately, with the parent id passed as a string.
                ArtifactResultList artifactResultList = ArtifactResultList.NewArtifactResultList();
                //Send over the questionnaire result id as the artifact's parent parameter
                artifactResultList.Import(importData, item.qnrElt, item.qnrResultID.ToString());                
            }
        }

        /// <summary>
        /// Serializable criteria whose type selects the DataPortal_Fetch overload below; both
        /// values are settable and default to null and Guid.Empty.
        /// </summary>
        [Serializable]
        public class QuestionnaireResultListForCriteria
        {
            public QuestionnaireResultListForCriteria()
            {}
            private string _questionnaireId;
            private System.Guid _resultId;
            public string QuestionnaireId
            {
                get { return _questionnaireId; }
                set { _questionnaireId = value; }
            }
            public System.Guid ResultId
            {
                get { return _resultId; }
                set { _resultId = value; }
            }
            

        }
        /// <summary>
        /// Fetches the results for one questionnaire id and one result id through the criteria
        /// object.
        /// </summary>
        public static QuestionnaireResultList GetQuestionnaireResultList(QuestionnaireResultListForCriteria criteria)
        {
            return DataPortal.Fetch<QuestionnaireResultList>(criteria);
        }

        [RunLocal]
        protected void DataPortal_Fetch(QuestionnaireResultListForCriteria criteria)
        {
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireResultListForQuestionnaireAndResultId", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireId", criteria.QuestionnaireId).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ResultId", criteria.ResultId).DbType = DbType.Guid;
                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }


    }
}
