/*
 * Runs the RAM.EvaluateQuestionnaireResult stored procedure for one questionnaire within one
 * result, opening its own connection on each call and allowing up to 600 seconds.
 */
using System.Data;
using System.Data.SqlClient;
using System;

using Alvovio.AM.Business.OcilResultEvaluator.Interfaces;

namespace Alvovio.AM.Business.OcilResultEvaluator.Implementation
{
    public class OcilDbQuestionnaireEvaluator : IOcilResultEvaluator
    {
        private Guid m_resultGuid;
        private string m_QuestionnaireId;

        public OcilDbQuestionnaireEvaluator(Guid resultid, string qid)
        {
            m_resultGuid = resultid;
            m_QuestionnaireId = qid;
        }
        public void Evaluate()
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.EvaluateQuestionnaireResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = 600;


                    // The questionnaire is passed by its string OCIL ID, not a GUID, together with
                    // the result GUID.
                    cmd.Parameters.AddWithValue("@Id", m_QuestionnaireId).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@ResultId", m_resultGuid).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
