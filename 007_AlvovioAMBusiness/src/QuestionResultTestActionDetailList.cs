/*
 * Loads every stored test-action answer for one result Guid as a CSLA collection of children. The
 * factory rejects a null criteria or Guid.Empty, and then the data portal calls DataPortal_Fetch.
 * DataPortal_Fetch runs RAM.FetchQuestionResultTestActionDetails and passes the reader to Fetch.
 * Fetch adds one child per row through QuestionResultTestActionDetail's internal reader factory.
 */
using System;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    #region Criteria

    /// <summary>
    /// criteria for fetching QuestionResultTestActionDetailList object
    /// </summary>
    public class QuestionResultTestActionDetailsCriteria
    {
        
        public Guid ResultId { get; set; }
    }
    #endregion
    public class QuestionResultTestActionDetailList : BusinessListBase<QuestionResultTestActionDetailList, QuestionResultTestActionDetail>
    {
        #region Factory Methods

        public static QuestionResultTestActionDetailList GetQuestionResultTestActionDetails(QuestionResultTestActionDetailsCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException("Criteria parameter is null");
            }

            if (criteria.ResultId == Guid.Empty)
            {
                throw new ArgumentNullException("Result Id is empty");
            }

            return DataPortal.Fetch<QuestionResultTestActionDetailList>(criteria);
        }
        #endregion
        #region Data Access - Fetch

        /// <summary>
        /// Errors are logged and not rethrown. A failed query therefore returns the rows added
        /// before the failure, or an empty list.
        /// </summary>
        protected void DataPortal_Fetch(QuestionResultTestActionDetailsCriteria criteria)
        {
            try
            {
                FetchGetQuestionResultTestActionDetails(criteria.ResultId);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        
        protected void FetchGetQuestionResultTestActionDetails(Guid ResultID)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.FetchQuestionResultTestActionDetails", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ResultId", ResultID));

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    // LoadCollection opens the reader and disposes it once all rows are read. The
                    // enclosing using blocks dispose the command and connection.
                    LoadCollection(cmd);
                }
            }
        }

        private void LoadCollection(System.Data.SqlClient.SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        private void Fetch(SafeDataReader dr)
        {

            // Each Read moves to the next row before the child factory copies it. A result with no
            // rows leaves the list empty.
            while (dr.Read())
            {
                Add(QuestionResultTestActionDetail.GetQuestionResultTestActionDetail(dr));
            }
        }
        #endregion
    }
}
