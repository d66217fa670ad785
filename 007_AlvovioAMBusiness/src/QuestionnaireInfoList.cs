/*
 * Read-only list of QuestionnaireInfo rows for a given set of questionnaire ids. The ids are
 * turned into one XML string by a helper and passed to a single stored procedure call; each
 * returned row becomes one item, and the list is closed to changes after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class QuestionnaireInfoList : ReadOnlyListBase<QuestionnaireInfoList, QuestionnaireInfo>
    {
        /// <summary>
        /// Ordinal, case-sensitive comparison on QuestionnaireId; returns false when nothing
        /// matches or the list is empty.
        /// </summary>
        public bool Contains(string questionnaireId)
        {
            foreach (var item in this)
            {
                if (item.QuestionnaireId == questionnaireId)
                {
                    return true;
                }
            }
            return false;
        }
        #region Factory Method
        /// <summary>
        /// The id list is the fetch criteria, so the data portal runs
        /// DataPortal_Fetch(List&lt;string&gt;).
        /// </summary>
        public static QuestionnaireInfoList GetQuestionnaireInfoList(List<string> questionnaireIdList)
        {
            return DataPortal.Fetch<QuestionnaireInfoList>(questionnaireIdList);
        }
        #endregion

        #region etc...

        private QuestionnaireInfoList()
            : base()
        {
            bool oldvalue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = oldvalue;
        }

        protected void DataPortal_Fetch(List<string> questionnaireIdList)
        {
            // The ids travel as one string parameter, so any number of them costs one database
            // round trip.
            string questionnaireIdListString = Utils.Helper.GenerateXMLOfIDList(questionnaireIdList);
            using (SqlConnectionManager cm = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionnaireInfoList", cm.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireIdList", questionnaireIdListString).DbType = DbType.String;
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
            // IsReadOnly is lowered so Add is accepted during the load and raised again once every
            // row is in.
            IsReadOnly = false;
            bool oldvalue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(QuestionnaireInfo.GetQuestionnaireInfo(dr));
            }
            RaiseListChangedEvents = oldvalue;
            IsReadOnly = true;
        }
        #endregion
    }
}
