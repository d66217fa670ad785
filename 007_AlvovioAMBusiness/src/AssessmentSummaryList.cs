/*
 * Loads assessment counts grouped by status into a read-only CSLA list, either for one user or
 * across all assessments within day windows. Each factory hands the data portal either a user SID
 * string or an AssessmentSummaryListCriteria, and the portal picks the DataPortal_Fetch overload
 * whose parameter type matches. Both overloads run a stored procedure and pass the command to
 * LoadCollection. There, Fetch builds one AssessmentSummary per row, and each summary reads just
 * two columns and exposes them read-only.
 */
using System;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AssessmentSummary : ReadOnlyBase<AssessmentSummary>
    {
        /// <summary>
        /// Number of assessments in this status, read from the Count column as a 32-bit integer.
        /// </summary>
        public int Count
        {
            get;
            private set;
        }

        /// <summary>
        /// Read from the AssessmentStatus column with GetInt16, so the column must hold a value
        /// that fits in a short.
        /// </summary>
        public short AssessmentStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds one summary from the reader's current row; the caller must already have moved the
        /// reader onto a row with Read.
        /// </summary>
        internal static AssessmentSummary GetAssessmentSummary(SafeDataReader dr)
        {
            AssessmentSummary obj = new AssessmentSummary();
            obj.Fetch(dr);
            return obj;
        }

        private AssessmentSummary()
        { /* require use of factory method */
        }

        private void Fetch(SafeDataReader dr)
        {
            Count = dr.GetInt32("Count");
            AssessmentStatus = dr.GetInt16("AssessmentStatus");
            new DataPortalHookArgs(dr);
        }
    }

    [Serializable]
    public class AssessmentSummaryList : ReadOnlyListBase<AssessmentSummaryList, AssessmentSummary>
    {
        public bool Contains()
        {
            return false;
        }

        #region Business Methods
        public static AssessmentSummaryList GetAssessmentSummaryList(string UserSid)
        {
            return DataPortal.Fetch<AssessmentSummaryList>(UserSid);
        }
        
        /// <summary>
        /// Get All Assessemnt Summary
        /// </summary>
        public static AssessmentSummaryList GetAllAssessmentSummaryList(int reachingDays, int configDays = 90)
        {
            // configDays defaults to 90; for example, GetAllAssessmentSummaryList(7) sends
            // @ReachingDays 7 and @configDays 90.
            return DataPortal.Fetch<AssessmentSummaryList>(new AssessmentSummaryListCriteria(reachingDays,configDays));
        }
        #endregion

        #region Private Constructurs
        private AssessmentSummaryList()
        {
            bool enableEvent = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = enableEvent;
        }
        #endregion

        #region Protected Data /Portal Methods
        #region Assessment summary for user
        protected void DataPortal_Fetch(string UserSid)
        {
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetAssessmentSummaryForUser", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // No DbType is set, so AddWithValue infers the parameter type from the string
                    // value.
                    command.Parameters.AddWithValue("@UserSid", UserSid);
                    new DataPortalHookArgs(command);
                    LoadCollection(command);
                }
            } // releases connection
        }
        #endregion

        #region Assessment summary for All
        /// <summary>
        /// Get all Assessment summary
        /// </summary>
        protected void DataPortal_Fetch(AssessmentSummaryListCriteria criteria)
        {
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetAllAssessmentSummary", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Both day values go in as integer parameters whose type AddWithValue infers
                    // from the int properties.
                    command.Parameters.AddWithValue("@ReachingDays", criteria.reachingDays);
                    command.Parameters.AddWithValue("@configDays", criteria.ConfigDays);
                    new DataPortalHookArgs(command);
                    LoadCollection(command);
                }
            } // releases connection
        }
        #endregion
        #endregion

        /// <summary>
        /// Serializable so it can travel through the data portal as fetch criteria; its values are
        /// fixed at construction.
        /// </summary>
        [Serializable]
        public class AssessmentSummaryListCriteria
        {
            #region Properties
            public int reachingDays { get; private set; }
            public int ConfigDays { get; private set; }
            #endregion

            #region Construntur
            public AssessmentSummaryListCriteria(int pReachingDays, int pConfigDays)
            {
                reachingDays = pReachingDays;
                ConfigDays = pConfigDays;
            }
            #endregion
        }

        #region Common Methods
        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // IsReadOnly is lifted so Add can run, and list-changed events are muted during the
            // load; both are restored after the last row, leaving the list read-only again.
            IsReadOnly = false;
            bool savedState = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(AssessmentSummary.GetAssessmentSummary(dr));
            }
            RaiseListChangedEvents = savedState;
            IsReadOnly = true;
        }
        #endregion
    }
}
