/*
 * Handles end-user assessments as an Assessment subclass: it schedules them, updates them and
 * sends invitations to users and to the members of Active Directory groups. SendInvitations drives
 * CreateInvitations. Direct users are handled first, then each group, which gets its own
 * invitation; the group's members get invitations that share the group's GUID. Every invitation is
 * mapped to every parent questionnaire section of DocumentId. When a questionnaire schedule id is
 * given, AddNewInvitation also checks users against AD and collects the misses, which are stored
 * as run data. The minimum passing percentage is held as a fraction and converted to and from the
 * whole percent in InvitationInfo. A static entry point records an assessment's last access date
 * through DataPortal_Fetch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.Serialization;
using Csla;
using Csla.Data;
using RAM.AssetSystemLib;
using RAMServices.Definitions;
using Alvovio.AM.Business.ADModel;
using Alvovio.AM.Business.AMAssetSystem;
using Alvovio.AM.Business.DTO;
using Alvovio.AM.Business.Utils;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class UserAssessment : Assessment
    {
        /// <summary>
        /// Percentage of correct responses required to pass the end user assessment.
        /// </summary>
        public static readonly PropertyInfo<decimal?> MinimuPassingPercentageProperty =
            RegisterProperty<decimal?>(typeof (UserAssessment),
                                       new PropertyInfo<decimal?>("MinimuPassingPercentage Object"));

        /// <summary>
        /// Holds a fraction, not a percent: UpdateAssessment stores 80 as 0.8, and
        /// GetInvitationInfo turns it back into 80. GetProperty and SetProperty apply CSLA
        /// authorization and change tracking.
        /// </summary>
        public decimal? MinimumPassingPercentage
        {
            get { return GetProperty(MinimuPassingPercentageProperty); }
            set { SetProperty(MinimuPassingPercentageProperty, value); }
        }

        /// <summary>
        /// The argument must be a UserAssessmentInvitationInfo with at least one user, or
        /// ValidateInvitationInfo throws. The assessment is saved before the invitation template is
        /// built from the serialized info.
        /// </summary>
        public override void ScheduleInvitations(InvitationInfo invitationInfoData)
        {
            var invitationInfo = invitationInfoData as UserAssessmentInvitationInfo;
            ValidateInvitationInfo(invitationInfo);
            try
            {
                if (ScheduelInfo == null)
                {
                    var updatedScheduleInfo = ScheduelInfo.ScheduleTime;
                }
                Save();
                string invitationInfoXML = Helper.SerializeToXML(invitationInfo);
                // The template name includes the assessment's CreatedDate, for example "User
                // Assessment invitation template[<CreatedDate>]".
                string assessmentName = "User Assessment invitation template[" + CreatedDate + "]";
                Guid invitationTemplateId = CreateInvitationTemplate(assessmentName, invitationInfoXML);
                //If the invitation template in not present  then schedule band will not be created
                if (invitationTemplateId == Guid.Empty)
                {
                    throw new NullReferenceException("Invitation template is empty");
                }
                //Schedule Assessment based on schedule type.
                if (ScheduelInfo.Type == ScheduleType.RunOnce)
                {
                    CreateAssessmentScheduleRunOnce(invitationTemplateId, ScheduelInfo.ScheduleTime);
                }
                else
                {
                    throw new NotSupportedException("Schedule type not supported");
                }

                Logger.Instance.Write(LogMessageLevels.Information,
                                      " Updating assessment status as Schudule for Assessment id '{0}'", AssessmentId);
                // The status is set to Scheduled only after the template and the schedule band are
                // both created.
                UpdateAssessmentStatus(AssessmentId, (int)DBAssessmentStatus.Scheduled);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "An error ocurred while scheduling invitation for User Assessment");
                // The bare throw keeps the original stack trace after the error is logged.
                throw;
            }
        }

        public override void UpdateAssessment(InvitationInfo invitationInfoData, ScheduleInfo scheduleInfo)
        {
            try
            {
                var invitationInfo = invitationInfoData as UserAssessmentInvitationInfo;
                this.EnableDelegation = false;
                // The percent from the UI is stored as a fraction: 80 gives 0.8, and 0 or a
                // negative value gives 0.
                this.MinimumPassingPercentage = invitationInfo.MinimumPassingPercentage > 0
                                                    ? (decimal) invitationInfo.MinimumPassingPercentage/100
                                                    : 0;
                this.ShowOnlyAfterLastAttemptChecked = invitationInfo.ShowCorrectAnswersAfterLastAttempt;
                // Reduces the count by one and writes it both to the assessment and back into
                // invitationInfo: 3 becomes 2, and 0 stays 0. The serialized or sent info
                // therefore carries the reduced value.
                invitationInfo.NumOfExtraChances = this.NumberOfExtraChances =
                                                   (byte)
                                                   (invitationInfo.NumOfExtraChances > 0
                                                        ? invitationInfo.NumOfExtraChances - 1
                                                        : 0);

                ValidateInvitationInfo(invitationInfo);

                // With a schedule, the info is only stored for the scheduled run; without one,
                // invitations are handled now.
                if (scheduleInfo != null)
                {
                    string invitationInfoXML = Helper.SerializeToXML(invitationInfo);
                    UpdateScheduledAssessmentInfo(invitationInfoXML, scheduleInfo);

                    Save();
                }
                else
                {
                    // This can empty the user list after validation has passed, which is why the
                    // count is checked again before sending.
                    RemoveAlreadyAddedAttester(invitationInfo);
                    if (invitationInfo.UserInfoList != null && invitationInfo.UserInfoList.Count > 0)
                        SendInvitations(invitationInfo);
                    else
                    {
                        // When every listed user had already been invited, the assessment and
                        // invitation settings are still saved, but no mail goes out.
                        Save();
                        UpdateInvitaions(invitationInfo);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "An error ocurred while updating user assessment");
                throw;
            }
        }

        /// <summary>
        /// A non-null questionnaireScheduleId marks a scheduled run. Only then is an error list
        /// created, and only with that list does AddNewInvitation check AD and skip users already
        /// recorded as missing.
        /// </summary>
        public override void SendInvitations(InvitationInfo invitationInfoData, Guid? questionnaireScheduleId = null)
        {
            var invitationInfo = invitationInfoData as UserAssessmentInvitationInfo;
            ValidateInvitationInfo(invitationInfo);
            try
            {
                var invitationQuestionnaireMapList = InvitationQuestionnaireMapList.NewInvitationQuestionnaireMapList();
                List<ErrorResolveData> errorResolvedList = questionnaireScheduleId == null ? null : new List<ErrorResolveData>();
                CreateInvitations(invitationInfo, invitationQuestionnaireMapList, errorResolvedList);

                if (questionnaireScheduleId != null && errorResolvedList != null)
                {
                    foreach (ErrorResolveData error in errorResolvedList)
                    {
                        Logger.Instance.Error("User '{0}' not found in AD", error.UserName);
                    }

                    // The collected AD misses are serialized to XML and stored against the
                    // schedule run, even when the list is empty.
                    ExecuteStoredProcedure.UpdateQuestionnaireScheduleRunData(new ExecuteStoredProcedure.UpdateQuestionnaireScheduleRunDataCriteria
                        {
                            QuestionnaireScheduleId = questionnaireScheduleId.Value,
                            Data = Helper.SerializeToXML(errorResolvedList)
                        });

                    // If a scheduled run produces no invitations at all, the assessment is flagged
                    // ScheduledSentError and the run fails.
                    if (InvitationsList.Count() == 0)
                    {
                        string message = string.Format("There are no users to send invitation for schedule assessment '{0}'", AssessmentId);
                        Logger.Instance.Error(message);
                        Logger.Instance.Write(LogMessageLevels.Information, "Updating Assessment '{0}' with ERROR status", AssessmentId);
                        UpdateAssessmentStatus(AssessmentId, (int)DBAssessmentStatus.ScheduledSentError);
                        throw new Exception(message);
                    }
                }

                // A manual send saves the whole assessment; a scheduled run calls SaveProperties
                // instead.
                if (questionnaireScheduleId == null)
                {
                    Save();
                }
                else
                {
                    SaveProperties();
                }
                // The invitation-to-questionnaire map is saved after the invitations are updated.
                // Mail notifications and the Sent status follow only once both writes have
                // succeeded.
                UpdateInvitaions(invitationInfo);
                invitationQuestionnaireMapList.Save();
                SendInvitationMailNotifications(invitationInfo);
                Logger.Instance.Write(LogMessageLevels.Information, "Updating Assessment '{0}' with SENT status", AssessmentId);
                UpdateAssessmentStatus(AssessmentId, (int)DBAssessmentStatus.Sent);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "An error ocurred while sending invitation for user assessment");
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the info the UI edits. The stored fraction is converted back to a whole percent
        /// (0.75 gives 75, no value gives 0), and the users already sent this assessment are
        /// listed.
        /// </summary>
        public override InvitationInfo GetInvitationInfo()
        {
            try
            {
                var invitationInfo = new UserAssessmentInvitationInfo();
                SetInvitationInfoFields(invitationInfo);
                invitationInfo.MinimumPassingPercentage = MinimumPassingPercentage.HasValue
                                                              ? Convert.ToByte(MinimumPassingPercentage.Value*100)
                                                              : Convert.ToByte(0);
                invitationInfo.ShowCorrectAnswersAfterLastAttempt = ShowOnlyAfterLastAttemptChecked;

                // fill out user info list
                invitationInfo.UserInfoList = new List<UserInfo>();

                var criteria = new usersList.GetUsersListCriteria {ID = AssessmentId, Type = usersList.GetUsersListCriteriaType.AssessmentSent};
                var userList = usersList.GetusersList(criteria);
                foreach (var users in userList)
                {
                    invitationInfo.UserInfoList.Add(new UserInfo
                    {
                        SID = users.UserSID,
                        Name = users.UserName,
                        DisplayName = users.DisplayName,
                        UserInfoType = users.IsGroup ? UserInfoType.Group : UserInfoType.User,
                        UserLevel = users.UserLevel,
                        Path = users.DN,
                        Email = users.EmailAddress,
                        Enabled = users.Enabled,
                        Comments = users.Comments

                    });
                }

                return invitationInfo;
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "An error ocurred while retreiving invitationInfo for user assessment");
                throw;
            }
        }

        /// <summary>
        /// For each user already sent this assessment, only the first entry with the same SID is
        /// removed because of the break; a SID listed twice in invitationInfo keeps its second
        /// copy.
        /// </summary>
        private void RemoveAlreadyAddedAttester(UserAssessmentInvitationInfo invitationInfo)
        {
            var criteria = new usersList.GetUsersListCriteria { ID = AssessmentId, Type = usersList.GetUsersListCriteriaType.AssessmentSent };
            var userList = usersList.GetusersList(criteria);
            foreach (var users in userList)
            {
                for (int index = 0; index < invitationInfo.UserInfoList.Count; index++)
                {
                    if (users.UserSID == invitationInfo.UserInfoList[index].SID)
                    {
                        invitationInfo.UserInfoList.RemoveAt(index);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Direct users are processed before groups, so IsInvitationAlreadyAddedToList meets a
        /// directly listed user before that user turns up as a group member.
        /// AssignedQuestionnaireCount is the number of parent sections, and the whole questionnaire
        /// is always marked as assigned.
        /// </summary>
        private void CreateInvitations(UserAssessmentInvitationInfo invitationInfo, InvitationQuestionnaireMapList invitationQuestionnaireMapList, IList<ErrorResolveData> errorResolvedList)
        {
            var userInfoGroupsList = new List<UserInfo>();

            var questionnaireSectionIdList = GetParentQuestionnaires();
            invitationInfo.AssignedQuestionnaireCount = questionnaireSectionIdList.Count;
            invitationInfo.IsEntireQuestionnaireAssigned = true;

            // Users which are not part of group
            foreach (UserInfo user in invitationInfo.UserInfoList)
            {
                // Each entry needs a non-null SID. An entry that is neither User nor Group passes
                // validation but gets no invitation.
                ValidateUserInfo(user);

                if (user.UserInfoType == UserInfoType.User)
                {
                    var invitations = AddNewInvitation(invitationInfo, Guid.NewGuid(), user, errorResolvedList);
                    if (invitations != null)
                    {
                        FillInvitationQuestionnaireMap(invitations.InvitationGUID, questionnaireSectionIdList, invitationQuestionnaireMapList);
                    }
                }
                else if (user.UserInfoType == UserInfoType.Group)
                {
                    userInfoGroupsList.Add(user);
                }
            }

            // Users who are part of groups.
            foreach (UserInfo userInfoGroup in userInfoGroupsList)
            {
                // The group invitation and every member invitation share this GUID, which ties the
                // members to their group.
                Guid invitationGroupGuid = Guid.NewGuid();
                var invitations = AddNewInvitation(invitationInfo, invitationGroupGuid, userInfoGroup, errorResolvedList);
                if (invitations != null)
                {
                    FillInvitationQuestionnaireMap(invitations.InvitationGUID, questionnaireSectionIdList,
                                                   invitationQuestionnaireMapList);
                    // Members are expanded only when the group's own invitation was created; a
                    // skipped group adds none of its members.
                    AddNewInvitationForGroupUsers(invitationInfo, userInfoGroup, invitationGroupGuid, invitationQuestionnaireMapList, questionnaireSectionIdList, errorResolvedList);
                }
            }
        }

        /// <summary>
        /// Collects the Ids of the parent questionnaire sections for this assessment's DocumentId,
        /// in the order the list returns them.
        /// </summary>
        private List<string> GetParentQuestionnaires()
        {
            var questionnaireSectionList = QuestionnaireSectionList.GetQuestionnaireSectionList(new QuestionnaireSectionList.ParentQuestionnaireSectionForDocumentIdCriteria(DocumentId));
            var questionnaireSectionIdList = new List<string>();
            foreach (var questionnaireSection in questionnaireSectionList)
            {
                questionnaireSectionIdList.Add(questionnaireSection.Id);
            }
            return questionnaireSectionIdList;
        }

        /// <summary>
        /// Returns null to mean "skip this user". Without an error list (a manual send) the AD
        /// existence check is not done. Any failure is wrapped in AddInvitationException, with the
        /// user's name in the message.
        /// </summary>
        protected virtual invitations AddNewInvitation(UserAssessmentInvitationInfo invitationInfo, Guid invitationGuid, UserInfo userInfo, IList<ErrorResolveData> errorResolvedList = null)
        {
            try
            {
                if (errorResolvedList != null)
                {
                    // A SID already recorded as missing is skipped without asking AD again, so a
                    // user listed directly and through a group is reported once.
                    if (errorResolvedList.Where(o => string.Equals(o.UserSID, userInfo.SID)).Count() > 0)
                    {
                        return null;
                    }

                    if (!ADAccount.IsUserExistsOnSID(userInfo.SID))
                    {
                        errorResolvedList.Add(new ErrorResolveData
                        {
                            UserSID = userInfo.SID,
                            UserName = userInfo.DisplayName,
                            ErrorState = ErrorResolveState.UserNotFound
                        });

                        return null;
                    }
                }
                if(IsInvitationAlreadyAddedToList(userInfo))
                {
                    return null;
                }
                return base.AddNewInvitation(invitationInfo, invitationGuid, userInfo);
            }
            catch (Exception exception)
            {
                string errorMessage = string.Format("An error ocurred while adding invitation for user {0}", userInfo.Name);
                Logger.Instance.Error(exception, errorMessage);
                var addInvitationException = new AddInvitationException(errorMessage, exception);
                throw addInvitationException;
            }
        }

        /// <summary>
        /// The group name must be in "DOMAIN\Group" form. Members are looked up in AD by group name
        /// and domain, and each member gets an invitation under invitationGroupGuid plus its own
        /// questionnaire map rows.
        /// </summary>
        private void AddNewInvitationForGroupUsers(UserAssessmentInvitationInfo invitationInfo, UserInfo groupInfo, Guid invitationGroupGuid, InvitationQuestionnaireMapList invitationQuestionnaireMapList, List<string> questionnaireSectionIdList, IList<ErrorResolveData> errorResolvedList = null)
        {
            var splittedGroupName = SplitGroupNameAndDomainName(groupInfo);

            try
            {
                var userResults = ADHelper.GetUsersFromGroup(splittedGroupName[1], splittedGroupName[0]);

                foreach (SearchResult result in userResults)
                {
                    UserInfo userInfo =
                        CreateUserInfo(result, splittedGroupName[0]);

                    var invitation = AddNewInvitation(invitationInfo, invitationGroupGuid, userInfo, errorResolvedList);
                    if (invitation != null)
                    {
                        FillInvitationQuestionnaireMap(invitation.InvitationGUID, questionnaireSectionIdList, invitationQuestionnaireMapList);
                    }
                }
            }
            catch (AddInvitationException)
            {
                Logger.Instance.Error("An exception ocurred in AddNewInvitationForGroupUsers");
                throw;
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception, "An exception ocurred while getting users from groups");
                throw;
            }
        }

        /// <summary>
        /// Adds one map row per section for the invitation: 3 sections and 4 invitations give 12
        /// rows.
        /// </summary>
        private void FillInvitationQuestionnaireMap(Guid invitationGuid, List<string> questionnaireSectionIdList, InvitationQuestionnaireMapList invitationQuestionnaireMapList)
        {
            foreach (string questionnaireSectionId in questionnaireSectionIdList)
            {
                var invitationQuestionnaireMapNew = invitationQuestionnaireMapList.AddNew();
                invitationQuestionnaireMapNew.InvitationId = invitationGuid;
                invitationQuestionnaireMapNew.QuestionnaireId = questionnaireSectionId;
            }
        }

        /// <summary>
        /// "CORP\Staff" splits into ["CORP", "Staff"]. A name with no backslash or with two
        /// backslashes does not give exactly two parts, so it throws.
        /// </summary>
        private static string[] SplitGroupNameAndDomainName(UserInfo groupInfo)
        {
            var splittedGroupName = groupInfo.Name.Split(new[] { '\\' });
            if (splittedGroupName == null || splittedGroupName.Length != 2)
            {
                string message = string.Format("Invalid group name received in user assessment: {0}", groupInfo.Name);
                Logger.Instance.Error(message);
                throw new Exception(message);
            }
            return splittedGroupName;
        }

        /// <summary>
        /// Builds a User entry from an AD search result, named "domain\samAccountName". It takes
        /// the first "comments" value when present and marks the entry as enabled.
        /// </summary>
        private UserInfo CreateUserInfo(SearchResult searchResult, string domainname)
        {
            var userInfo = new UserInfo();
            userInfo.SID = ADHelper.GetSID(searchResult).ToString();
            userInfo.Name = string.Format("{0}\\{1}", domainname, ADHelper.GetSAMAccountName(searchResult));
            userInfo.DisplayName = ADHelper.GetDisplayName(searchResult);
            userInfo.UserInfoType = UserInfoType.User;

            if ((searchResult.Properties["comments"] != null) && (searchResult.Properties["comments"].Count >= 1))
                userInfo.Comments = (string)searchResult.Properties["comments"][0];
            userInfo.Enabled = true;
            userInfo.Email = ADHelper.GetEmail(searchResult);

            return userInfo;
        }

        /// <summary>
        /// Only a null entry or a null SID is rejected; an empty SID string passes.
        /// </summary>
        private static void ValidateUserInfo(UserInfo user)
        {
            if (user == null)
            {
                string errorMessage = "Null user info received for end user assessment";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            if (user.SID == null)
            {
                string errorMessage = "Null user SID received for end user assessment";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Rejects null info or an empty user list, so every public flow that calls it needs at
        /// least one user.
        /// </summary>
        private void ValidateInvitationInfo(UserAssessmentInvitationInfo invitationInfo)
        {
            if (invitationInfo == null)
            {
                string errorMessage = "Null invitationInfo received for user assessment";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            if (invitationInfo.UserInfoList == null || invitationInfo.UserInfoList.Count <= 0)
            {
                string errorMessage = "Null UserInfoList received for user assessment";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        protected override void LoadAdditionalProperties(SafeDataReader dr)
        {
            LoadProperty(MinimuPassingPercentageProperty, LoadObject("MinimumPassingPercentage", dr));
            LoadProperty(ShowOnlyAfterLastAttemptCheckedProperty, LoadObject("ShowOnlyAfterLastAttemptChecked", dr));
        }

        /// <summary>
        /// A missing percentage is sent as DBNull, so the column is stored as NULL rather than 0.
        /// </summary>
        protected override void AddMinimumPassingPercentage(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@MinimumPassingPercentage",
                                        !ReadProperty(MinimuPassingPercentageProperty).HasValue
                                            ? (object)DBNull.Value
                                            : ReadProperty(MinimuPassingPercentageProperty).Value).DbType = DbType.Decimal;
        }

        /// <summary>
        /// Sets the last access date of the assessment report
        /// </summary>
        /// <param name="Criteria">Value contains the value that is required for setting the last access date of assessment</param>
        public static void SetLastAccessDateOfAssessment(AssessmentCriteria Criteria)
        {
            if (Criteria == null)
            {
                string errorMessage = "Null criteria received to set last assess date of assessment report";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            if (Criteria.AssessmentId == Guid.Empty)
            {
                string errorMessage = "Assessement id is empty";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            // Fetch is called only to run DataPortal_Fetch below, which writes the date; the
            // fetched object is not kept.
            DataPortal.Fetch<UserAssessment>(Criteria);
        }

        protected void DataPortal_Fetch(AssessmentCriteria Criteria)
        {
            ValidateHelper.AuthorizeAdminOrPowerUsers();

            // The false argument tells CSLA's ConnectionManager that the string is a full
            // connection string, not a database name.
            using (var ctx = ConnectionManager<SqlConnection>.GetManager(SQLHelper.GetConnectionString(), false))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.SetLastAccessDateOfAssessment", ctx.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AssessmentId", Criteria.AssessmentId).DbType = DbType.Guid;
                    cmd.Parameters.AddWithValue("@LastAccessDate", Criteria.LastAccessDate).DbType = DbType.DateTime;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Serializable so it can cross the data portal as the Fetch criteria.
        /// </summary>
        [Serializable]
        public class AssessmentCriteria
        {
            public Guid AssessmentId { get; set; }

            public DateTime LastAccessDate { get; set; }
        }

        public class AddInvitationException : Exception
        {
            public AddInvitationException()
            {
            }

            public AddInvitationException(string message) : base(message)
            {
            }

            public AddInvitationException(string message, Exception inner) : base(message, inner)
            {
            }

            /// <summary>
            /// The serialization constructor lets the exception be rebuilt when it is deserialized.
            /// </summary>
            protected AddInvitationException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }
    }
}
