/*
 * Fetches one page of invitations for an assessment into a read-only CSLA list, together with the
 * total row count across all pages. GetAssessmentInvitationList packs the assessment id, filter,
 * ordering and paging into an InvitationCriteria. The data portal routes it to DataPortal_Fetch,
 * which authorizes admin or power users, sends the values to a stored procedure and hands the
 * command to LoadCollection. Fetch briefly lifts the read-only flag to add one invitation per row
 * and reads TotalRows from the result rows.
 */
using System;
using System.Linq;
using Csla;
using Csla.Data;
using System.Data.SqlClient;
using System.Data;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class AssessmentInvitationList : ReadOnlyListBase<AssessmentInvitationList, AssessmentInvitation>
    {
        /// <summary>
        /// Total matching rows reported by the database, not the size of this page; stays 0 when
        /// the result set is empty or has no TotalRows column.
        /// </summary>
        public int TotalRows
        {
            get;
            private set;
        }

        public bool Contains(Guid invitationGUID)
        {
            foreach (AssessmentInvitation inviteinfo in this)
            {
                if (inviteinfo.InvitationGUID == invitationGUID)
                    return true;
            }
            return false;
        }

        [Serializable]
        public class InvitationCriteria
        {
            #region Properties
            public Guid AssessmentId { get; private set; }
            public string FilterCondition { get; private set; }
            public string OrderBy { get; private set; }
            public int PageSize { get; private set; }
            public int PageNumber { get; private set; }
            #endregion

            #region Construntur
            /// <summary>
            /// Only the id is required; this constructor defaults pageSize to 0, while the factory
            /// defaults it to 20.
            /// </summary>
            public InvitationCriteria(Guid id, string filterCondition = null, string orderBy = null, int pageNumber = 0, int pageSize = 0)
            {
                this.AssessmentId = id;
                this.FilterCondition = filterCondition;
                this.OrderBy = orderBy;
                this.PageNumber = pageNumber;
                this.PageSize = pageSize;
            }
            #endregion
        }

        /// <summary>
        /// With the defaults, page 0 of 20 rows is requested with no filter and no ordering.
        /// </summary>
        public static AssessmentInvitationList GetAssessmentInvitationList(Guid assesmentId, string filterCondition = null, string orderBy = null, int pageNumber = 0, int pageSize = 20)
        {
            return DataPortal.Fetch<AssessmentInvitationList>(new InvitationCriteria(assesmentId, filterCondition, orderBy, pageNumber, pageSize));
        }

        private AssessmentInvitationList()
        {
            bool enableEvent = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = false;
            AllowEdit = false;
            AllowRemove = false;
            RaiseListChangedEvents = enableEvent;
        }

        protected void DataPortal_Fetch(InvitationCriteria criteria)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var connectionManager = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand command = SQLHelper.GetCommand("RAM.GetInvitationsListForAssessmentId", connectionManager.Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@AssessmentId", criteria.AssessmentId).DbType = DbType.Guid;
                    // Null and empty strings are both sent as database nulls, so the procedure
                    // sees a single form of "not given" for filter and order.
                    command.Parameters.AddWithValue("@FilterCondition", (!String.IsNullOrEmpty(criteria.FilterCondition) ? criteria.FilterCondition : (object)DBNull.Value)).DbType = DbType.String;
                    command.Parameters.AddWithValue("@OrderBy", (!String.IsNullOrEmpty(criteria.OrderBy) ? criteria.OrderBy : (object)DBNull.Value)).DbType = DbType.String;
                    command.Parameters.AddWithValue("@PageNumber", criteria.PageNumber).DbType = DbType.Int32;
                    command.Parameters.AddWithValue("@PageSize", criteria.PageSize).DbType = DbType.Int32;

                    new DataPortalHookArgs(command);
                    LoadCollection(command);
                }
            }
        }
        
        private void LoadCollection(SqlCommand cmd)
        {
            using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // The list is read-only outside this method; Add needs the flag off, and it is set
            // back on after the last row.
            IsReadOnly = false;

            bool savedState = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            TotalRows = 0;
            while (dr.Read())
            {
                // TotalRows is read until a row yields a positive value: rows carrying 45 set it
                // to 45 on the first row, and later rows skip the read. If the column is missing,
                // the read is tried and logged again on every row.
                if (TotalRows <= 0)
                {
                    try
                    {
                        TotalRows = dr.GetInt32("TotalRows");
                    }
                    catch (System.IndexOutOfRangeException)
                    {
                        Logger.Instance.Verbose("Unable to get 'Total Rows Count' for list of invitations for an assetments, setting it to 0");
                        TotalRows = 0;
                    }
                }
                Add(AssessmentInvitation.GetAssessmentInvitation(dr));
            }
            RaiseListChangedEvents = savedState;
            IsReadOnly = true;
        }

    }
}
