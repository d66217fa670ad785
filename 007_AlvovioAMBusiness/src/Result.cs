/*
 * Holds one result row per invitation and moves it between the database and an XML import. A fetch
 * goes through the data portal into a DataPortal_Fetch overload, which runs a stored procedure and
 * loads the first row through Fetch(SafeDataReader). Save routes new objects to DataPortal_Insert
 * and fetched ones to DataPortal_Update, and both send the same seven values. Import is the XML
 * entry point: it reads the title and times, creates or updates the row through CreateResult,
 * marks the invitation submitted, then clears and rebuilds the artifact, question, test action and
 * questionnaire result data tied to that invitation. The fetch by invitation, the insert, the
 * update and the delete check the caller's rights before touching the database; the fetch by id
 * and the create do not.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using System.Xml.Linq;
using RAMServices.Definitions;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Summary description for Result
    /// </summary>
    [Serializable()]
    public class Result : BusinessBase<Result>
    {
        #region Business Properties and Methods

        //declare members
        public static readonly PropertyInfo<System.Guid> IdProperty = RegisterProperty<System.Guid>(p => p.Id, "Id");
        /// <summary>
        /// Links the result to its invitation; CreateResult compares it with the requested
        /// invitation to tell a found row from an empty fetch, which leaves it Guid.Empty.
        /// </summary>
        public static readonly PropertyInfo<System.Guid> InvitationIdProperty = RegisterProperty<System.Guid>(p => p.InvitationId, "Invitation Id");
        /// <summary>
        /// Both times are nullable; Import stores them in UTC, and Insert and Update send null as
        /// DBNull.
        /// </summary>
        public static readonly PropertyInfo<System.DateTime?> StartTimeProperty = RegisterProperty<System.DateTime?>(p => p.StartTime, "Start Time");
        public static readonly PropertyInfo<System.DateTime?> EndTimeProperty = RegisterProperty<System.DateTime?>(p => p.EndTime, "End Time");
        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(p => p.Title, "Title");
        public static readonly PropertyInfo<string> TitleLangProperty = RegisterProperty<string>(p => p.TitleLang, "Title Lang");
        /// <summary>
        /// Loaded from and saved to the Result column; Import never assigns it, so an imported row
        /// keeps whatever value was fetched, or null for a new one.
        /// </summary>
        public static readonly PropertyInfo<string> InvitationResultProperty = RegisterProperty<string>(p => p.InvitationResult, "Invitation Result");

        //declare properties
        public System.Guid Id
        {
            get { return GetProperty(IdProperty); }
            set { SetProperty(IdProperty, value); }
        }

        public System.Guid InvitationId
        {
            get { return GetProperty(InvitationIdProperty); }
            set { SetProperty(InvitationIdProperty, value); }
        }

        public System.DateTime? StartTime
        {
            get { return GetProperty(StartTimeProperty); }
            set { SetProperty(StartTimeProperty, value); }
        }

        public System.DateTime? EndTime
        {
            get { return GetProperty(EndTimeProperty); }
            set { SetProperty(EndTimeProperty, value); }
        }

        public string Title
        {
            get { return GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }

        public string TitleLang
        {
            get { return GetProperty(TitleLangProperty); }
            set { SetProperty(TitleLangProperty, value); }
        }

        public string InvitationResult
        {
            get { return GetProperty(InvitationResultProperty); }
            set { SetProperty(InvitationResultProperty, value); }
        }


        //get result object having invitation id
        public static Result GetResult(ResultCriteria criteria)
        {
            // Both checks run before the data portal, so a missing criteria object or an empty
            // invitation id never reaches the stored procedure.
            if (criteria == null)
            {
                throw new ArgumentNullException("Criteria received is null");
            }

            if (criteria.InvitationId == Guid.Empty)
            {
                throw new ArgumentNullException("Invitation id is empty");
            }

            // Routes to DataPortal_Fetch(ResultCriteria); when no row matches, the returned object
            // keeps its default values, so InvitationId reads Guid.Empty rather than the object
            // being null.
            return DataPortal.Fetch<Result>(criteria);
        }

        [RunLocal]
        protected void DataPortal_Fetch(ResultCriteria criteria)
        {
            // Throws before any query if the current user is not allowed this invitation, so an
            // unauthorized lookup never opens a connection.
            ValidateHelper.AuthorizeQuestionnaireAndInvitationUsers(criteria.InvitationId.ToString(), true);

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetResultOnUserInvitaion", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The parameter name must match the one the stored procedure declares;
                    // renaming it on only one side breaks the call.
                    cmd.Parameters.AddWithValue("@InvitaionId", criteria.InvitationId).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    // Only the first row is read; a query that returns none leaves every property
                    // at its default.
                    this.Fetch(cmd);
                }
            }

            // Rules are checked after loading, so the broken-rule state reflects the fetched
            // values rather than the defaults.
            BusinessRules.CheckRules();
        }


        /// <summary>
        /// Order matters: the result row is saved first, so this.Id holds the stored id that the
        /// artifact import needs; the invitation is updated next; then each child list is deleted
        /// by invitation before it is imported again, so importing the same invitation twice
        /// replaces its data instead of adding to it.
        /// </summary>
        public void Import(ImportParameter importParam, XElement resultElt, Guid invitationGuid)
        {
            // Every field starts null, so parts missing from the XML are stored as NULL rather
            // than keeping old values from an existing row; CreateResult overwrites each of them.
            UserQuestionnaireResultData resultData = new UserQuestionnaireResultData();
            resultData.InvitationID = invitationGuid.ToString();
            resultData.StartTime = null;
            resultData.EndTime = null;
            resultData.Title = null;
            resultData.TitleLang = null;

            //default values from xml, if exists
            XElement titleElt = importParam.XMLDocumentHelper.GetElement(resultElt, "title");
            // The language comes from the xml:lang attribute (XNamespace.Xml plus "lang"), not
            // from a plain lang attribute; a title without it leaves TitleLang null.
            if (titleElt != null)
            {
                resultData.Title = titleElt.Value;
                var lang = titleElt.Attribute(XNamespace.Xml + "lang");
                if (lang != null)
                {
                    resultData.TitleLang = lang.Value;
                }
            }

            var attr = resultElt.Attribute("start_time");
            if (attr != null)
            {
                // DateTime.Parse throws FormatException on bad text, which stops the import before
                // anything is saved. ToUniversalTime turns a value read with an offset, such as
                // 10:00+02:00, into 08:00 UTC, and treats a value without an offset as server
                // local time.
                DateTime startTime = DateTime.Parse(attr.Value);
                resultData.StartTime = startTime.ToUniversalTime();
            }

            attr = resultElt.Attribute("end_time");
            if (attr != null)
            {
                DateTime endTime = DateTime.Parse(attr.Value);
                resultData.EndTime = endTime.ToUniversalTime();
            }

            //Create result for invitation
            var newResult = CreateResult(invitationGuid.ToString(), resultData);

            //Update new ID
            this.Id = newResult.Id;
            // Together with Id above, this mirrors the saved row onto this instance, which the
            // test action and questionnaire imports below receive directly.
            this.Title = newResult.Title;
            this.TitleLang = newResult.TitleLang;
            this.StartTime = newResult.StartTime;
            this.EndTime = newResult.EndTime;



            //If invitation is submitted for time 1, NumOfChances should be set to 0 even if it was specified in the original questionnaire
            //Pick the invitation for invitation guid
            InvitationInfoCriteria invitationCriteria = new InvitationInfoCriteria();
            // The invitation is loaded again here, separately from the lookup inside CreateResult,
            // and is saved with its new status below.
            invitationCriteria.InivitationID = invitationGuid;
            invitations invitation = invitations.Getinvitations(invitationCriteria);

            // The result row has already been saved by CreateResult when this check throws.
            if (invitation == null || invitation.InvitationGUID == Guid.Empty)
            {
                Logger.Instance.Error("Invitation ID not valid");
                throw new Exception("Invitation ID not valid");
            }

            // status is fixed to Submitted, so the block below runs on every import and the
            // invitation always ends up submitted.
            QuestionnaireStatus status = QuestionnaireStatus.Submitted;
            if (status == QuestionnaireStatus.Submitted)
            {
                invitation.IsSubmitted = true;

                var currentNumOfChances = invitation.NumOfChances;

                // Compares against the status the invitation had before this import, because
                // Status is only assigned after this block. Example: NumOfChances 3 on an
                // invitation that is already Submitted becomes 2; on an invitation in any other
                // status it stays 3; 0 or null is left unchanged.
                if (currentNumOfChances > 0 && currentNumOfChances != null && invitation.Status == (int)QuestionnaireStatus.Submitted)
                {
                    invitation.NumOfChances = invitation.NumOfChances - 1;
                }
            }
            invitation.Status = (int)status;

            //changes to invitation should be saved
            invitation.Save();

            //Import too all result child element
            
            //Import Artifact Result
            ArtifactResultList.DeleteArtifactResultRelatedData(invitationGuid);
            // Each Delete...RelatedData call clears rows for the whole invitation before the
            // matching list is rebuilt from resultElt. The lists get different context: the result
            // id as text here, resultData for questions, and this object plus the invitation guid
            // for the last two.
            ArtifactResultList artifactResultList = ArtifactResultList.NewArtifactResultList();
            artifactResultList.Import(importParam, resultElt, this.Id.ToString());

            //Import Question Result
            QuestionResultList.DeleteQuestionResultRelatedData(invitationGuid);
            QuestionResultList questionResultList = QuestionResultList.NewQuestionResultList();
            questionResultList.Import(importParam, resultElt, resultData);

            //Import Test Action Result
            TestActionResultList.DeleteTestActionResultRelatedData(invitationGuid);
            TestActionResultList testActionResultList = TestActionResultList.NewTestActionResultList();
            testActionResultList.Import(importParam, resultElt, this, invitationGuid);

            //Import Questionnaire Result
            QuestionnaireResultList.DeleteQuestionnaireResultRelatedData(invitationGuid);
            QuestionnaireResultList questionnaireResultList = QuestionnaireResultList.NewQuestionnaireResultList();
            questionnaireResultList.Import(importParam, resultElt, this, invitationGuid);
        }


        //imports with child element 
        private Result CreateResult(string invitationId, UserQuestionnaireResultData resultData)
        {
            // new Guid throws FormatException on text that is not a GUID; Import passes
            // invitationGuid.ToString(), which parses back to the same value.
            var invitation_guid = new Guid(invitationId);

            //Pick the invitation for invitation guid
            invitations invitation = invitations.Getinvitations(invitation_guid);

            if (invitation == null || invitation.InvitationGUID == Guid.Empty)
            {
                Logger.Instance.Error("Invitation ID not valid");
                throw new Exception("Invitation ID not valid");
            }

            ResultCriteria resultCriteria = new ResultCriteria();
            resultCriteria.InvitationId = invitation_guid;
            // The authorization inside DataPortal_Fetch runs here, so a user without rights fails
            // before anything is written.
            Result result = Result.GetResult(resultCriteria);

            // result already exist for the invitaion
            if (result.InvitationId == invitation_guid)
            {
                // An empty fetch leaves InvitationId as Guid.Empty, so a match means an existing
                // row, which Save will update.
                Logger.Instance.Write(LogMessageLevels.Debug, "Result exists for Invitation ID '{0}', Updating values.", new object[] { invitation_guid.ToString() });
            }
            else//result does not exist.. 
            {
                Logger.Instance.Write(LogMessageLevels.Debug, "Result does not exist for Invitation ID '{0}'", new object[] { invitation_guid.ToString() });

                //Create new result
                result = Result.NewResult();

                // A fetched object counts as existing for Save even when it is empty, so a fresh
                // one from NewResult is used instead, and Save sends it to DataPortal_Insert; its
                // Id is replaced with another new Guid.
                result.InvitationId = invitation_guid;
                result.Id = Guid.NewGuid();
            }

            // Set values
            result.StartTime = null;
            // The times are cleared first, so importing again without a time attribute removes a
            // previously stored time.
            if (resultData.StartTime.HasValue)
            {
                result.StartTime = resultData.StartTime;
            }

            result.EndTime = null;
            if (resultData.EndTime.HasValue)
            {
                result.EndTime = resultData.EndTime;
            }

            // Copied as given; DataPortal_Insert and DataPortal_Update store an empty string as
            // NULL.
            result.Title = resultData.Title;
            result.TitleLang = resultData.TitleLang;

            //Save changes
            result.Save();

            // Import reads Id, Title, TitleLang and both times from this object.
            return result;
        }

        /// <summary>
        /// A string that parses as a GUID is returned as that GUID; any other string is looked up
        /// as a user, and that user's UserGUID is returned.
        /// </summary>
        private Guid GetUserID(string userId)
        {
            Guid userGuid = Guid.Empty;
            if (!Guid.TryParse(userId, out userGuid))
            {
                users user = users.Getusers(userId);
                userGuid = user.UserGUID;
            }

            return userGuid;
        }


        public static bool ValidateResultForUser(Guid resultID, string userSID)
        {
            try
            {
                // false tells GetManager that the first argument is a connection string rather
                // than a configured database name; the manager may reuse an open connection within
                // the same context.
                using (var ctx = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
                {
                    using (var cmd = SQLHelper.GetCommand("RAM.ValidateResultForUser", ctx.Connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@resultID", resultID));
                        cmd.Parameters.Add(new SqlParameter("@userSID", userSID));

                        // The procedure's RETURN value is read through a ReturnValue parameter;
                        // any nonzero value, such as 1 or -1, counts as valid and 0 as not valid.
                        SqlParameter returnParameter = new SqlParameter("@Return_Value", DbType.Int32);
                        returnParameter.Direction = ParameterDirection.ReturnValue;

                        cmd.Parameters.Add(returnParameter);
                        cmd.ExecuteNonQuery();
                        int returnValue = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());

                        return (returnValue == 0 ? false : true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown unchanged, so callers still see the original
                // exception and its stack.
                Logger.Instance.Error(ex, "Error while validating result for user.");
                throw;
            }
        }
        #endregion

        #region Factory Methods

        public static Result NewResult()
        {
            // Runs DataPortal_Create, which gives a new Id and null text values.
            return DataPortal.Create<Result>();
        }

        public static Result GetResult(System.Guid id)
        {
            // Unlike the criteria overload, this path runs no invitation rights check and is not
            // marked RunLocal.
            return DataPortal.Fetch<Result>(id);
        }

        public static void DeleteResult(System.Guid id)
        {
            // Routes to DataPortal_Delete, which requires an admin or power user.
            DataPortal.Delete<Result>(id);
        }

        private Result()
        {
            /* require use of factory methods */
        }

        #endregion

        #region Data Access

        [RunLocal]
        protected override void DataPortal_Create()
        {
            // InvitationId stays Guid.Empty and both times stay null until a caller sets them, as
            // CreateResult does.
            LoadProperty(IdProperty, System.Guid.NewGuid());
            LoadProperty(TitleProperty, null);
            LoadProperty(TitleLangProperty, null);
            LoadProperty(InvitationResultProperty, null);

            var args = new DataPortalHookArgs();
            base.DataPortal_Create();
        }

        protected void DataPortal_Fetch(System.Guid id)
        {
            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, id);

                    this.Fetch(cmd);
                }
            }

            BusinessRules.CheckRules();
        }

        private void Fetch(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                if (dr.Read())
                {
                    this.Fetch(dr);
                }
            }
        }

        private void Fetch(SafeDataReader dr)
        {
            LoadProperty(IdProperty, dr.GetGuid("Id"));
            LoadProperty(InvitationIdProperty, dr.GetGuid("InvitationId"));
            LoadProperty(StartTimeProperty, (System.DateTime?)dr.GetValue("StartTime"));
            LoadProperty(EndTimeProperty, (System.DateTime?)dr.GetValue("EndTime"));
            // Null text columns load as null, never as empty strings.
            LoadProperty(TitleProperty, !dr.IsDBNull("Title") ? dr.GetString("Title") : null);
            LoadProperty(TitleLangProperty, !dr.IsDBNull("TitleLang") ? dr.GetString("TitleLang") : null);
            // The Result column feeds InvitationResult.
            LoadProperty(InvitationResultProperty, !dr.IsDBNull("Result") ? dr.GetString("Result") : null);

            var args = new DataPortalHookArgs(dr);
        }

        [RunLocal]
        protected override void DataPortal_Insert()
        {
            // Authorization uses the stored InvitationId, so it must be set before Save; an object
            // fresh from NewResult still holds Guid.Empty.
            ValidateHelper.AuthorizeQuestionnaireAndInvitationUsers(this.ReadProperty(InvitationIdProperty).ToString(), true);

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.AddResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;


                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@InvitationId", ReadProperty(InvitationIdProperty)).DbType = DbType.Guid;
                    // Null times and null or empty titles are sent as DBNull. Example: a Title of
                    // "" is stored as NULL, while an InvitationResult of "" is stored as an empty
                    // string, since that value is only tested for null.
                    cmd.Parameters.AddWithValue("@StartTime", ReadProperty(StartTimeProperty) == null ? DBNull.Value : (object)ReadProperty(StartTimeProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@EndTime", ReadProperty(EndTimeProperty) == null ? DBNull.Value : (object)ReadProperty(EndTimeProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@Title", string.IsNullOrEmpty(ReadProperty(TitleProperty)) ? DBNull.Value : (object)ReadProperty(TitleProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@TitleLang", string.IsNullOrEmpty(ReadProperty(TitleLangProperty)) ? DBNull.Value : (object)ReadProperty(TitleLangProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Result", ReadProperty(InvitationResultProperty) == null ? (object)DBNull.Value : ReadProperty(InvitationResultProperty)).DbType = DbType.String;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        [RunLocal]
        protected override void DataPortal_Update()
        {
            ValidateHelper.AuthorizeQuestionnaireAndInvitationUsers(this.ReadProperty(InvitationIdProperty).ToString(), true);

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.UpdateResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;


                    // Matches the row by Id and sends the same values as the insert, under the
                    // same null rules.
                    cmd.Parameters.AddWithValue("@Id", ReadProperty(IdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@InvitationId", ReadProperty(InvitationIdProperty)).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@StartTime", ReadProperty(StartTimeProperty) == null ? DBNull.Value : (object)ReadProperty(StartTimeProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@EndTime", ReadProperty(EndTimeProperty) == null ? DBNull.Value : (object)ReadProperty(EndTimeProperty)).DbType = DbType.DateTime;
                    cmd.Parameters.AddWithValue("@Title", string.IsNullOrEmpty(ReadProperty(TitleProperty)) ? DBNull.Value : (object)ReadProperty(TitleProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@TitleLang", string.IsNullOrEmpty(ReadProperty(TitleLangProperty)) ? DBNull.Value : (object)ReadProperty(TitleLangProperty)).DbType = DbType.String;
                    cmd.Parameters.AddWithValue("@Result", ReadProperty(InvitationResultProperty) == null ? (object)DBNull.Value : ReadProperty(InvitationResultProperty)).DbType = DbType.String;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        protected override void DataPortal_DeleteSelf()
        {
            // Goes through DataPortal_Delete, so deleting itself gets the same admin or power user
            // check.
            DataPortal_Delete(this.Id);
        }

        [RunLocal]
        protected void DataPortal_Delete(System.Guid id)
        {
            // The role check runs before the connection opens, so an unauthorized delete leaves
            // the database untouched.
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            using (var ctx = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.DeleteResult", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", id).DbType = DbType.Guid;

                    DataPortalHookArgs args = new DataPortalHookArgs(cmd, id);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
