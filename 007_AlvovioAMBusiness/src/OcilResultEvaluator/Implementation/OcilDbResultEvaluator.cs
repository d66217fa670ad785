/*
 * Runs the RAM.EvaluateResult stored procedure for a single result GUID on a new connection; this
 * is the evaluator that the factory returns.
 */
using System.Data;
using System.Data.SqlClient;
using System;

using Alvovio.AM.Business.OcilResultEvaluator.Interfaces;

namespace Alvovio.AM.Business.OcilResultEvaluator.Implementation
{
    public class OcilDbResultEvaluator : IOcilResultEvaluator
    {
        private Guid m_resultGuid;

        public OcilDbResultEvaluator(Guid resultGuid)
        {
            m_resultGuid = resultGuid;
        }

        public void Evaluate()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.EvaluateResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // CommandTimeout is in seconds, so 600 allows ten minutes.
                    cmd.CommandTimeout = 600;
                    cmd.Parameters.AddWithValue("@ResultId", m_resultGuid).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
