/*
 * Loads read-only lists of assessment rows through the CSLA data portal. Each public factory wraps
 * its arguments in an AssessmentListCriteria whose list type picks the query. DataPortal.Fetch
 * then reaches DataPortal_Fetch, which checks the caller's role, opens a connection and hands the
 * command to SetAssesmentListCommand. That method binds the stored procedure and its parameters
 * for the type and calls one of three loaders, each of which runs the reader and fills the list
 * with AssessmentGrid items built by a matching factory. Every fill unlocks the list, mutes change
 * events, adds the rows, then restores events and locks the list again.
 */
#region using directives

using System;
using System.Linq;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;
using Alvovio.Logging;
using Alvovio.AM.Util;
using Alvovio.AM.Business;
using Csla.Properties;
using Csla.Serialization;

#endregion 

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AssessmentGridList : ReadOnlyListBase<AssessmentGridList, AssessmentGrid>
    {
        /// <summary>
        /// Carries the arguments for one fetch, and which fields matter depends on
        /// AssementListType; fields a constructor does not set keep their defaults (null strings,
        /// zero numbers, an empty Guid).
        /// </summary>
        [Serializable]
        public class AssessmentListCriteria
        {
            public string FilterCondition { get; private set; }

            public string OrderBy { get; private set; }

            public int PageSize { get; private set; }

            public int PageNumber { get; private set; }

            public AssementListType AssementListType { get; private set; }

            public Guid AssessmentId { get; private set; }

            public int ReportCount { get; private set; }

            public int ConfigDays { get; private set; }

            /// <summary>
            /// Used for the paged Active and Past lists and, with only a filter, for the name list;
            /// a zero page number or page size is passed straight through to the stored procedure.
            /// </summary>
            public AssessmentListCriteria(AssementListType type, string filterCondition = null, string orderBy = null, int pageNumber = 0, int pageSize = 0, int configDays = 0)
            {
                AssementListType = type ;
                FilterCondition = filterCondition;
                OrderBy = orderBy;
                PageNumber = pageNumber;
                PageSize = pageSize;
                ConfigDays = configDays;
            }

            public AssessmentListCriteria(AssementListType type, Guid assessmentId)
            {
                AssementListType = type;
                AssessmentId = assessmentId;
            }

            public AssessmentListCriteria(AssementListType type, int reportCount)
            {
                AssementListType = type;
                ReportCount = reportCount;
            }
        }

        /// <summary>
        /// Total count of matching rows reported by the paged query, so a caller can size its
        /// pager; it stays 0 when the result set has no rows or no TotalRows column.
        /// </summary>
        public int TotalRows { get; private set; }


        /// <summary>
        /// Linear scan over the loaded items, so an empty list gives false.
        /// </summary>
        public bool Contains(Guid assessmentId)
        {
            foreach (AssessmentGrid assessment in this)
            {
                if (assessment.AssessmentId == assessmentId) return true;
            }
            return false;
        }

        public static AssessmentGridList GetAssessmentGridList()
        {
            return DataPortal.Fetch<AssessmentGridList>();
        }

        /// <summary>
        /// The defaults ask for page 0 of 10 rows over a 90-day window, e.g.
        /// GetActiveAssessmentList() sends PageNumber 0, PageSize 10, ConfiguredDays 90.
        /// </summary>
        public static AssessmentGridList GetActiveAssessmentList(string filterCondition = null, string orderBy = null, int pageNumber = 0, int pageSize = 10, int configDays = 90)
        {
            return DataPortal.Fetch<AssessmentGridList>(new AssessmentListCriteria(AssementListType.Active, filterCondition, orderBy, pageNumber, pageSize, configDays));
        }

        public static AssessmentGridList GetPastAssessmentList(string filterCondition = null, string orderBy = null, int pageNumber = 0, int pageSize = 10, int configDays =90)
        {
            return DataPortal.Fetch<AssessmentGridList>(new AssessmentListCriteria(AssementListType.Past, filterCondition, orderBy, pageNumber, pageSize, configDays));
        }

        public static AssessmentGridList GetAssessment(Guid assessmentId)
        {
            return DataPortal.Fetch<AssessmentGridList>(new AssessmentListCriteria(AssementListType.Single, assessmentId));
        }

        public static AssessmentGridList GetTopNAssessmentReportsListOnLastAccess(int reportCount)
        {
            return DataPortal.Fetch<AssessmentGridList>(new AssessmentListCriteria(AssementListType.Report, reportCount));
        }

        public static AssessmentGridList GetAssessmentNameList(string filterString = null)
        {
            // The filter string travels in FilterCondition and reaches the procedure as
            // @NameFilter; the paging and day values are all zero.
            return DataPortal.Fetch<AssessmentGridList>(new AssessmentListCriteria(AssementListType.NameList, filterString, null, 0, 0 ,0));
        }

        #region constructors

        /// <summary>
        /// Turns off list-changed notifications while marking the list as not addable, editable or
        /// removable, then restores the previous notification setting.
        /// </summary>
        private AssessmentGridList()
        {
            // Prevent direct creation
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = oldValue;
        }
        #endregion

        protected void DataPortal_Fetch(AssessmentListCriteria criteria)
        {
            // Authorization is checked before the connection manager is created.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand())
                {
                    // The command is bound to the managed connection before
                    // SetAssesmentListCommand executes it, and both are disposed when these using
                    // blocks end, after loading has finished.
                    cmd.Connection = connectionManager.Connection;

                    var hookArgs = new DataPortalHookArgs(cmd);
                    SetAssesmentListCommand(cmd, criteria);
                }
            }
        }

        /// <summary>
        /// sets the command to retreive the assessments list based on type from the database
        /// </summary>
        private void SetAssesmentListCommand(SqlCommand cmd, AssessmentListCriteria criteria)
        {
            // Each case sets the procedure name and parameters and then loads at once, so the
            // query runs inside the caller's using blocks.
            switch (criteria.AssementListType)
            {                
                case AssementListType.Active:
                case AssementListType.Past:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetAssessmentList]";

                    // Active and Past share one procedure and are told apart by the enum's integer
                    // value.
                    cmd.Parameters.AddWithValue("@AssessmentListType", ((int)criteria.AssementListType)).DbType = DbType.Int32;
                    // Null or empty filter and sort text are sent as DBNull rather than as an
                    // empty string.
                    cmd.Parameters.AddWithValue("@FilterCondition", (!string.IsNullOrEmpty(criteria.FilterCondition) ? criteria.FilterCondition : (object)DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@OrderBy", (!string.IsNullOrEmpty(criteria.OrderBy) ? criteria.OrderBy : (object)DBNull.Value)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@PageNumber", (criteria.PageNumber)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@PageSize", (criteria.PageSize)).DbType = DbType.Int32;
                    cmd.Parameters.AddWithValue("@ConfiguredDays", (criteria.ConfigDays)).DbType = DbType.Int32;
                    LoadCollection(cmd);
                    break;

                case AssementListType.Single:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetAssessmentSummary]";

                    cmd.Parameters.AddWithValue("@AssessmentId", criteria.AssessmentId).DbType = DbType.Guid;
                    LoadCollection(cmd);
                    break;

                case AssementListType.Report:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetTopNAssessmentReportsListOnLastAccess]";

                    cmd.Parameters.AddWithValue("@ReportCount", criteria.ReportCount).DbType = DbType.Int32;
                    LoadCollectionForReport(cmd);
                    break;

                case AssementListType.NameList:
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetAssessmentListByName]";

                    // Unlike the paged case, the filter is passed as-is, without turning an empty
                    // value into DBNull.
                    cmd.Parameters.AddWithValue("@NameFilter", criteria.FilterCondition).DbType = DbType.String;
                    LoadCollectionForNameList(cmd);
                    break;

                // Any list type not handled here is logged and then raised as an exception.
                default:
                    string errorMessage = "Invalid criteria received for assement list";
                    Logger.Instance.Error(errorMessage);
                    throw new Exception(errorMessage);
                // All runs no query, so the list stays empty.
                case AssementListType.All:
                    break;
            }
        }

        /// <summary>
        /// The three loaders differ only in which fill method maps the rows; the using block closes
        /// the reader once the fill returns.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (var dataReader = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dataReader);
            }
        }

        private void LoadCollectionForReport(SqlCommand cmd)
        {
            using (var dataReader = new SafeDataReader(cmd.ExecuteReader()))
            {
                FetchForReport(dataReader);
            }
        }

        private void LoadCollectionForNameList(SqlCommand cmd)
        {
            using (var dataReader = new SafeDataReader(cmd.ExecuteReader()))
            {
                FetchForNameList(dataReader);
            }
        }

        #region data access

        private void Fetch(SafeDataReader dr)
        {
            // The list is writable only during the fill, and events are muted so that adding each
            // row raises no ListChanged; both settings are restored at the end.
            IsReadOnly = false;
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            TotalRows = 0;
            while (dr.Read())
            {
                // TotalRows is read from the first row and, while it stays at zero or below,
                // retried on later rows; e.g. rows carrying TotalRows 57 set it to 57 on the first
                // row, and later rows skip the lookup.
                if (TotalRows <= 0)
                {
                    try
                    {
                        TotalRows = dr.GetInt32("TotalRows");
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // A result set without a TotalRows column throws IndexOutOfRangeException,
                        // which is logged and leaves the count at 0, so the lookup repeats on
                        // every row.
                        Logger.Instance.Verbose("Unable to get 'Total Rows Count' for active assetments, setting it to 0");
                        TotalRows = 0;
                    }                    
                }
                this.Add(AssessmentGrid.GetAssessmentGrid(dr));
            }
            RaiseListChangedEvents = oldValue;
            IsReadOnly = true;
        }


        /// <summary>
        /// Same fill pattern as Fetch, but rows are mapped for the report view and TotalRows is
        /// left untouched.
        /// </summary>
        private void FetchForReport(SafeDataReader dr)
        {
            IsReadOnly = false;
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                this.Add(AssessmentGrid.GetAssessmentGridForReport(dr));
            }
            RaiseListChangedEvents = oldValue;
            IsReadOnly = true;
        }

        /// <summary>
        /// Same fill pattern, mapping each row to a name-list item.
        /// </summary>
        private void FetchForNameList(SafeDataReader dr)
        {
            IsReadOnly = false;
            bool oldValue = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            while (dr.Read())
            {
                this.Add(AssessmentGrid.GetAssessmentGridForNameList(dr));
            }
            RaiseListChangedEvents = oldValue;
            IsReadOnly = true;
        }
        #endregion
    }
}
