/*
 * Evaluates one invitation's answers in the database. The constructor resolves the invitation to
 * its OCIL id and its result record, and throws if either is missing. Evaluate runs a test-action
 * evaluator for each test action recorded against the result, then a questionnaire evaluator for
 * each questionnaire of the OCIL, and finally the invitation-level procedure, after which
 * InvitationResult holds the value read back.
 */
using System.Data;
using System.Data.SqlClient;
using System;

using Alvovio.AM.Business.OcilResultEvaluator.Interfaces;

namespace Alvovio.AM.Business.OcilResultEvaluator.Implementation
{
    public class OcilDbInvitationEvaluator : IOcilResultEvaluator
    {
        private Guid m_InvitationGuid;
        private Guid m_UserGuid;
        private Guid m_ResultId;
        private Guid m_OCILId;
        /// <summary>
        /// Null until EvaluateInvitation has run.
        /// </summary>
        private string m_InvitationResult;

        public string InvitationResult
        {
            get
            {
                return m_InvitationResult;
            }
        }

        /// <summary>
        /// Two lookups that can each throw: first the invitation by GUID, then the result linked to
        /// it.
        /// </summary>
        public OcilDbInvitationEvaluator( Guid id)
        {
            m_InvitationGuid = id;
            invitations inv = invitations.Getinvitations(m_InvitationGuid);
            if(inv == null)
            {
                throw new Exception("Invitation guid not found");
            }
            m_UserGuid = inv.UserGUID;
            m_OCILId = inv.OcilId;
            var rCriteria = new ResultCriteria();
            rCriteria.InvitationId = m_InvitationGuid;
            var result = Result.GetResult(rCriteria);
            if (result == null)
            {
                throw new Exception(String.Format("Invitation {0} Result not found", inv.InvitationGUID));
            }
            m_ResultId = result.Id;
        }


        public void Evaluate()
        {
            var tcCriteria = new QuestionResultTestActionDetailsCriteria();
            tcCriteria.ResultId = m_ResultId;
            var actionList = QuestionResultTestActionDetailList.GetQuestionResultTestActionDetails(tcCriteria);
            // Each detail carries its type id, which selects the stored procedure inside
            // OcilDbTestActionEvaluator.
            foreach (var action in actionList)
            {
                OcilDbTestActionEvaluator teEval = new OcilDbTestActionEvaluator(m_OCILId, m_ResultId, action.TestActionId, action.TypeId);
                teEval.Evaluate();
            }
            var vqCriteria = new VwOcilQuestionnaireListCriteria();
            vqCriteria.OCILId = m_OCILId;
            var ocilQList = VwOcilQuestionnaireList.GetVwOcilQuestionnaireList(vqCriteria);
            foreach (var qc in ocilQList)
            {
                var q = new OcilDbQuestionnaireEvaluator(m_ResultId, qc.QuestionnaireId);
                q.Evaluate();
            }
            // Runs last, after all test actions and questionnaires have been evaluated.
            EvaluateInvitation();
        }

		/// <summary>
		/// Runs the invitation procedure on its own connection with a 600-second timeout, then
		/// reads the Result again so that InvitationResult holds the row as stored after the
		/// procedure.
		/// </summary>
		public void EvaluateInvitation()
		{
			using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
			{
				using (var cmd = SQLHelper.GetCommand("RAM.EvaluateInvitationResult", ctx.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;

					cmd.Parameters.AddWithValue("@ResultId", m_ResultId).DbType = DbType.Guid;
					cmd.Parameters.AddWithValue("@InvitationId", m_InvitationGuid).DbType = DbType.Guid;
					cmd.CommandTimeout = 600;
					var args = new DataPortalHookArgs(cmd);
					cmd.ExecuteNonQuery();
				}
			}
			var rCriteria = new ResultCriteria();
			rCriteria.InvitationId = m_InvitationGuid;
			var result = Result.GetResult(rCriteria);
			if (result == null)
			{
				throw new Exception(String.Format("Invitation {0} Result not found", m_InvitationGuid));
			}
			m_InvitationResult = result.InvitationResult;
		}
    }
}
