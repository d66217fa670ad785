/*
 * Loads a read-only summary of one result from a single stored-procedure row: invitation limits,
 * passing threshold, timing, question counts, score and status. GetResultSummary sends the result
 * id through the data portal to DataPortal_Fetch. That method first calls the result-user
 * authorization check and then runs RAM.GetResultSummaryForResultId. Only the first row returned
 * is read; if there is no row, every property keeps its default. After the columns are copied,
 * AttemptsLeft is derived from NumOfChances.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;

namespace Alvovio.AM.Business
{
    [Serializable()]
    public class ResultSummary : ReadOnlyBase<ResultSummary>
    {
        #region Business Properties

        public string InvitationName { get; private set; }
        public DateTime? ExpirationDate { get; private set; }
        public int? NumOfChances { get; private set; }
        public int TotalAllowedChances { get; private set; }
        public int? AttemptsLeft { get; private set; }
        public double? PassingPercent { get; private set; }
        public double? DisplayPassingPercent { get; private set; }
        public bool ShowOnlyAfterLastAttemptChecked { get; private set; }
        public Guid ResultId { get; private set; }
        public Guid InvitationId { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? EndTime { get; private set; }
        public int TotalQuestionCount { get; private set; }
        public int ScoringQuestionCount { get; private set; }
        public int CorrectAnswerCount { get; private set; }
        public double? Score { get; private set; }
        public string Result { get; private set; }
        public int Status { get; private set; }
        
        #endregion

        #region Factory Methods

        public static ResultSummary GetResultSummary(Guid resultId)
        {
            return DataPortal.Fetch<ResultSummary>(resultId);
        }

        #endregion

        #region Constructor

        private ResultSummary()
        {/* require use of factory methods */
        }

        #endregion

        #region Data Access

        [RunLocal()]
        protected void DataPortal_Fetch(Guid resultId)
        {
            // Authorization runs before the connection is opened and before the query is run.
            ValidateHelper.AuthorizeQuestionnaireResultUsers(resultId);

            using (var configmgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetResultSummaryForResultId", configmgr.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@ResultId", resultId).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd, resultId);
                    Fetch(cmd);
                }
            }
        }

        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                // Only the first row is read and any further rows are ignored; with no rows the
                // object comes back with default property values.
                if (dr.Read())
                {
                    Fetch(dr);
                }
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            InvitationName = dr.GetString("InvitationName");
            ExpirationDate = dr.IsDBNull("ExpirationDate") ? default(DateTime?) : dr.GetDateTime("ExpirationDate");
            // These unboxing casts need the column's exact stored type: NumOfChances must arrive
            // as int, and the percent columns as decimal, which is then converted to double. Any
            // other type throws InvalidCastException.
            NumOfChances = (int?)dr.GetValue("NumOfChances");
            TotalAllowedChances = dr.GetInt32("TotalAllowedChances");
            PassingPercent = (double?)(decimal?)dr.GetValue("PassingPercent");
            DisplayPassingPercent = dr.IsDBNull("DisplayPassingPercent") ? default(double?) : (double?)(decimal?)dr.GetValue("DisplayPassingPercent");
            ShowOnlyAfterLastAttemptChecked = dr.GetBoolean("ShowOnlyAfterLastAttemptChecked");

            ResultId = dr.GetGuid("ResultId");
            // InvitationId is read from the column named InvitationGUID.
            InvitationId = dr.GetGuid("InvitationGUID");
            StartTime = dr.IsDBNull("StartTime") ? default(DateTime?) : dr.GetDateTime("StartTime");
            EndTime = dr.IsDBNull("EndTime") ? default(DateTime?) : dr.GetDateTime("EndTime");
            TotalQuestionCount = dr.GetInt32("TotalQuestionCount");
            ScoringQuestionCount = dr.GetInt32("ScoringQuestionCount");
            CorrectAnswerCount = dr.GetInt32("CorrectAnswerCount");
            // A null Score becomes 0 rather than null, so Score never holds null after a read; a
            // non-null value must be stored as float to unbox as double.
            Score = !dr.IsDBNull("Score") ? (double?)dr.GetValue("Score") : 0d;
            Status = dr.GetInt32("Status");
            // Result, unlike Score, stays null when its column is null.
            Result = !dr.IsDBNull("Result") ? dr.GetString("Result") : default(String);

            // AttemptsLeft is NumOfChances plus one, or 0 when NumOfChances is null; for example,
            // NumOfChances 2 gives AttemptsLeft 3.
            AttemptsLeft = NumOfChances.HasValue ? NumOfChances.Value + 1 : 0;

            var args = new DataPortalHookArgs(dr);
        }
        #endregion
    }
}
