using System;
using System.Data;
using System.Data.SqlClient;

using Alvovio.AM.Business.Utils;

using Csla;
using Csla.Data;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alvovio.Logging;

using System.Text;


namespace Alvovio.AM.Business
{
    [Serializable]
    public class UserInvitationQuestionaire : BusinessBase<UserInvitationQuestionaire>, IUserInvitationQuestinnaire
    {

        #region Constructor

        #endregion

        #region Business Methods Implementations

        public static readonly PropertyInfo<Guid> OCILIdProperty = RegisterProperty<Guid>(p => p.OCILId, "OCIL Id");
        /// <summary>
        /// Gets or sets the OCIL Id property.
        /// </summary>
        /// <value>The OCIL Id.</value>
        public Guid OCILId
        {
            get { return GetProperty(OCILIdProperty); }
            set { SetProperty(OCILIdProperty, value); }
        }

        public static readonly PropertyInfo<Guid> InvitationGUIDProperty = RegisterProperty<Guid>(p => p.InvitationGUID, "Invitation GUID");
        /// <summary>
        /// Gets or sets the invitation GUID property.
        /// </summary>
        /// <value>The invitation GUID.</value>
        public Guid InvitationGUID
        {
            get { return GetProperty(InvitationGUIDProperty); }
            set { SetProperty(InvitationGUIDProperty, value); }
        }

        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(p => p.Title, "OCIL Title");
        /// <summary>
        /// Gets or sets the Title property.
        /// </summary>
        /// <value>The Title.</value>
        public string Title
        {
            get { return GetProperty(TitleProperty); }
            set { SetProperty(TitleProperty, value); }
        }

        public static readonly PropertyInfo<String> WelcomeTextProperty = RegisterProperty<String>(p => p.WelcomeText, "Welcome Text");
        /// <summary>
        /// Gets or sets the Welcome Text property.
        /// </summary>
        /// <value>The Welcome Text.</value>
        public String WelcomeText
        {
            get
            {
                return GetProperty(WelcomeTextProperty);
            }
            set
            {
                SetProperty(WelcomeTextProperty, value);
            }
        }

        public static readonly PropertyInfo<string> InvitationNameProperty = RegisterProperty<string>(p => p.InvitationName, "Invitation Name");
        /// <summary>
        /// Gets or sets the Invitation Name property.
        /// </summary>
        /// <value>The Invitation Name.</value>
        public string InvitationName
        {
            get { return GetProperty(InvitationNameProperty); }
            set { SetProperty(InvitationNameProperty, value); }
        }

        public static readonly PropertyInfo<String> SenderProperty = RegisterProperty<String>(p => p.Sender, "Sender");
        /// <summary>
        /// Gets or sets the Sender property.
        /// </summary>
        /// <value>The Sender.</value>
        public String Sender
        {
            get
            {
                return GetProperty(SenderProperty);
            }
            set
            {
                SetProperty(SenderProperty, value);
            }
        }

        public static readonly PropertyInfo<DateTime?> CreatedDateProperty = RegisterProperty<DateTime?>(p => p.CreatedDate, "Created Date");
        /// <summary>
        /// Gets or sets the Created Date property.
        /// </summary>
        /// <value>The Creation Date.</value>
        public DateTime? CreatedDate
        {
            get { return GetProperty(CreatedDateProperty); }
            set { SetProperty(CreatedDateProperty, value); }
        }

        /// <summary>
        /// The last accessed date property
        /// </summary>
        public static readonly PropertyInfo<DateTime?> LastAccessedDateProperty = RegisterProperty<DateTime?>(p => p.LastAccessedDate, "Last Accessed Date");
        /// <summary>
        /// Gets or sets the LastAccessedDate value
        /// </summary>
        public DateTime? LastAccessedDate
        {
            get { return GetProperty(LastAccessedDateProperty); }
            set { SetProperty(LastAccessedDateProperty, value); }
        }

        public static readonly PropertyInfo<DateTime?> DueDateProperty = RegisterProperty<DateTime?>(p => p.DueDate, "Due Date");
        /// <summary>
        /// Gets or sets the Due Date property.
        /// </summary>
        /// <value>The Expiration Date.</value>
        public DateTime? DueDate
        {
            get { return GetProperty(DueDateProperty); }
            set { SetProperty(DueDateProperty, value); }
        }

        public static readonly PropertyInfo<Int32> NumOfAttemptsProperty = RegisterProperty<Int32>(p => p.NumOfAttempts, "Num Of Attempts");
        /// <summary>
        /// Gets or sets the Num Of Attempts property.
        /// </summary>
        /// <value>The Num Of Attempts.</value>
        public Int32 NumOfAttempts
        {
            get { return GetProperty(NumOfAttemptsProperty); }
            set { SetProperty(NumOfAttemptsProperty, value); }
        }

        public static readonly PropertyInfo<Int32?> NumOfChancesProperty = RegisterProperty<Int32?>(p => p.NumOfChances, "Num Of Chances");
        /// <summary>
        /// Gets or sets the Num Of Chances property.
        /// </summary>
        /// <value>The Num Of Chances.</value>
        public Int32? NumOfChances
        {
            get { return GetProperty(NumOfChancesProperty); }
            set { SetProperty(NumOfChancesProperty, value); }
        }

        public static readonly PropertyInfo<int> TotalAllowedChancesProperty = RegisterProperty<int>(p => p.TotalAllowedChances, "Total Allowed Chances");
        /// <summary>
        /// Gets or sets the Total Allowed Chances property.
        /// </summary>
        /// <value>The Total Allowed Chances.</value>
        public int TotalAllowedChances
        {
            get { return GetProperty(TotalAllowedChancesProperty); }
            set { SetProperty(TotalAllowedChancesProperty, value); }
        }

        public static readonly PropertyInfo<double?> PassingPercentProperty = RegisterProperty<double?>(p => p.PassingPercent, "Passing Percent");
        /// <summary>
        /// Gets or sets the Passing Percent property.
        /// </summary>
        /// <value>The passing Percent.</value>
        public double? PassingPercent
        {
            get { return GetProperty(PassingPercentProperty); }
            set { SetProperty(PassingPercentProperty, value); }
        }

        public static readonly PropertyInfo<bool> CanDelegateProperty = RegisterProperty<bool>(p => p.CanDelegate, "Can Delegate");
        /// <summary>
        /// Gets or sets the Can Delegate property.
        /// </summary>
        /// <value>The CanDelegate.</value>
        public bool CanDelegate
        {
            get { return GetProperty(CanDelegateProperty); }
            set { SetProperty(CanDelegateProperty, value); }
        }

        public static readonly PropertyInfo<int> StatusProperty = RegisterProperty<int>(p => p.Status, "Status");
        /// <summary>
        /// Gets or sets the Status property.
        /// </summary>
        /// <value>The Status.</value>
        public int Status
        {
            get { return GetProperty(StatusProperty); }
            set { SetProperty(StatusProperty, value); }
        }


        public static readonly PropertyInfo<string> InvitationDescProperty = RegisterProperty<string>(p => p.InvitationDesc, "Invitation Description");
        /// <summary>
        /// Gets or sets the Invitation Description property.
        /// </summary>
        /// <value>The Invitation Description.</value>
        public string InvitationDesc
        {
            get { return GetProperty(InvitationDescProperty); }
            set { SetProperty(InvitationDescProperty, value); }
        }

        public static readonly PropertyInfo<string> QuestionnaireDescProperty = RegisterProperty<string>(p => p.QuestionnaireDesc, "Questionnaire Description");
        /// <summary>
        /// Gets or sets the Questionnaire Description property.
        /// </summary>
        /// <value>The Questionnaire Description.</value>
        public string QuestionnaireDesc
        {
            get { return GetProperty(QuestionnaireDescProperty); }
            set { SetProperty(QuestionnaireDescProperty, value); }
        }

        public static readonly PropertyInfo<DateTime?> StartDateProperty = RegisterProperty<DateTime?>(p => p.StartDate, "Start Date");
        /// <summary>
        /// Gets or sets the Start Date property.
        /// </summary>
        /// <value>The Start Date.</value>
        public DateTime? StartDate
        {
            get { return GetProperty(StartDateProperty); }
            set { SetProperty(StartDateProperty, value); }
        }

        public static readonly PropertyInfo<int> QuestionsCountProperty = RegisterProperty<int>(p => p.QuestionsCount, "Questions Count");
        /// <summary>
        /// Gets or sets the Questions Count property.
        /// </summary>
        /// <value>The Questions Count.</value>
        public int QuestionsCount
        {
            get { return GetProperty(QuestionsCountProperty); }
            set { SetProperty(QuestionsCountProperty, value); }
        }

        public static readonly PropertyInfo<int> AnswersCountProperty = RegisterProperty<int>(p => p.AnswersCount, "Answers Count");
        /// <summary>
        /// Gets or sets the Answers Count property.
        /// </summary>
        /// <value>The Answers Count.</value>
        public int AnswersCount
        {
            get { return GetProperty(AnswersCountProperty); }
            set { SetProperty(AnswersCountProperty, value); }
        }

        public static readonly PropertyInfo<byte> AssessmentTypeIdProperty = RegisterProperty<byte>(p => p.AssessmentTypeId, "Assessment Type Id");
        /// <summary>
        /// Gets or sets the Assessment Type Id property.
        /// </summary>
        /// <value>The Assessment Type Id.</value>
        public byte AssessmentTypeId
        {
            get { return GetProperty(AssessmentTypeIdProperty); }
            set { SetProperty(AssessmentTypeIdProperty, value); }
        }

        public static readonly PropertyInfo<string> WorkflowCommentsProperty = RegisterProperty<string>(p => p.WorkflowComments, "Workflow Comments");
        /// <summary>
        /// There is no setter, so the value comes only from LoadProperty during a fetch.
        /// </summary>
        public string WorkflowComments
        {
            get { return GetProperty(WorkflowCommentsProperty); }
        }

        /// <summary>
        /// The workflow action property
        /// </summary>
        public static readonly PropertyInfo<byte> WorkflowActionProperty = RegisterProperty<byte>(p => p.WorkflowAction, "Workflow Action");
        /// <summary>
        /// Gets the value of workflow action
        /// </summary>
        public byte WorkflowAction
        {
            // The value is read-only and is set only from the WorkflowAction column during a
            // fetch.
            get { return GetProperty(WorkflowActionProperty); }
        }

        /// <summary>
        /// The workflow action performed by property
        /// </summary>
        public static readonly PropertyInfo<string> WorkflowActionPerformedByProperty = RegisterProperty<string>(p => p.WorkflowActionPerformedBy, "Workflow Action Performed By");

        /// <summary>
        /// Gets the value of  Workflow Action performed by
        /// </summary>
        public string WorkflowActionPerformedBy
        {
            // The value is read-only and is filled from WorkflowActionPerformedBy during a fetch.
            get { return GetProperty(WorkflowActionPerformedByProperty); }
        }

        /// <summary>
        /// The delegated by property
        /// </summary>
        public static readonly PropertyInfo<string> DelegatedByProperty = RegisterProperty<string>(p => p.DelegatedBy, "DelegatedBy");
        /// <summary>
        /// Gets or sets the DelegatedBy value
        /// </summary>
        public string DelegatedBy
        {
            get { return GetProperty(DelegatedByProperty); }
            set { SetProperty(DelegatedByProperty, value); }
        }


        public static readonly PropertyInfo<bool> IsSubmittedProperty = RegisterProperty<bool>(p => p.IsSubmitted, "Is Submitted");
        /// <summary>
        /// Gets or sets the Is Submitted property.
        /// </summary>
        /// <value>The Is Submitted.</value>
        public bool IsSubmitted
        {
            get { return GetProperty(IsSubmittedProperty); }
            set { SetProperty(IsSubmittedProperty, value); }
        }

        /// <summary>
        /// The Delegated Comments property
        /// </summary>
        public static readonly PropertyInfo<string> DelegatedCommentsProperty = RegisterProperty<string>(p => p.DelegatedComments, "DelegatedComments");
        /// <summary>
        /// Gets or sets the DelegatedComments value
        /// </summary>
        public string DelegatedComments
        {
            get { return GetProperty(DelegatedCommentsProperty); }
            set { SetProperty(DelegatedCommentsProperty, value); }
        }


        public static readonly PropertyInfo<bool> IsDelegatedProperty = RegisterProperty<bool>(p => p.IsDelegated, "Is Delegated");
        /// <summary>
        /// Gets or sets the Is Delegated property.
        /// </summary>
        /// <value>The Is Delegated</value>
        public bool IsDelegated
        {
            get { return GetProperty(IsDelegatedProperty); }
            set { SetProperty(IsDelegatedProperty, value); }
        }
        
        public static readonly PropertyInfo<Guid> ResultIDProperty = RegisterProperty<Guid>(p => p.ResultID, "Result ID");
        /// <summary>
        /// Result ID.
        /// </summary>
        public Guid ResultID
        {
            get { return GetProperty(ResultIDProperty); }
            set { SetProperty(ResultIDProperty, value); }
        }


        public static readonly PropertyInfo<String> InvitationResultProperty = RegisterProperty<String>(p => p.InvitationResult, "InvitationResult");
        /// <summary>
        /// InvitationResult.
        /// </summary>
        public String InvitationResult
        {
            get { return GetProperty(InvitationResultProperty); }
            set { SetProperty(InvitationResultProperty, value); }
        }


        #endregion

        #region Factory Methods

        /// <summary>
        /// Gets the questionnaire.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <returns></returns>
        public static UserInvitationQuestionaire GetQuestionnaire(UserInvitationQuestionaireCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException("Criteria parameter is null");
            }

            // The checks run in order: null criteria, then an empty id, then an id that does not
            // match the Helper.IsGuid pattern. Only an id that passes all three goes to the data
            // portal.
            if (String.IsNullOrEmpty(criteria.InvitationID))
            {
                throw new ArgumentNullException("Invitation Id is empty or null");
            }

            // This check rejects a malformed id before the data portal call, so the parse in
            // FetchQuestionnaireInfoForUser sees the formats this pattern allows.
            if (!Helper.IsGuid.IsMatch(criteria.InvitationID))
            {
                throw new FormatException("Invitation Id is not valid GUID");
            }
            
            // The data portal routes this call to DataPortal_Fetch with the same criteria object.
            return DataPortal.Fetch<UserInvitationQuestionaire>(criteria);

        }
        /// <summary>
        /// Gets the allowed reattempts for an invitation
        /// </summary>
        /// <param name="invitationGuid"></param>
        /// <returns></returns>
        public static int GetReAttemptsForInvitation(Guid invitationGuid)
        {
            // The connection manager is disposed when the method leaves, including when
            // ExecuteScalar throws.
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                // This uses a plain text call to a scalar function, not a stored procedure. The
                // CommandType below must therefore stay Text.
                string sql = "select [RAM].[GetNumberOfReattemptsForInvitation](@InvitationId)";
                using (SqlCommand cmd = SQLHelper.GetCommand(sql, connMgr.Connection))
                {
                    cmd.CommandType = CommandType.Text;
                    // The DbType is set explicitly so the parameter is sent as uniqueidentifier
                    // and matches the function's argument.
                    cmd.Parameters.AddWithValue("@InvitationId", invitationGuid).DbType = DbType.Guid;
                    // The scalar function must return a non-null int. A NULL result comes back as
                    // DBNull, and the direct cast would throw InvalidCastException.
                    int result = (int)cmd.ExecuteScalar();

                    return result;

                }

            }

        }

        /// <summary>
        /// This builds the object from a reader that another loader already positioned on a row,
        /// and does not open a connection of its own. The state calls must stay in this order: the
        /// object is marked as a child before loading, then marked old so that saving it updates
        /// the record and does not insert one.
        /// </summary>
        internal static UserInvitationQuestionaire GetQuestionnaire(SafeDataReader dr)
        {
            UserInvitationQuestionaire obj = new UserInvitationQuestionaire();

            obj.MarkAsChild();
            obj.Fetch(dr);
            obj.MarkOld();

            // Rules are checked only after all properties are loaded, so validation sees the
            // fetched values.
            obj.BusinessRules.CheckRules();
            return obj;
        }

        #endregion

        #region server-side code

        /// <summary>
        /// Fetch the data based on the specified criteria
        /// </summary>
        /// <param name="criteria"></param>
        protected void DataPortal_Fetch(UserInvitationQuestionaireCriteria criteria)
        {
            try
            {
                // The id reaches this method as a string and is parsed again inside.
                this.FetchQuestionnaireInfoForUser(criteria.InvitationID);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred in FetchQuestionnaireInfoForUser");
                // A bare throw rethrows the original exception with its stack trace, after it is
                // logged.
                throw;
            }
        }

        protected void FetchQuestionnaireInfoForUser(string InvitationID)
        {
            using (SqlConnectionManager connMgr = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (SqlCommand cmd = SQLHelper.GetCommand("RAM.FetchUserOcilQuestionnaireInfo", connMgr.Connection))
                {
                    // StoredProcedure is required here because the command text is a procedure
                    // name, not a statement.
                    cmd.CommandType = CommandType.StoredProcedure;
                    // new Guid throws FormatException if the string is not a GUID. The public
                    // factory checks this first, but this method is protected and can be reached
                    // with an unchecked value. The parameter name must match the procedure's
                    // declared parameter exactly as spelled.
                    cmd.Parameters.Add(new SqlParameter("@InvitaionGUID", new Guid(InvitationID)));

                    DataPortalHookArgs dataPortalHookArgsArg = new DataPortalHookArgs((System.Data.Common.DbCommand)cmd);

                    using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                    {
                        // Every row goes through both Fetch and FetchEx, so if the procedure
                        // returns more than one row, the last row's values are the ones left. If
                        // it returns no rows, every property keeps its default value and no error
                        // is raised.
                        while(dr.Read())
                        {
                            this.Fetch(dr);
                            this.FetchEx(dr);
                        }
                        
                    }
                }
            }
        }

        // Implementation specific, specific fetch logic should go here..
        private void FetchEx(SafeDataReader dr)
        {
            // SafeDataReader already turns NULL into 0 for GetInt32, and the explicit DBNull check
            // gives the same result. A column missing from the result set still throws here,
            // unlike WelcomeText below.
            LoadProperty(QuestionsCountProperty, !dr.IsDBNull("QuestionsCount") ? dr.GetInt32("QuestionsCount") : 0);
            LoadProperty(AnswersCountProperty, !dr.IsDBNull("AnswersCount") ? dr.GetInt32("AnswersCount") : 0);

            try
            {
                // A missing WelcomeText column in the result set surfaces as
                // IndexOutOfRangeException from the reader. It is treated as optional, logged at
                // verbose level, and replaced with an empty string so the fetch still completes. A
                // NULL value in an existing column already comes back as an empty string from
                // SafeDataReader.
                LoadProperty(WelcomeTextProperty, dr.GetString("WelcomeText"));
            }
            catch (IndexOutOfRangeException)
            {
                // Title is used in the log message, which works because Fetch runs before FetchEx
                // for the same row.
                Logger.Instance.Verbose("Unable to get 'WelcomeText' for assessment {0}", this.Title);
                LoadProperty(WelcomeTextProperty, "");
            }
            
            DataPortalHookArgs dataPortalHookArgsArg = new DataPortalHookArgs(dr);
        }

        // common to both the client and the server
        private void Fetch(SafeDataReader dr)
        {
            // The reader is a SafeDataReader, so GetString, GetInt32, GetBoolean and GetByte
            // return empty or zero values for NULL columns instead of throwing. GetGuid on Id and
            // InvitationGUID expects these columns to be present.
            LoadProperty(OCILIdProperty, dr.GetGuid("Id"));
            LoadProperty(InvitationGUIDProperty, dr.GetGuid("InvitationGUID"));
            LoadProperty(InvitationNameProperty, dr.GetString("InvitationName"));
            LoadProperty(TitleProperty, dr.GetString("Title")); 
            LoadProperty(CreatedDateProperty, dr.IsDBNull("CreatedDate") ? (DateTime?)null : dr.GetDateTime("CreatedDate"));
            LoadProperty(SenderProperty, dr.GetString("CreatedBy"));
            LoadProperty(DueDateProperty, dr.IsDBNull("ExpirationDate") ? (DateTime?)null : dr.GetDateTime("ExpirationDate"));
            // SafeDataReader.GetValue returns null for a DBNull column, so a missing pass mark
            // stays null. Unboxing through decimal means the column must come back as SQL decimal
            // or numeric. Any other numeric type fails the cast at runtime.
            LoadProperty(PassingPercentProperty, dr.GetValue("PassingPercent") == null ? (double?)null : (double?)(decimal)(dr.GetValue("PassingPercent")));
            // The unbox to Int32? succeeds only when the column is a SQL int or NULL. A smallint
            // or bigint column would throw InvalidCastException here.
            LoadProperty(NumOfChancesProperty, (Int32?)dr.GetValue("NumOfChances"));
           
            LoadProperty(TotalAllowedChancesProperty, dr.GetInt32("TotalAllowedChances"));
            LoadProperty(StatusProperty, dr.GetInt32("Status"));
            // Attempts used are derived from the total allowed minus the chances left plus one, so
            // the current attempt counts as used. For example, 3 allowed with 1 chance left gives
            // 3 - (1 + 1) = 1. When NumOfChances is null, nothing is subtracted and the result
            // equals TotalAllowedChances. TotalAllowedChances and NumOfChances must be loaded
            // before this line, because it reads them back through their properties.
            LoadProperty(NumOfAttemptsProperty, (TotalAllowedChances - (NumOfChances == null ? 0 : NumOfChances + 1)) == null ? (Int32?)null : (TotalAllowedChances - (NumOfChances == null ? 0 : NumOfChances + 1)).Value);
            LoadProperty(StartDateProperty, dr.IsDBNull("StartDate") ? (DateTime?)null : dr.GetDateTime("StartDate"));
            LoadProperty(CanDelegateProperty, dr.GetBoolean("CanDelegate"));
            LoadProperty(WorkflowCommentsProperty, dr.GetString("WorkflowComments"));
            LoadProperty(WorkflowActionProperty, dr.GetByte("WorkflowAction"));
            LoadProperty(WorkflowActionPerformedByProperty, dr.GetString("WorkflowActionPerformedBy"));
            LoadProperty(DelegatedByProperty, dr.GetString("DelegatedBy"));
            LoadProperty(DelegatedCommentsProperty, dr.GetString("DelegatedComments"));
            LoadProperty(IsDelegatedProperty, dr.GetBoolean("IsDelegated"));
            LoadProperty(AssessmentTypeIdProperty, dr.GetByte("AssessmentTypeId"));
            // A NULL ResultId is stored as Guid.Empty, so callers test for Guid.Empty, not null,
            // to find an invitation with no result.
            LoadProperty(ResultIDProperty, !dr.IsDBNull("ResultId") ? dr.GetGuid("ResultId") : Guid.Empty);
            // Result is kept as null, not empty string, when there is no result. This makes it the
            // one string property here that can be null after a fetch.
            LoadProperty(InvitationResultProperty, !dr.IsDBNull("Result") ? dr.GetString("Result") : null);
            LoadProperty(LastAccessedDateProperty, dr.IsDBNull("LastAccessedDate") ? (DateTime?)null : dr.GetDateTime("LastAccessedDate"));
            // A NULL IsSubmitted counts as not submitted.
            LoadProperty(IsSubmittedProperty, !dr.IsDBNull("IsSubmitted") ? dr.GetBoolean("IsSubmitted") : false);
            
            DataPortalHookArgs dataPortalHookArgsArg = new DataPortalHookArgs(dr);
        }
        #endregion
    }
}
