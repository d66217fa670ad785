/*
 * Evaluates one test action of a result by running a stored procedure chosen from the action's
 * type id, passing it the test action ID, the result GUID and the OCIL id.
 */
using System.Data;
using System.Data.SqlClient;
using System;

using Alvovio.AM.Business.OcilResultEvaluator.Interfaces;

namespace Alvovio.AM.Business.OcilResultEvaluator.Implementation
{
    public class OcilDbTestActionEvaluator : IOcilResultEvaluator
    {
        private Guid m_OcilId;
        private Guid m_resultGuid;
        private string m_TestActionId;
        /// <summary>
        /// Holds an OcilTypes value as a byte; Evaluate compares it against each enum member cast
        /// to byte.
        /// </summary>
        private byte m_TestActionTypeId;

        public OcilDbTestActionEvaluator(Guid OcilId, Guid resultid, string testactionid, byte typeid)
        {
            m_OcilId = OcilId;
            m_resultGuid = resultid;
            m_TestActionId = testactionid;
            m_TestActionTypeId = typeid;
        }

        public void Evaluate()
        {
            string spname = String.Empty;
            // Boolean, Choice, Numeric and String each have their own procedure; any other type id
            // is logged as an error and leaves spname empty.
            switch (m_TestActionTypeId)
            {
                case (byte)OcilTypes.Boolean:
                    spname = "RAM.EvaluateBooleanTestAction";
                    break;
                case (byte)OcilTypes.Choice:
                    spname = "RAM.EvaluateChoiceTestAction";
                    break;
                case (byte)OcilTypes.Numeric:
                    spname = "RAM.EvaluatNumericTestAction";
                    break;
                case (byte)OcilTypes.String:
                    spname = "RAM.EvaluateStringTestAction";
                    break;
                default:
                    Logger.Instance.Error("Test Action type not supported. Test Action Id={0}, ResultId={1}", m_TestActionId, m_resultGuid);
                    break;
            }
            // An empty name means the type is not supported: nothing runs and no exception is
            // raised, so the calling loop carries on with the next action.
            if (!string.IsNullOrEmpty(spname))
            {
                using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                {
                    using (var cmd = SQLHelper.GetCommand(spname, ctx.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = 600;
                        cmd.Parameters.AddWithValue("@TestActionId", m_TestActionId).DbType = DbType.String;
                        cmd.Parameters.AddWithValue("@ResultId", m_resultGuid).DbType = DbType.Guid;
                        cmd.Parameters.AddWithValue("@OcilId", m_OcilId).DbType = DbType.Guid;
                        var args = new DataPortalHookArgs(cmd);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
