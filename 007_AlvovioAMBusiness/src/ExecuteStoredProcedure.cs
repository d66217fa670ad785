/*
 * Runs a fixed set of RAM stored procedures through the CSLA data portal. Most static methods
 * check their input, logging and throwing on a bad value, then pass a criteria object to
 * DataPortal.Delete or DataPortal.Fetch. The data portal dispatches each call to the DataPortal_
 * overload that matches the criteria's type. Every write, including the updates, goes through a
 * Delete overload, and the SPCriteria overload picks its procedure from CmdFlag alone. Each
 * DataPortal_ method opens its own connection and runs at most one command. Fetch overloads store
 * their single integer result in RecordCount, taken either from the procedure's return value or
 * from the RecCount column of a result set.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Csla;
using Csla.Data;
using Alvovio.AM.Util;
using RAMServices.Definitions;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class ExecuteStoredProcedure : BusinessBase<ExecuteStoredProcedure>
    {
        /// <summary>
        /// Selects which stored procedure DataPortal_Delete(SPCriteria) runs. Unknown is the
        /// constructor default and matches no case, so a criteria left on Unknown opens a
        /// connection and runs nothing.
        /// </summary>
        [Serializable]
        public enum SPCriteriaType
        {
            Unknown,
            DeleteSecondLevelQuestionnairesOnOcilId,
            DeleteUnreferencedOcilRecords,
            SetLastAccessDateOfAssessmentReport,
            DeleteScheduleAssessmentRelatedData,
            UpdateInvitationsExpirationDateForAssessment
        }

        /// <summary>
        /// One criteria shape is shared by five operations, and each reads only some fields. The
        /// two OCIL deletes read OcilId and the schedule delete reads AssessmentId. The expiration
        /// update reads AssessmentId and DateValue. The report access date reads AssessmentId,
        /// ReportId, DateValue and LastAccessBy.
        /// </summary>
        [Serializable]
        public class SPCriteria
        {
            public Guid OcilId { get; set; }
            public SPCriteriaType CmdFlag { get; set; }
            public Guid AssessmentId { get; set; }
            public Guid ReportId { get; set; }
            public DateTime DateValue { get; set; }
            public string LastAccessBy { get; set; }

            /// <summary>
            /// CmdFlag must match the static method the criteria is passed to, because those
            /// methods never set it and the dispatch uses CmdFlag alone. For example, a criteria
            /// built with DeleteUnreferencedOcilRecords but passed to
            /// DeleteSecondLevelQuestionnairesOnOcilId runs RAM.DeleteUnreferencedOcilRecords.
            /// </summary>
            public SPCriteria(SPCriteriaType cmdFlag = SPCriteriaType.Unknown)
            {
                CmdFlag = cmdFlag;
            }
        }

        [Serializable]
        public class RecordForInvitationCriteria
        {
            public Guid InvitationID { get; set; }
        }

        [Serializable]
        public class UpdateQuestionnaireScheduleRunDataCriteria
        {
            public Guid QuestionnaireScheduleId { get; set; }
            public string Data { get; set; }
        }

        /// <summary>
        /// Stays zero unless a fetch fills it; the delete paths never set it.
        /// </summary>
        public int RecordCount { get; private set; }

        public static void DeleteQuestionRealatedData(string Questionid)
        {
            if (string.IsNullOrEmpty(Questionid))
            {
                var errMsg = "Question id is invalid";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            DataPortal.Delete<ExecuteStoredProcedure>(Questionid);
        }

        /// <summary>
        /// Rejects a null criteria or an empty OcilId before any database call. The procedure that
        /// actually runs is chosen by spCriteria.CmdFlag, not by this method.
        /// </summary>
        public static void DeleteUnreferencedOcilRecords(SPCriteria spCriteria)
        {
            if (spCriteria == null)
            {
                var errMsg = "Null criteria received to delete unreferenced ocil records";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }

            if (spCriteria.OcilId == Guid.Empty)
            {
                var errMsg = "Ocil id is empty";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            DataPortal.Delete<ExecuteStoredProcedure>(spCriteria);
        }

        /// <summary>
        /// Applies the same checks as DeleteUnreferencedOcilRecords. CmdFlag must be
        /// DeleteSecondLevelQuestionnairesOnOcilId for this procedure to run.
        /// </summary>
        public static void DeleteSecondLevelQuestionnairesOnOcilId(SPCriteria spCriteria)
        {
            if (spCriteria == null)
            {
                var errMsg = "Null criteria received to delete second level questionnaire";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            if (spCriteria.OcilId == Guid.Empty)
            {
                var errMsg = "Ocil id is empty";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            DataPortal.Delete<ExecuteStoredProcedure>(spCriteria);
        }

        /// <summary>
        /// Goes through the Delete portal path even though it writes a date. Only AssessmentId and
        /// ReportId are checked; DateValue and LastAccessBy reach the procedure as given.
        /// </summary>
        public static void SetLastAccessDateOfAssessmentReport(SPCriteria spCriteria)
        {
            if (spCriteria == null)
            {
                var errMsg = "Null criteria received to set last assess date of assessment report";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            if (spCriteria.AssessmentId == Guid.Empty)
            {
                var errMsg = "Assessement id is empty";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            if (spCriteria.ReportId == Guid.Empty)
            {
                var errMsg = "Report id is empty";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            DataPortal.Delete<ExecuteStoredProcedure>(spCriteria);
        }

        /// <summary>
        /// Only AssessmentId is required, and CmdFlag must be DeleteScheduleAssessmentRelatedData.
        /// </summary>
        public static void DeleteScheduleAssessmentRelatedData(SPCriteria spCriteria)
        {
            if (spCriteria == null)
            {
                var errMsg = "Null criteria received to delete schedule assessment realted data";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            if (spCriteria.AssessmentId == Guid.Empty)
            {
                var errMsg = "Assessement id is empty";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            DataPortal.Delete<ExecuteStoredProcedure>(spCriteria);
        }

        /// <summary>
        /// A null criteria returns quietly, with no log entry and no exception, unlike the other
        /// entry points. The ValidateHelper check for this call runs later, inside
        /// DataPortal_Delete.
        /// </summary>
        public static void UpdateQuestionnaireScheduleRunData(UpdateQuestionnaireScheduleRunDataCriteria criteria)
        {
            if (criteria == null)
            {
                return;
            }
            DataPortal.Delete<ExecuteStoredProcedure>(criteria);
        }

        /// <summary>
        /// Returns the object filled by DataPortal_Fetch(RecordForInvitationCriteria), whose
        /// RecordCount is the last RecCount value read. InvitationID is not checked for Guid.Empty.
        /// </summary>
        public static ExecuteStoredProcedure GetPrerequisiteNotAcknowledgeForInvitation(RecordForInvitationCriteria recInviCriteria)
        {
            if (recInviCriteria == null)
            {
                var errMsg = "Null criteria received to get not acknowledge prerequisite";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            return DataPortal.Fetch<ExecuteStoredProcedure>(recInviCriteria);
        }

        /// <summary>
        /// Only null is rejected here. An empty or malformed id still reaches
        /// DataPortal_Fetch(string), where the authorization call runs first and new Guid then
        /// throws FormatException.
        /// </summary>
        public static ExecuteStoredProcedure GetCountOfArtifactsForInvitation(string invitationID)
        {
            if (invitationID == null)
            {
                var errMsg = "Null invitation ID received to get the artifact count";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            return DataPortal.Fetch<ExecuteStoredProcedure>(invitationID);
        }

        /// <summary>
        /// There is no input check here. DataPortal_Fetch turns the list into XML and stores the
        /// procedure's return value, which is handed straight back.
        /// </summary>
        public static int GetQuestionCount(List<string> questionnaireIdList)
        {
            return DataPortal.Fetch<ExecuteStoredProcedure>(questionnaireIdList).RecordCount;
        }

        public static void UpdateInvitationsExpirationDateForAssessment(SPCriteria spCriteria)
        {
            if (spCriteria == null)
            {
                string errMsg = "Null criteria received to update invitations expiration date";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            if (spCriteria.AssessmentId == Guid.Empty)
            {
                string errMsg = "Assessement id is empty";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
            DataPortal.Delete<ExecuteStoredProcedure>(spCriteria);
        }

        #region Constructor

        /// <summary>
        /// The constructor is private, so instances come from the CSLA data portal rather than from
        /// new.
        /// </summary>
        private ExecuteStoredProcedure() { }
       
        #endregion

        #region code for data access operations

        protected void DataPortal_Delete(string Questionid)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteQuestionRelatedData", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Questionid", Questionid).DbType = DbType.String;
                    cmd.ExecuteNonQuery();

                }
            }
        }

        protected void DataPortal_Delete(SPCriteria spCriteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // There is no default case. Any CmdFlag outside the five handled values opens and
                // closes the connection without running a command.
                switch (spCriteria.CmdFlag)
                {
                    case SPCriteriaType.DeleteSecondLevelQuestionnairesOnOcilId:
                        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteSecondLevelQuestionnairesOnOcilId", ctx.Connection))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@OcilId", spCriteria.OcilId).DbType = DbType.Guid;
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    case SPCriteriaType.DeleteUnreferencedOcilRecords:
                        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteUnreferencedOcilRecords", ctx.Connection))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@OcilId", spCriteria.OcilId).DbType = DbType.Guid;
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    case SPCriteriaType.SetLastAccessDateOfAssessmentReport:
                        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.SetLastAccessDateOfAssessmentReport", ctx.Connection))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@AssessmentId", spCriteria.AssessmentId).DbType = DbType.Guid;
                            cmd.Parameters.AddWithValue("@ReportId", spCriteria.ReportId).DbType = DbType.Guid;
                            cmd.Parameters.AddWithValue("@LastAccessDate", spCriteria.DateValue).DbType = DbType.DateTime;
                            cmd.Parameters.AddWithValue("@LastAccessBy", spCriteria.LastAccessBy).DbType = DbType.String;
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    case SPCriteriaType.DeleteScheduleAssessmentRelatedData:
                        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.DeleteScheduleAssessmentRelatedData", ctx.Connection))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@AssessmentID", spCriteria.AssessmentId).DbType = DbType.Guid;
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    // The procedure name here differs from the enum member: this case calls
                    // RAM.UpdateInvitationsExpirationDate.
                    case SPCriteriaType.UpdateInvitationsExpirationDateForAssessment:
                        using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateInvitationsExpirationDate", ctx.Connection))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@AssessmentID", spCriteria.AssessmentId).DbType = DbType.Guid;
                            cmd.Parameters.AddWithValue("@ExpirationDate", spCriteria.DateValue).DbType = DbType.DateTime;
                            cmd.ExecuteNonQuery();
                        }
                        break;
                }
            }
        }

        protected void DataPortal_Delete(UpdateQuestionnaireScheduleRunDataCriteria criteria)
        {
            // The ValidateHelper call runs before the connection is opened, ahead of any database
            // work.
            ValidateHelper.AuthorizeAdminOrPowerUsers();
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.UpdateQuestionnaireScheduleRunData", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireScheduleId", criteria.QuestionnaireScheduleId).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@Data", criteria.Data).DbType = DbType.String;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The string is passed to the authorization call first and parsed as a Guid afterwards. A
        /// malformed id therefore fails only after that call has run.
        /// </summary>
        protected void DataPortal_Fetch(string invitationID)
        {
            ValidateHelper.AuthorizeQuestionnaireAndInvitationUsers(invitationID, true);
            Guid invitationId = new Guid(invitationID);
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("[RAM].[FetchArtifactsForInvitationId]", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@InvitationId", invitationId).DbType = DbType.Guid;
                    // This parameter captures the integer the procedure RETURNs. Its Value is set
                    // only once ExecuteNonQuery completes, which is why it is read afterwards.
                    SqlParameter returnValue = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    returnValue.Direction = ParameterDirection.ReturnValue;

                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                    RecordCount = (int)returnValue.Value;
                }
            }
        }

        /// <summary>
        /// This method builds its command from a bare GetCommand() and sets the connection, type
        /// and text by hand. It reads a result set through LoadCollection instead of a return
        /// value.
        /// </summary>
        protected void DataPortal_Fetch(RecordForInvitationCriteria criteria)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand())
                {
                    cmd.Connection = ctx.Connection;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[RAM].[GetPrerequisiteNotAcknowledgeForInvitation]";
                    cmd.Parameters.AddWithValue("@InvitationID", criteria.InvitationID).DbType = DbType.Guid;
                    var args = new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        protected void DataPortal_Fetch(List<string> questionnaireIdList)
        {
            //DataPortal calls doesn't deal with the collections so creating xml of questionnaire ids. 
            var listOfQuestionnaireIdsXML = Business.Utils.Helper.GenerateXMLOfIDList(questionnaireIdList);
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.GetQuestionCountForQuestionnaireIds", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@QuestionnaireIds", listOfQuestionnaireIdsXML).DbType = DbType.String;
                    SqlParameter returnValue = cmd.Parameters.Add("RETURN_VALUE", SqlDbType.Int);
                    returnValue.Direction = ParameterDirection.ReturnValue;
                    var args = new DataPortalHookArgs(cmd);
                    cmd.ExecuteNonQuery();
                    RecordCount = (int)returnValue.Value;
                }
            }
        }

        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// RecordCount ends as the RecCount of the last row read: rows holding 3 and then 5 give 5,
        /// and an empty result gives 0. If the RecCount column is missing, the lookup throws
        /// IndexOutOfRangeException, which is logged at verbose level and sets the count to 0.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            RecordCount = 0;
            while (dr.Read())
            {
                try
                {
                   RecordCount = dr.GetInt32("RecCount");
                }
                catch (IndexOutOfRangeException)
                {
                    Logger.Instance.Verbose("Unable to get 'Record Count'");
                    RecordCount = 0;
                }
            }
        }

        #endregion
    }
}
