using System;
using Csla;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// CompletionInfo (read only object).<br/>
    /// This is a generated base class of <see cref="CompletionInfo"/> business object.
    /// </summary>
    [Serializable()]
    public class CompletionInfo : ReadOnlyBase<CompletionInfo>
    {
        /// <summary>
        /// Gets the invitation name of the result.
        /// </summary>
        public string InvitationName
        {
            get;
            private set;
        }

        /// <summary>
        /// Factory method. Loads a <see cref="CompletionInfo"/> object from the database, based on given criteria.
        /// </summary>
        /// <param name="resultId">The Id of the Result from which to get completion Info.</param>
        /// <returns>A reference to the fetched <see cref="CompletionInfo"/> object.</returns>
        public static CompletionInfo GetCompletionInfo(Guid resultId)
        {
            return DataPortal.Fetch<CompletionInfo>(resultId);
        }

        #region Data Access

        /// <summary>
        /// Initializes a new instance of the <see cref="CompletionInfo"/> class.
        /// </summary>
        private CompletionInfo()
        { /* Require use of factory methods */ }

        /// <summary>
        /// Loads a <see cref="CompletionInfo"/> object from the database, based on given criteria.
        /// </summary>
        /// <param name="resultId">The Result Id.</param>
        protected void DataPortal_Fetch(Guid resultId)
        {
            // Checks that the caller may read this result before any query runs.
            ValidateHelper.AuthorizeQuestionnaireResultUsers(resultId);
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetCompletionInfoForResultId", ctx.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The parameter is typed as a Guid explicitly instead of relying on the type
                    // AddWithValue infers.
                    cmd.Parameters.AddWithValue("@ResultId", resultId).DbType = DbType.Guid;
                    new DataPortalHookArgs(cmd, resultId);
                    Fetch(cmd);
                }
            }
        }

        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // Only the first row is read. When no row comes back, InvitationName stays null
                // and no error is raised.
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }
         /// <summary>
        /// Loads a <see cref="CompletionInfo"/> object from the given <see cref="SafeDataReader"/>.
        /// </summary>
        /// <param name="dr">The SafeDataReader to use.</param>
        private void Fetch(SafeDataReader dr)
        {
            // The value is read through SafeDataReader, so a database NULL in InvitationName is
            // returned as a string rather than throwing.
            InvitationName = dr.GetString("InvitationName");

            new DataPortalHookArgs(dr);
        }
        #endregion
    }
}
