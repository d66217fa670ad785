/*
 * Loads one page of admin questionnaire rows through the CSLA data portal. The static factory
 * packs paging, filter, sort and list type into a criteria object. DataPortal_Fetch then opens a
 * connection and a command, SetAssesmentListCommand points the command at a stored procedure, and
 * LoadCollection runs the reader and hands it to Fetch. Fetch adds one AdminQuestionnaire per row
 * and records the total match count, and the list is editable only while Fetch fills it.
 */
using System;
using System.Linq;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AdminQuestionnaireList : ReadOnlyListBase<AdminQuestionnaireList, AdminQuestionnaire>
    {
        #region gettter and setters

        /// <summary>
        /// Total number of matching rows across all pages, read from the first result row that
        /// carries a positive TotalRows value. It stays 0 when the column is absent or no row is
        /// returned.
        /// </summary>
        public int TotalRows { get; private set; }
        #endregion
    
        #region public { methods }

        /// <summary>
        /// Gets the admin questionnaired list.
        /// </summary>
        /// <param name="filterCondition">The filter condition.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static AdminQuestionnaireList GetAdminQuestionnairedList(
            string filterCondition = null,
            string orderBy = null,
            int pageNumber = 0,
            int pageSize = 20,
            AdminQuestionnaireListType type = AdminQuestionnaireListType.AllWithActiveAssessments)
        {
            // DataPortal.Fetch runs DataPortal_Fetch with this criteria object. The factory's
            // default page size is 20, unlike the criteria constructor's default of 0.
            return DataPortal.Fetch<AdminQuestionnaireList>(
                new AdminQuestoinnaireListCriteria(type, filterCondition, orderBy, pageNumber, pageSize));
        }
        #endregion

        #region Constructors

		private AdminQuestionnaireList() { }
        #endregion

        #region Csla DataPortal implementations

        protected void DataPortal_Fetch(AdminQuestoinnaireListCriteria criteria)
        {
            // The connection manager and the command are both disposed when loading ends, so the
            // reader has to be fully consumed inside LoadCollection.
            using (SqlConnectionManager connection = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (System.Data.SqlClient.SqlCommand cmd = SQLHelper.GetCommand())
                {
                    cmd.Connection = connection.Connection;
                    this.SetAssesmentListCommand(cmd, criteria);
                    var args = new DataPortalHookArgs(cmd);
                    this.LoadCollection(cmd);
                }
            }
        }

        private void SetAssesmentListCommand(
            System.Data.SqlClient.SqlCommand cmd,
            AdminQuestoinnaireListCriteria criteria)
        {
            // All three list types share one stored procedure, which receives the type as an int.
            // Any other enum value is logged and raises an exception before the command runs.
            switch (criteria.AdminQuestionnaireListType)
            {
                case AdminQuestionnaireListType.AllWithActiveAssessments:
                case AdminQuestionnaireListType.PublishedQuestionnaires:
                case AdminQuestionnaireListType.DraftQuestionnaires:
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetDocumentsAsAdminQuestionnaireList]";
                    // A null or empty filter or sort string is sent as DBNull rather than as an
                    // empty string.
                    cmd.Parameters.AddWithValue(
                        "@FilterCondition",
                        !string.IsNullOrEmpty(criteria.FilterCondition) ? (object)criteria.FilterCondition : DBNull.Value).DbType = System.Data.DbType.String;

                    cmd.Parameters.AddWithValue(
                        "@OrderBy",
                        !string.IsNullOrEmpty(criteria.OrderBy) ? (object)criteria.OrderBy : DBNull.Value).DbType = System.Data.DbType.String;

                    cmd.Parameters.AddWithValue(
                        "@PageNumber",
                        criteria.PageNumber).DbType = System.Data.DbType.Int32;

                    cmd.Parameters.AddWithValue(
                        "@PageSize",
                        criteria.PageSize).DbType = System.Data.DbType.Int32;

                    cmd.Parameters.AddWithValue(
                        "@AdminQuestionnaireListType",
                        criteria.AdminQuestionnaireListType).DbType = System.Data.DbType.Int32;

                    break;
                default:
                    string errorMessage = "Invalid criteria received for assement list";
                    Logger.Instance.Error(errorMessage);
                    throw new Exception(errorMessage);
            }
        }
        private void LoadCollection(System.Data.SqlClient.SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                this.Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // Allow the collection to be edited while it is loaded.
            this.IsReadOnly = false;
            var oldState = this.RaiseListChangedEvents;
            this.RaiseListChangedEvents = false;
            this.TotalRows = 0;
            while (dr.Read())
            {
                // The total is taken from the first row, and the check repeats on later rows only
                // while the stored value is still zero or less. For example, a query matching 45
                // rows with page size 20 returns 20 rows that each carry 45, so TotalRows becomes
                // 45 on row one and is not read again.
                if (this.TotalRows <= 0)
                {
                    try
                    {
                        // A result set without a TotalRows column makes this lookup throw
                        // IndexOutOfRangeException. The rows still load and the total stays 0.
                        this.TotalRows = dr.GetInt32("TotalRows");
                    }
                    catch (IndexOutOfRangeException)
                    {
                        Logger.Instance.Verbose("Unable to get 'Total Rows Count' for active assetments, setting it to 0");
                        this.TotalRows = 0;
                    }
                }

                this.Add(AdminQuestionnaire.GetQuestionnaireGrid(dr));
            }

            // Restoring the saved notification setting and the read-only flag closes the editing
            // window opened at the top of Fetch.
            this.RaiseListChangedEvents = oldState;
            this.IsReadOnly = true;
        }
       #endregion

        /// <summary>
        /// Class Encapsulating Criteria for Admin Questionnaire list
        /// </summary>
        [Serializable]
        public class AdminQuestoinnaireListCriteria
        {
            public string FilterCondition { get; private set; }

            public string OrderBy { get; private set; }

            public int PageSize { get; private set; }

            public int PageNumber { get; private set; }

            public AdminQuestionnaireListType AdminQuestionnaireListType { get; private set; }

            public Guid QuestionnaireId { get; private set; }

            public AdminQuestoinnaireListCriteria(AdminQuestionnaireListType type, string filterCondition = null, string orderBy = null, int pageNumber = 0, int pageSize = 0)
            {
                this.AdminQuestionnaireListType = type;
                this.FilterCondition = filterCondition;
                this.OrderBy = orderBy;
                this.PageNumber = pageNumber;
                this.PageSize = pageSize;
            }

            /// <summary>
            /// Filter, sort and paging keep their defaults (null and 0). SetAssesmentListCommand
            /// reads only those fields and the type, not QuestionnaireId.
            /// </summary>
            public AdminQuestoinnaireListCriteria(AdminQuestionnaireListType type, Guid questionnaireId)
            {
                this.AdminQuestionnaireListType = type;
                this.QuestionnaireId = questionnaireId;
            }
        }
    }
}
