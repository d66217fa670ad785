using System;
using System.Collections.Generic;
using Csla;
using Csla.Core;
using Csla.Data;
using System.ComponentModel.DataAnnotations;
using Csla.Serialization;
using System.Data.SqlClient;
using System.Data;
using System.Security.Principal;
using RAMServices;
using RAMServices.Definitions;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// List of a user's questionnaire invitations. The list type chooses both the stored procedure
    /// and the item type, either short or full.
    /// </summary>
    [Serializable()]
    public class UserInvitationQuestionaireList : BusinessListBase<UserInvitationQuestionaireList, IUserInvitationQuestinnaire>
    {

        #region   Constants

        private const string SORTBY_CREATEDATE_DESC = "CreatedDate DESC";

        #endregion

        /// <summary>
        /// Gets the questionaire list for the specified questionaire type.
        /// </summary>
        /// <param name="criteria">
        /// Dictionary containing the critera like getTouchedQuestionaire, 
        /// getDelegatedQuestionaire, getResentQuestionaire, getDueDayQuestionaire, getCompletedQuestionaire
        /// UserID the ID of the user.
        /// The number of Questionaires returned.
        /// SortColumn the column on which the fetched data should be sorted.
        /// PageSize, page size.
        /// PageNumber, page number to be fetched
        /// </param>
        /// <returns>The list of UserInvitationQuestionaire.</returns>
        public static UserInvitationQuestionaireList GetQuestionnaireList(QuestionnarireListCriteria criteria)
        {
            if (criteria == null)
            {
                // The text is passed as the parameter name, because ArgumentNullException's
                // one-argument constructor takes a parameter name.
                throw new ArgumentNullException("Criteria parameter is null");
            }
            return DataPortal.Fetch<UserInvitationQuestionaireList>(criteria);
        }
        QuestionnaireListType _listType = QuestionnaireListType.All;
        private UserInvitationQuestionaireList()
        {
            // List-changed events are switched off while the Allow flags are set and then restored
            // to their earlier value, so binding clients see no events from construction.
            var raiseListChanged = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;

            RaiseListChangedEvents = raiseListChanged;
        }
        /// <summary>
        /// Gets the dataportal to the specifed  questionnaire list.
        /// </summary>
        /// <param name="criteria">The criteria with the user SID, list type, sort column, page size, status and page number.</param>
        protected void DataPortal_Fetch(QuestionnarireListCriteria criteria)
        {
            // Every failure, including a database error, is logged and then passed on to the
            // caller as an exception.
            try
            {
                string columnList = "*";
                _listType = criteria.Type;
                // ModifyCriteriaOnQuestionnaireListType always returns true, so this fallback
                // reset never runs as written.
                if (!ModifyCriteriaOnQuestionnaireListType(criteria.Type, ref criteria))
                {
                    // if the criteria is not modified due to invalid questionnarie type set the default one
                    criteria.SortColumn = string.Empty;
                    criteria.PageSize = -1;
                    criteria.Status = QuestionnaireStatus.None;
                    criteria.PageNumber = 1;
                }
                FetchQuestionnaireListForUser(criteria.UserID, columnList, criteria.SortColumn, criteria.PageSize, criteria.Status, criteria.PageNumber);
            }
            catch (Exception e1)
            {
                Logger.Instance.Error(e1);
                throw;
            }
        }
        /// <summary>
        /// Generates a command to execute the specified stored procedure.
        /// Executes the sql command.
        /// Fetches the result
        /// </summary>
        /// <param name="cmd">The command to be executed.</param>
        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }
        /// <summary>
        /// Method to fetch the UserInvitationQuestionaires
        /// </summary>
        /// <param name="dr">The safedatareader.</param>
        private void Fetch(SafeDataReader dr)
        {
            var raiseListChanged = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            // Each row becomes a short or full item according to _listType. This switch must list
            // the same "Less" types as the procedure choice in FetchQuestionnaireListForUser, or
            // the reader columns will not match the item type.
            while (dr.Read())
            {
                switch (_listType)
                {
                    case QuestionnaireListType.NewLess:
                    case QuestionnaireListType.DelegatedLess:
                    case QuestionnaireListType.ResentLess:
                    case QuestionnaireListType.DueDateLess:
                    case QuestionnaireListType.CompletedLess:
                        Add(UserInvitationQuestionaireShort.GetQuestionnaire(dr));
                        break;
                    default:
                        Add(UserInvitationQuestionaire.GetQuestionnaire(dr));
                        break;
                }
            }
            // Events are restored only on normal exit; if reading throws, they stay off for this
            // instance.
            RaiseListChangedEvents = raiseListChanged;
        }

        /// <summary>
        /// Method to modify the criteria based on Questionnaire list type
        /// </summary>
        /// <param name="listType">closed status questionnaire like Delegated/Resent/Completed</param>
        /// <param name="criteria">criteria to be updated.</param>
        /// <returns>true if the criteria is modified; else false.</returns>
        private bool ModifyCriteriaOnQuestionnaireListType(QuestionnaireListType listType, ref QuestionnarireListCriteria criteria)
        {
            // The list type overrides any sort column or status supplied by the caller. Due-date
            // and All types keep the caller's status but sort by expiration date, with nulls last.
            switch (listType)
            {
                case QuestionnaireListType.NewLess:
                case QuestionnaireListType.NewMore:
                    criteria.SortColumn = SORTBY_CREATEDATE_DESC;
                    criteria.Status = QuestionnaireStatus.New;
                    break;

                case QuestionnaireListType.DelegatedLess:
                case QuestionnaireListType.DelegatedMore:
                    criteria.SortColumn = SORTBY_CREATEDATE_DESC;
                    criteria.Status = QuestionnaireStatus.Delegated;
                    break;

                case QuestionnaireListType.ResentLess:
                case QuestionnaireListType.ResentMore:
                    criteria.SortColumn = SORTBY_CREATEDATE_DESC;
                    criteria.Status = QuestionnaireStatus.Resent;
                    break;

                case QuestionnaireListType.DueDateLess:
                case QuestionnaireListType.DueDateMore:
                    criteria.SortColumn = QuestionnarireListCriteria.DEFUALTSORTEXPRESSION;
                    break;

                // CompletedMore and CompletedLess set the same criteria and differ only in the
                // procedure and item type chosen elsewhere.
                case QuestionnaireListType.CompletedMore:
                    criteria.SortColumn = SORTBY_CREATEDATE_DESC;
                    criteria.Status = QuestionnaireStatus.Completed;
                    break;

                case QuestionnaireListType.CompletedLess:
                    criteria.SortColumn = SORTBY_CREATEDATE_DESC;
                    criteria.Status = QuestionnaireStatus.Completed;
                    break;
                case QuestionnaireListType.All:
                    criteria.SortColumn = QuestionnarireListCriteria.DEFUALTSORTEXPRESSION;
                    break;
            }
            return true;
        }

        /// <summary>
        /// The defaults mean no limit (count -1), any status (None) and page 1.
        /// </summary>
        protected void FetchQuestionnaireListForUser(string userID, string columnList = "*", string sortColumn = "", int count = -1, QuestionnaireStatus status = QuestionnaireStatus.None, int pageNumber = 1)
        {
            string storedProcdureName = "RAM.FetchOcilInivitationsForUser";
            // Only the "Less" types switch to the short procedure; every other type, including the
            // empty More cases, keeps the full one.
            switch (_listType)
            {
                case QuestionnaireListType.NewLess:
                case QuestionnaireListType.DelegatedLess:
                case QuestionnaireListType.ResentLess:
                case QuestionnaireListType.DueDateLess:
                case QuestionnaireListType.CompletedLess:
                    storedProcdureName = "RAM.FetchShortOcilInivitationsForUser";
                    break;

                case QuestionnaireListType.DelegatedMore:
                    break;

                case QuestionnaireListType.ResentMore:
                    break;
                case QuestionnaireListType.CompletedMore:
                    
                    break;
            }
            using (SqlConnectionManager cn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cm = SQLHelper.GetCommand(storedProcdureName, cn.Connection))
                {
                    cm.CommandType = CommandType.StoredProcedure;
                    cm.Parameters.Add(new SqlParameter("@UserSID", userID));
                    // The page size is sent as @Count; -1 means all rows.
                    cm.Parameters.Add(new SqlParameter("@Count", count));
                    cm.Parameters.Add(new SqlParameter("@Status", (int)status));
                    cm.Parameters.Add(new SqlParameter("@PageNumber", pageNumber));
                    // The sort text is passed as a parameter, so the procedure must apply it
                    // itself, for example in dynamic SQL.
                    cm.Parameters.Add(new SqlParameter("@SortColumn", sortColumn));
                    DataPortalHookArgs args = new DataPortalHookArgs(cm);
                    LoadCollection(cm);
                }
            }
        }
    }
}
namespace Alvovio.AM.Business
{
    [Serializable()]
    public class QuestionnarireListCriteria
    {
        /// <summary>
        /// Sorts by ExpirationDate ascending and puts null dates last, because the CASE gives nulls
        /// 1 and dated rows 0 as the primary key.
        /// </summary>
        internal const string DEFUALTSORTEXPRESSION = "case when ExpirationDate IS NULL then 1 else 0 end, ExpirationDate ASC";

        private string _userID;
        public string UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        public QuestionnaireListType Type
        {
            get { return _questionnaireListFor; }
            set { _questionnaireListFor = value; }
        }

        public string SortColumn
        {
            get { return _sortColumn; }
            set { _sortColumn = value; }
        }



        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public QuestionnaireStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public int PageNumber
        {
            get { return _pageNo; }
            set { _pageNo = value; }
        }
        /// <summary>
        /// Defaults: expiration-date sort, no page limit (-1), any status, first page, and list
        /// type All.
        /// </summary>
        string _sortColumn = QuestionnarireListCriteria.DEFUALTSORTEXPRESSION;
        int _pageSize = -1;
        QuestionnaireStatus _status = QuestionnaireStatus.None;
        int _pageNo = 1;
        private QuestionnaireListType _questionnaireListFor = QuestionnaireListType.All;
    }
}
