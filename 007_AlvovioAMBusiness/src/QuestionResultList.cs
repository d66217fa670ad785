/*
 * Keeps a list of question results for one questionnaire result and moves answers between callers
 * and the database through stored procedures. Submitted answer data is first turned into a new
 * list of QuestionResult items, one per answered question, with the answer stored according to the
 * question type. UpdateQuestionResultsInDb then writes that list as four XML documents and sends
 * them to one stored procedure in a single call. The list can also be loaded by invitation, or
 * built from an imported OCIL results element. Helper methods find or create the Result record the
 * answers belong to, and change an invitation's status.
 */
namespace Alvovio.AM.Business
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using Csla;
    using Csla.Data;
    using RAMServices.Definitions;

    [Serializable]
    public class QuestionResultList : BusinessListBase<QuestionResultList, QuestionResult>
    {
        /// <summary>
        /// Removes only the first item whose Id matches. The break is needed because removing from
        /// the list while the foreach is still running would make the next step of the loop throw.
        /// Nothing happens if no item matches.
        /// </summary>
        public void Remove(Guid id)
        {
            foreach (QuestionResult questionResult in this)
            {
                if (questionResult.Id == id)
                {
                    this.Remove(questionResult);
                    break;
                }
            }
        }

        /// <summary>
        /// Searches only the live items. Items removed through Remove are looked up with
        /// ContainsDeleted instead.
        /// </summary>
        public bool Contains(Guid id)
        {
            foreach (QuestionResult questionResult in this)
            {
                if (questionResult.Id == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches DeletedList, where the CSLA base class keeps removed child items until the list
        /// is saved, so an Id can be found here after Remove has taken it out of the live items.
        /// </summary>
        public bool ContainsDeleted(Guid id)
        {
            foreach (QuestionResult questionResult in DeletedList)
            {
                if (questionResult.Id == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both factories go through the CSLA DataPortal, which calls the private constructor and
        /// then the matching DataPortal_Create or DataPortal_Fetch overload.
        /// </summary>
        public static QuestionResultList NewQuestionResultList()
        {
            return DataPortal.Create<QuestionResultList>();
        }

        public static QuestionResultList GetQuestionResultList()
        {
            return DataPortal.Fetch<QuestionResultList>();
        }

        /// <summary>
        /// Private so that instances come only from the factory methods. List-changed events are
        /// switched off while the Allow flags are set and then put back to their earlier value.
        /// AllowNew must be true, or the AddNew calls in SaveQuestionnaireResultData would fail.
        /// </summary>
        private QuestionResultList()
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
            RaiseListChangedEvents = rlce;
        }

        /// <summary>
        /// Loads every row returned by RAM.GetQuestionResultList, with no filter parameters.
        /// </summary>
        protected void DataPortal_Fetch()
        {
            using (var conn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.GetQuestionResultList", conn.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// Shared by both fetch overloads. The SafeDataReader wrapper is disposed as soon as Fetch
        /// has read the last row.
        /// </summary>
        private void LoadCollection(SqlCommand cmd)
        {
            using (var dr = new SafeDataReader(cmd.ExecuteReader()))
            {
                Fetch(dr);
            }
        }

        /// <summary>
        /// Adds one QuestionResult per reader row. Change events are held back during the loop so
        /// that a fetch of, for example, 50 rows does not raise 50 notifications. The earlier
        /// setting is then restored.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            var rlce = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            while (dr.Read())
            {
                Add(QuestionResult.GetQuestionResult(dr));
            }

            RaiseListChangedEvents = rlce;
        }

        public static QuestionResultList GetQuestionResultList(QuestionResultListCriteria criteria)
        {
            return DataPortal.Fetch<QuestionResultList>(criteria);
        }

        /// <summary>
        /// RunLocal makes CSLA run this fetch in the calling process rather than through a remote
        /// data portal.
        /// </summary>
        [RunLocal]
        protected void DataPortal_Fetch(QuestionResultListCriteria criteria)
        {
            using (var conn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var cmd = SQLHelper.GetCommand("RAM.FetchQuestionResultListForUserOnInvitation", conn.Connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // criteria.InvitationID is a string. new Guid throws a FormatException if it
                    // is not a valid Guid, and an ArgumentNullException if it is null, before any
                    // query runs.
                    cmd.Parameters.Add(new SqlParameter("@InvitationID", new Guid(criteria.InvitationID)));

                    new DataPortalHookArgs(cmd);
                    LoadCollection(cmd);
                }
            }
        }

        /// <summary>
        /// A null list is treated as an error, while an empty list returns null. Otherwise the
        /// first item whose QuestionId equals questionId exactly, using case-sensitive string
        /// equality, is returned, or null if none matches.
        /// </summary>
        protected static QuestionResult FindQuestionResultInList(QuestionResultList list, string questionId)
        {
            if (list == null)
            {
                throw new Exception("Question result list is not set");
            }

            if (list.Count == 0)
            {
                return null;
            }

            return list.ToList().Find(q => q.QuestionId == questionId);
        }

        /// <summary>
        /// Finds the Result stored for the invitation or creates one. If none is found, or the one
        /// found has an empty Id, a new Result is built with a fresh Guid and the given values.
        /// Because resultId is always a new Guid, the Id check below passes and the new Result is
        /// saved. An existing, non-new Result gets only its end time and title fields updated when
        /// they are supplied, and its start time is left alone. The Result that was built or
        /// updated is returned.
        /// </summary>
        public static Result CreateResult(string invitationId, DateTime? startTime, DateTime? endTime = null, string title = null, string titleLang = null)
        {
            var invId = new Guid(invitationId);
            Guid? resultId = Guid.NewGuid();
            Result localResult = Result.GetResult(new ResultCriteria { InvitationId = invId });
            // The second check covers a lookup that returns an object rather than null but does
            // not match any stored row.
            if (localResult == null || localResult.Id == Guid.Empty)
            {
                localResult = Result.NewResult();
                localResult.InvitationId = invId;
                localResult.Id = resultId ?? Guid.Empty;
                if (startTime.HasValue)
                {
                    localResult.StartTime = startTime;
                }

                if (endTime.HasValue)
                {
                    localResult.EndTime = endTime;
                }

                if (title != null)
                {
                    localResult.Title = title;
                }

                if (titleLang != null)
                {
                    localResult.TitleLang = titleLang;
                }

                if (localResult.Id != Guid.Empty)
                {
                    localResult.Save();
                }
            }
            else if (localResult != null && !localResult.IsNew)
            {
                if (endTime.HasValue)
                {
                    localResult.EndTime = endTime;
                }

                if (title != null)
                {
                    localResult.Title = title;
                }

                if (titleLang != null)
                {
                    localResult.TitleLang = titleLang;
                }

                localResult.Save();
            }

            return localResult;
        }

        /// <summary>
        /// Accepts either a Guid string or another user key. If the value is not a Guid, the user
        /// is looked up by that string and its UserGUID is used. The result can be Guid.Empty,
        /// which callers treat as an unknown user.
        /// </summary>
        private static Guid GetUserID(string userId)
        {
            var userID = Guid.Empty;
            if (!Guid.TryParse(userId, out userID))
            {
                var user = users.Getusers(userId);
                userID = user.UserGUID;
            }

            return userID;
        }

        /// <summary>
        /// Distinct uses the default equality of QuestionResult, so what counts as a duplicate
        /// depends on how that type defines equality.
        /// </summary>
        public static IEnumerable<QuestionResult> RemoveDuplicateQuestionResult(QuestionResultList list)
        {
            return list.Distinct();
        }

        /// <summary>
        /// Turns one submission into question results and stores them. A missing Result is found or
        /// created from the invitation data through CreateResult. Each submitted answer becomes one
        /// new list item tied to that Result's Id. The whole list is then written in one database
        /// call, and afterwards the invitation's answer count is refreshed, even when no answers
        /// were sent. Errors are logged and rethrown, so a normal return is always true.
        /// </summary>
        public static bool SaveQuestionnaireResultData(UserQuestionnaireResultData resultData, Result result = null, bool submit = false)
        {
            if (resultData == null)
            {
                var msg = "Result data received is null";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            if (result == null)
            {
                result = CreateResult(resultData.InvitationID, resultData.StartTime, resultData.EndTime, resultData.Title, resultData.TitleLang);
            }

            if (result == null)
            {
                var msg = string.Format("Result not found or failed to create");
                throw new Exception(msg);
            }

            var criteria = new QuestionResultListCriteria { InvitationID = resultData.InvitationID };
            var dataCriteria = new QuestionDataListCriteria { InvitationID = resultData.InvitationID };
            try
            {
                var qResults = NewQuestionResultList();
                var invitationId = new Guid(resultData.InvitationID);
                var resultId = result.Id;
                // QuestionResultList must not be null here, because the foreach would throw a
                // NullReferenceException that the catch below logs and rethrows.
                foreach (var userResult in resultData.QuestionResultList)
                {
                    var qResult = qResults.AddNew();
                    qResult.QuestionId = userResult.QuestionID;
                    qResult.ResultId = resultId;
                    qResult.Response = userResult.Response;

                    // The asset and artifact lists are copied only when they hold at least one
                    // entry. Otherwise the item's property keeps its default value, and the XML
                    // writer skips properties that are null.
                    if (userResult.Assets != null && userResult.Assets.Count() > 0)
                    {
                        qResult.AssetList = userResult.Assets.ToList();
                    }

                    if (userResult.DelegatesAssetsArtifacts != null && userResult.DelegatesAssetsArtifacts.Count() > 0)
                    {
                        qResult.DelegatesAssetsArtifacts = userResult.DelegatesAssetsArtifacts.ToList();
                    }

                    if (userResult.DelegatesAssetsArtifactsToBeDeleted != null && userResult.DelegatesAssetsArtifactsToBeDeleted.Count() > 0)
                    {
                        qResult.DelegatesAssetsArtifactsToBeDeleted = userResult.DelegatesAssetsArtifactsToBeDeleted.ToList();
                    }

                    // An empty or null response is stored as "ANSWERED" rather than left blank.
                    if (string.IsNullOrEmpty(userResult.Response))
                    {
                        qResult.Response = "ANSWERED";
                    }

                    // A missing answer, or one whose text is empty, clears all four answer fields
                    // whatever the question type is, so nothing typed reaches the database for
                    // that question.
                    if (userResult.Answer == null || string.IsNullOrEmpty(userResult.Answer.ToString()))
                    {
                        qResult.BooleanAnswer = null;
                        qResult.ChoiceAnswerId = null;
                        qResult.NumericAnswer = null;
                        qResult.StringAnswer = null;
                    }
                    else
                    {
                        switch (userResult.Type)
                        {
                            // Any non-empty text other than "false", in any letter case, counts as
                            // true. For example, "FALSE" gives false, while "no" or "0" give true.
                            case QuestionType.Boolean:
                                bool boolAnswer = true;
                                if (string.Compare(userResult.Answer.ToString(), bool.FalseString, true) == 0)
                                {
                                    boolAnswer = false;
                                }

                                qResult.BooleanAnswer = boolAnswer;
                                break;

                            case QuestionType.Choice:
                                // For the Choice, Numeric and String cases the answer must be a
                                // string, because the direct cast throws InvalidCastException for
                                // any other type.
                                qResult.ChoiceAnswerId = (string)userResult.Answer;
                                break;

                            case QuestionType.Numeric:
                                // The en-US format is used so that the same text parses the same
                                // way on any server culture. For example, "1,234.5" gives 1234.5,
                                // because the comma is read as a thousands separator and the dot
                                // as the decimal point. Text that is not a number makes
                                // decimal.Parse throw.
                                NumberFormatInfo numfInfo = new System.Globalization.CultureInfo("en-US").NumberFormat;
                                decimal? numericAns = decimal.Parse((string)userResult.Answer, numfInfo);
                                qResult.NumericAnswer = numericAns;
                                break;

                            case QuestionType.String:
                                qResult.StringAnswer = (string)userResult.Answer;
                                break;

                            default:
                                throw new Exception(string.Format("Question type not supported , type id {0}", userResult.Type));
                        }
                    }
                }

                if (qResults.Count > 0)
                {
                    // The Guid conversion repeats the parse done earlier for invitationId. submit
                    // is passed through and ends up as the submit attribute of the result XML.
                    qResults.UpdateQuestionResultsInDb(new Guid(resultData.InvitationID), submit);
                }

                invitations.UpdateInvitationAnswerCount(new invitations.AnswerCountUpdateCriteria(new Guid(resultData.InvitationID)));

                return true;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error("An exception occurred saving question result " + exc);
                throw;
            }
        }

        /// <summary>
        /// Sets the status of one user's invitation. A bad invitation Guid, an unknown user or a
        /// missing invitation all throw before anything changes. The assessment type defaults to
        /// UserAssessment when the invitation's assessment is not found.
        /// </summary>
        public static bool UpdateInvitationStatus(string userId, string invitationId, QuestionnaireStatus status)
        {
            var invtId = Guid.Empty;
            if (!Guid.TryParse(invitationId, out invtId))
            {
                throw new Exception("Invitation ID not valid");
            }

            Guid userID = GetUserID(userId);
            if (userID == Guid.Empty)
            {
                throw new Exception("User not found");
            }

            var invitationInfoCriteria = new InvitationInfoCriteria();
            invitationInfoCriteria.InivitationID = invtId;
            invitationInfoCriteria.UserID = userID;
            var invitationRecord = invitations.Getinvitations(invitationInfoCriteria);
            if (invitationRecord == null || invitationRecord.InvitationGUID == Guid.Empty)
            {
                Logger.Instance.Error("Invitation ID not valid");
                throw new Exception("Invitation ID not valid");
            }

            var assessments = AssessmentList.GetAssessment(invitationRecord.AssessmentId);
            AssessmentType assessmentType = AssessmentType.UserAssessment;
            if (assessments.Count > 0)
            {
                assessmentType = assessments[0].AssessmentType;
            }

            // Submitting marks the invitation as submitted and uses up one chance. For example,
            // NumOfChances 3 becomes 2. A value of -1 is left as it is, because -1 > -1 is false,
            // and null is left as it is because a lifted comparison with null is false. Asset
            // compliance assessments then skip straight to Completed instead of Submitted.
            if (status == QuestionnaireStatus.Submitted)
            {
                invitationRecord.IsSubmitted = true;
                if (invitationRecord.NumOfChances > -1 && status == QuestionnaireStatus.Submitted)
                {
                    invitationRecord.NumOfChances = invitationRecord.NumOfChances == null ? (int?)null : invitationRecord.NumOfChances.Value - 1;
                }

                if (assessmentType == AssessmentType.AssetCompliance)
                {
                    status = QuestionnaireStatus.Completed;
                }
            }

            invitationRecord.Status = (int)status;
            invitationRecord.Save();
            return true;
        }

        /// <summary>
        /// RunLocal keeps this override in the calling process. Results are saved through
        /// UpdateQuestionResultsInDb rather than through Save.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Update()
        {
        }

        /// <summary>
        /// Sends every item in one stored procedure call as four XML strings: the answers, the
        /// asset links, the artifact links to add, and the artifact links to remove. The result Id
        /// is taken from the first item, so all items are expected to share one ResultId, as
        /// SaveQuestionnaireResultData arranges. An empty list returns without touching the
        /// database.
        /// </summary>
        public void UpdateQuestionResultsInDb(Guid invitationId, bool submit)
        {
            if (this.Items.Count <= 0)
            {
                Logger.Instance.Verbose("No items to update.");
                return;
            }

            // The outer handler also covers failures while the XmlWriter objects are being
            // created, before the inner try is reached.
            try
            {
                StringBuilder sbResult = new StringBuilder();
                XmlWriter xmlResult = XmlWriter.Create(sbResult);
                StringBuilder sbAsset = new StringBuilder();
                XmlWriter xmlAsset = XmlWriter.Create(sbAsset);
                StringBuilder sbDelegatesArtifact = new StringBuilder();
                XmlWriter xmlDelegatesArtifact = XmlWriter.Create(sbDelegatesArtifact);
                StringBuilder sbArtifactsToBeDeleted = new StringBuilder();
                XmlWriter xmlArtifactsToBeDeleted = XmlWriter.Create(sbArtifactsToBeDeleted);

                try
                {
                    Guid resultId = Items[0].ResultId;
                    // The answers document looks like <result resultId=".." submit="1"
                    // invitationId=".."><row response=".." questionId=".." .../></result>. Each of
                    // the other three has a <res resultId=".."> root holding its own rows.
                    xmlResult.WriteStartElement("result");
                    xmlResult.WriteAttributeString("resultId", resultId.ToString());

                    if (submit == true)
                    {
                        xmlResult.WriteAttributeString("submit", "1");
                    }
                    else
                    {
                        xmlResult.WriteAttributeString("submit", "0");
                    }

                    xmlResult.WriteAttributeString("invitationId", invitationId.ToString());
                    xmlAsset.WriteStartElement("res");
                    xmlAsset.WriteAttributeString("resultId", resultId.ToString());
                    xmlDelegatesArtifact.WriteStartElement("res");
                    xmlDelegatesArtifact.WriteAttributeString("resultId", resultId.ToString());
                    xmlArtifactsToBeDeleted.WriteStartElement("res");
                    xmlArtifactsToBeDeleted.WriteAttributeString("resultId", resultId.ToString());

                    foreach (var row in Items)
                    {
                        xmlResult.WriteStartElement("row");
                        xmlResult.WriteAttributeString("response", row.Response);
                        xmlResult.WriteAttributeString("questionId", row.QuestionId);
                        xmlResult.WriteAttributeString("choiceAnsId", row.ChoiceAnswerId);
                        // A null BooleanAnswer or NumericAnswer gives an empty string through
                        // Nullable ToString. The comma is replaced so that a decimal such as 12.5
                        // written as "12,5" under a comma culture reaches the database as "12.5".
                        xmlResult.WriteAttributeString("boolAns", row.BooleanAnswer.ToString());
                        xmlResult.WriteAttributeString("numericAns", row.NumericAnswer.ToString().Replace(",", "."));
                        xmlResult.WriteAttributeString("strAns", row.StringAnswer);
                        xmlResult.WriteEndElement();

                        if (row.AssetList != null)
                        {
                            foreach (var assetId in row.AssetList)
                            {
                                xmlAsset.WriteStartElement("row");
                                xmlAsset.WriteAttributeString("qId", row.QuestionId);
                                xmlAsset.WriteAttributeString("assetId", assetId.ToString());
                                xmlAsset.WriteEndElement();
                            }
                        }

                        if (row.DelegatesAssetsArtifacts != null)
                        {
                            // One row is written for each artifact result Id of each asset. For
                            // example, two assets that each have three artifact Ids give six rows
                            // for that question.
                            foreach (var assetWithArtifact in row.DelegatesAssetsArtifacts)
                            {
                                foreach (var artifactResultId in assetWithArtifact.ArtifactResultIds)
                                {
                                    xmlDelegatesArtifact.WriteStartElement("row");
                                    xmlDelegatesArtifact.WriteAttributeString("qId", row.QuestionId);
                                    xmlDelegatesArtifact.WriteAttributeString("arftResId", artifactResultId.ToString());
                                    xmlDelegatesArtifact.WriteAttributeString("astId", assetWithArtifact.AssetId.ToString());
                                    xmlDelegatesArtifact.WriteEndElement();
                                }
                            }
                        }

                        if (row.DelegatesAssetsArtifactsToBeDeleted != null)
                        {
                            foreach (var assetWithArtifact in row.DelegatesAssetsArtifactsToBeDeleted)
                            {
                                foreach (var artifactResultId in assetWithArtifact.ArtifactResultIds)
                                {
                                    xmlArtifactsToBeDeleted.WriteStartElement("row");
                                    xmlArtifactsToBeDeleted.WriteAttributeString("qId", row.QuestionId);
                                    xmlArtifactsToBeDeleted.WriteAttributeString("arftResId", artifactResultId.ToString());
                                    xmlArtifactsToBeDeleted.WriteAttributeString("astId", assetWithArtifact.AssetId.ToString());
                                    xmlArtifactsToBeDeleted.WriteEndElement();
                                }
                            }
                        }
                    }

                    // The root elements must be closed and the writers flushed before the
                    // StringBuilders are read. Until then, buffered text would be missing from the
                    // strings.
                    xmlResult.WriteEndElement();
                    xmlAsset.WriteEndElement();
                    xmlDelegatesArtifact.WriteEndElement();
                    xmlArtifactsToBeDeleted.WriteEndElement();
                    xmlResult.Flush();
                    xmlAsset.Flush();
                    xmlDelegatesArtifact.Flush();
                    xmlArtifactsToBeDeleted.Flush();
                    string resultXML = sbResult.ToString();
                    Logger.Instance.Verbose("Result XML : {0}", resultXML);
                    string assetsXML = sbAsset.ToString();
                    Logger.Instance.Verbose("Asset XML : {0}", assetsXML);
                    string delegatesArtifactsXML = sbDelegatesArtifact.ToString();
                    Logger.Instance.Verbose("Delegates Artifact XML : {0}", delegatesArtifactsXML);
                    string delegatesArtifactsToBeDeletedXML = sbArtifactsToBeDeleted.ToString();
                    Logger.Instance.Verbose("Delegates Artifacts to be deleted XML : {0}", delegatesArtifactsToBeDeletedXML);

                    int returnValue = 0;
                    using (var conn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
                    {
                        if (conn.Connection.State == System.Data.ConnectionState.Closed)
                        {
                            conn.Connection.Open();
                        }

                        using (var cmd = SQLHelper.GetCommand("RAM.InsertOrUpdateQuestionResultsWithBroker", conn.Connection))
                        {
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@resultId", resultId);
                            cmd.Parameters.AddWithValue("@resultXml", resultXML);
                            cmd.Parameters.AddWithValue("@assetXml", assetsXML);
                            cmd.Parameters.AddWithValue("@delegatesArtifactsXml", delegatesArtifactsXML);
                            cmd.Parameters.AddWithValue("@delegatesArtifactsToBeDeletedXml", delegatesArtifactsToBeDeletedXML);
                            SqlParameter param = new SqlParameter("@Return_Value", System.Data.DbType.Int32);
                            param.Direction = System.Data.ParameterDirection.ReturnValue;
                            cmd.Parameters.Add(param);
                            // The timeout is 600 seconds, because all the results go through a
                            // single call.
                            cmd.CommandTimeout = 600;
                            cmd.ExecuteNonQuery();
                            // The procedure's return code is read from the ReturnValue parameter
                            // after the call has run.
                            returnValue = int.Parse(cmd.Parameters["@Return_Value"].Value.ToString());
                        }
                    }

                    Logger.Instance.Verbose("Saved results successfully");
                    // The database call has already finished when this check runs. A return code
                    // of ScoringCriteriaNotMatched is raised as a MissingFieldException with the
                    // localized AllQuestionsNotAnswered message. Other return codes are accepted.
                    switch ((CriteriaMatchingOutput)returnValue)
                    {
                        case CriteriaMatchingOutput.ScoringCriteriaNotMatched:
                            throw new System.MissingFieldException(Resources.Localizable.ResourceManager.GetString("AllQuestionsNotAnswered"));
                    }
                }
                catch (Exception exc)
                {
                    Logger.Instance.Error("Error while saving result data");
                    Logger.Instance.Error(exc);
                    throw;
                }
            }
            catch (Exception exe)
            {
                Logger.Instance.Error("Error while saving result data");
                Logger.Instance.Error(exe);
                throw;
            }
        }

        /// <summary>
        /// Runs RAM.DeleteQuestionResultRelatedData for one invitation. The DbType is set to Guid
        /// explicitly on the value that AddWithValue adds.
        /// </summary>
        public static void DeleteQuestionResultRelatedData(Guid invitationGUID)
        {
            using (var conn = new SqlConnectionManager(SQLHelper.GetConnectionString()))
            {
                using (var command = SQLHelper.GetCommand("RAM.DeleteQuestionResultRelatedData", conn.Connection))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("@InvitationGUID", invitationGUID).DbType = System.Data.DbType.Guid;

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds the answer list from an imported OCIL question_results element and saves it
        /// through SaveQuestionnaireResultData, which finds or creates the Result. Having no
        /// question_results element is not an error and saves nothing. One child element of an
        /// unknown kind stops the whole import, so none of the answers read before it are saved.
        /// </summary>
        public void Import(ImportParameter importData, XElement resultElt, UserQuestionnaireResultData resultData)
        {
            var questionResultListElt = importData.XMLDocumentHelper.GetElement(resultElt, "question_results");
            if (questionResultListElt == null)
            {
                return;
            }

            var questionResultElts = questionResultListElt.Elements();
            if (questionResultElts == null)
            {
                Logger.Instance.Error("OCIL result import error: '{0}' xml element is null", "question_results");
                return;
            }

            QuestionType questionResultType = QuestionType.Unknown;
            List<UserQuestionResult> userResultList = new List<UserQuestionResult>();
            foreach (var questionResultElt in questionResultElts)
            {
                questionResultType = GetQuestionResultType(questionResultElt.Name.LocalName);
                if (questionResultType == QuestionType.Unknown)
                {
                    Logger.Instance.Error("OCIL result import error: Unable to get the question result type for element '{0}'", questionResultElt.Name.LocalName);
                    return;
                }

                UserQuestionResult userResult = new UserQuestionResult();
                // question_ref is requested with true and response with false, as the third
                // argument of GetAttributeValue.
                userResult.QuestionID = OcilHelper.GetAttributeValue(questionResultElt, "question_ref", true);
                userResult.Response = OcilHelper.GetAttributeValue(questionResultElt, "response", false);
                // A choice answer is the answer element's choice_ref attribute. For all other
                // types the answer is the element's text. If either one is missing, Answer stays
                // unset, and the save step then clears the answer fields for that question.
                if (QuestionType.Choice == questionResultType)
                {
                    var answerElt = importData.XMLDocumentHelper.GetElement(questionResultElt, "answer");
                    if (answerElt != null)
                    {
                        var answerAttr = answerElt.Attribute("choice_ref");
                        if (answerAttr != null)
                        {
                            userResult.Answer = answerAttr.Value;
                        }
                    }
                }
                else
                {
                    var answerElt = importData.XMLDocumentHelper.GetElement(questionResultElt, "answer");
                    if (answerElt != null)
                    {
                        userResult.Answer = answerElt.Value;
                    }
                }

                userResult.Type = questionResultType;
                userResultList.Add(userResult);
            }

            resultData.QuestionResultList = userResultList;
            SaveQuestionnaireResultData(resultData);
        }

        /// <summary>
        /// Compares the element name without regard to letter case. For example,
        /// "Boolean_Question_Result" gives Boolean, and any other name gives Unknown.
        /// </summary>
        private QuestionType GetQuestionResultType(string questionResult)
        {
            QuestionType questionType = QuestionType.Unknown;
            if (string.Compare(questionResult, "boolean_question_result", true) == 0)
            {
                questionType = QuestionType.Boolean;
            }
            else if (string.Compare(questionResult, "string_question_result", true) == 0)
            {
                questionType = QuestionType.String;
            }
            else if (string.Compare(questionResult, "choice_question_result", true) == 0)
            {
                questionType = QuestionType.Choice;
            }
            else if (string.Compare(questionResult, "numeric_question_result", true) == 0)
            {
                questionType = QuestionType.Numeric;
            }

            return questionType;
        }
    }
}
