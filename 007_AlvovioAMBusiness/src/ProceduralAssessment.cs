/*
 * Schedules, updates and sends invitations for an assessment whose invitation data is an asset
 * hierarchy, rebuilds that hierarchy from stored nodes, and returns stored nodes as flat lists.
 * Sending re-resolves assets when a schedule id is given, saves asset rows, groups selected assets
 * by their owner's trimmed SID, and in BAOnly mode drops owners with no Asset-type node. It then
 * creates one invitation per owner and saves the assessment, invitations, asset and questionnaire
 * maps and the assessment asset tree in that order, before mailing and marking the assessment
 * Sent. The lazily loaded _assetNodeList is shared by the duplicate checks, and
 * _assessmentassettree collects new nodes until SaveAssessmentAssetTree saves them.
 */
using System;
using Csla;
using Csla.Data;
using System.Collections.Generic;
using Alvovio.AM.Business.DTO;
using Alvovio.AM.Business.Utils;
using System.ServiceModel;
using Alvovio.Logging;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using Alvovio.AM.Business.AMAssetSystem;
using System.Security.Permissions;
using System.DirectoryServices;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// ScheduleInvitations and SendInvitations cast their InvitationInfo argument with 'as', and
    /// ValidateInvitationInfo then rejects the null that any other InvitationInfo subtype produces.
    /// </summary>
    [Serializable()]
    public class ProceduralAssessment : Assessment
    {
        #region Members

        /// <summary>
        /// Stored invitation asset nodes for this assessment. The first of
        /// RemoveAlreadyAddedAssetAndAttester, SaveAssessmentAssetTree or
        /// AddAssessmentAssetTreeChildren to run loads them, and later calls reuse that copy.
        /// Saving the tree does not reload it, so within one object it holds what was stored at
        /// first read.
        /// </summary>
        private AssessmentInvitationInfoAssetNodeList _assetNodeList;

        /// <summary>
        /// In-memory assessment tree that SaveAssessmentAssetTree and
        /// AddAssessmentAssetTreeChildren add nodes to, checked with Contains, and finally save. In
        /// PAOnly mode, UpdateAssessment replaces it with a freshly loaded tree before sending.
        /// </summary>
        private AssessmentAssetTree _assessmentassettree = AssessmentAssetTree.NewAssessmentAssetTree();
        public AssessmentAssetTree AssessmentAssetTree
        {
            get { return _assessmentassettree; }
        }

        #endregion

        #region Properties

        public static readonly PropertyInfo<int?> AssetAttesterTypeProperty =
                    RegisterProperty<int?>(typeof(ProceduralAssessment), new PropertyInfo<int?>("AssetAttesterTypeProperty Object"));

        public int? AssetAttesterType
        {
            get { return GetProperty(AssetAttesterTypeProperty); }
            set { SetProperty(AssetAttesterTypeProperty, value); }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Order of work: validate, save the assessment, flatten the hierarchy in BAOnly mode,
        /// serialize the invitation info to XML, store it as a template titled with CreatedDate,
        /// create a run-once schedule for that template, and mark the assessment Scheduled.
        /// Validation runs outside the try, so a null invitation info is logged by
        /// ValidateInvitationInfo but not by the catch below.
        /// </summary>
        public override void ScheduleInvitations(InvitationInfo invitationInfoData)
        {
            AssetComplinaceInvitationInfo invitationInfo = invitationInfoData as AssetComplinaceInvitationInfo;
            ValidateInvitationInfo(invitationInfo);
            try
            {
                // The assessment is saved first, so a later failure here (empty template id or a
                // schedule type other than RunOnce) leaves the saved assessment in place. The
                // catch then logs and rethrows that failure.
                Save();

                // In BAOnly mode the tree is rewritten in place before serializing. The stored XML
                // therefore carries folders and asset groups with IsSelected 2, and selected
                // business assets with no children.
                if (invitationInfo.AssetSelectionMode == AssetSelectionMode.BAOnly)
                {
                    UpdateAssetHierarchyScheduleBA(invitationInfo.AssetInfoList);
                }
                string invitationInfoStr = Helper.SerializeToXML(invitationInfo);
                string title = "Asset Compliance invitation template[" + CreatedDate.ToString() + "]";
                Guid invitationId = CreateInvitationTemplate(title, invitationInfoStr, null);
                // A Guid.Empty id counts as a failed template creation and stops the run before
                // any schedule is created or any status is changed.
                if (invitationId == Guid.Empty)
                {
                    throw new NullReferenceException("Invitation template is empty");
                }

                // RunOnce is the only type handled. Its ScheduleTime is attached to the new
                // template id, and every other type throws NotSupportedException.
                if (ScheduelInfo.Type == DTO.ScheduleType.RunOnce)
                {
                    CreateAssessmentScheduleRunOnce(invitationId, ScheduelInfo.ScheduleTime);
                }
                else
                {
                    throw new NotSupportedException("Schedule type not supported");
                }


                Logger.Instance.Write(LogMessageLevels.Verbose, " Updating assessment status as Schudule for Assessment id '{0}'", AssessmentId);
                // Status becomes Scheduled only after both the template and its schedule exist.
                UpdateAssessmentStatus(AssessmentId, (int)DBAssessmentStatus.Scheduled);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred while scheduling invitation for Procedural Assessment");
                throw;
            }
        }

        /// <summary>
        /// With a scheduleInfo, the stored invitation XML and schedule of a still-scheduled
        /// assessment are replaced and nothing is sent. Without one, every asset/owner pair already
        /// stored is stripped from the incoming tree, and invitations are sent only for what
        /// remains.
        /// </summary>
        public override void UpdateAssessment(InvitationInfo invitationInfoData, ScheduleInfo scheduleInfo)
        {
            try
            {
                AssetComplinaceInvitationInfo invitationInfo = invitationInfoData as AssetComplinaceInvitationInfo;
                // Both paths force delegation on and extra chances to zero. The chained assignment
                // puts 0 on the assessment and on the invitation info, so the serialized or sent
                // info matches the saved object.
                EnableDelegation = true;
                this.NumberOfExtraChances = invitationInfo.NumOfExtraChances = 0;
                ValidateInvitationInfo(invitationInfo);
                // A non-null scheduleInfo keeps the assessment in the scheduled state. The BAOnly
                // flattening is applied before serializing, just as in ScheduleInvitations, and
                // the object is saved after the schedule data is updated.
                if (scheduleInfo != null)
                {
                    if (invitationInfo.AssetSelectionMode == AssetSelectionMode.BAOnly)
                    {
                        UpdateAssetHierarchyScheduleBA(invitationInfo.AssetInfoList);
                    }
                    string invitationInfoStr = Helper.SerializeToXML(invitationInfo);
                    UpdateScheduledAssessmentInfo(invitationInfoStr, scheduleInfo);
                    Save();
                    Logger.Instance.Write(LogMessageLevels.Verbose, " Updating assessment status as Schudule for Assessment id '{0}'", AssessmentId);
                    UpdateAssessmentStatus(AssessmentId, (int)DBAssessmentStatus.Scheduled);
                }
                else
                {
                    // Removes each stored pair (Asset nodes, plus selected Business_Asset nodes)
                    // from the incoming tree, matched by asset id and trimmed owner SID.
                    // SendInvitations then only creates invitations for new pairs.
                    RemoveAlreadyAddedAssetAndAttester(invitationInfo);

                    // When nothing new remains, nothing is sent or saved on this path and the
                    // method returns quietly.
                    if (invitationInfo.AssetInfoList != null && invitationInfo.AssetInfoList.Count > 0)
                    {
                        // Resetting the assessment asset tree for "all individual assets" case
                        if (AssetSelectionMode.PAOnly == invitationInfo.AssetSelectionMode)
                        {
                            _assessmentassettree = AssessmentAssetTree.GetAssessmentAssetTreeWithoutIndividualAssets(AssessmentId);
                        }
                        SendInvitations(invitationInfo);
                    }
                }
            }

            catch (AMBusinessAssetEmptyException emptyAssetException)
            {
                // The empty-business-asset exception is passed on without being logged by this
                // method. Every other exception is logged once and rethrown.
                throw emptyAssetException;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred while updating procedural assessment");
                throw;
            }
        }

        /// <summary>
        /// A questionnaireScheduleId marks a scheduled run. On such a run, assets are resolved
        /// again, resolution errors are written to the schedule's run data, an empty owner map
        /// marks ScheduledSentError and throws, and SaveProperties is used in place of Save.
        /// Without a schedule id, an empty owner map is not an error.
        /// </summary>
        public override void SendInvitations(InvitationInfo invitationInfoData, Guid? questionnaireScheduleId = null)
        {
            AssetComplinaceInvitationInfo invitationInfo = invitationInfoData as AssetComplinaceInvitationInfo;
            ValidateInvitationInfo(invitationInfo);
            try
            {
                if(questionnaireScheduleId.HasValue)
                {
                    List<ErrorResolveData> errorResolvedList = new List<ErrorResolveData>();
                    AssetInfoResolver assetInfoResolver = null;
                    Logger.Instance.Verbose("Sending invitation to users for schedule assessment id '{0}' name '{1}'", AssessmentId, this.Name);
                    Logger.Instance.Verbose("Resolve Assets and Validate Users");
                    try
                    {
                        // A null resolver is turned into an exception. The generic catch below
                        // then records it against the schedule as UnknownError and marks the
                        // assessment ScheduledSentError.
                        assetInfoResolver = AssetInfoResolver.GetAssetInfoResolver(invitationInfo.AssetSelectionMode, this.AssessmentId);
                        if(assetInfoResolver == null)
                        {
                            string errorMessage = string.Format("Failed to create resolver for assessment ID {0}", AssessmentId);
                            throw new Exception(errorMessage);
                        }
                    }
                    catch(CommunicationException ce)
                    {
                        // A CommunicationException while building the resolver is recorded as a
                        // single CCSConnectionError entry. LogScheuleSentError marks the
                        // assessment ScheduledSentError before the exception is rethrown. This
                        // catch must stay ahead of the Exception catch, or the error state would
                        // become UnknownError.
                        ErrorResolveData errorData = new ErrorResolveData();
                        errorData.ErrorState = ErrorResolveState.CCSConnectionError;
                        errorResolvedList.Add(errorData);
                        this.LogScheuleSentError(questionnaireScheduleId, errorResolvedList);
                        Logger.Instance.Error(ce, "Exception ocurred while connecting to CCS while fetching assets.");
                        throw;
                    }
                    catch(Exception ex)
                    {
                        // The exception thrown above for a null resolver also lands here, so both
                        // failures give one UnknownError entry and ScheduledSentError status.
                        ErrorResolveData errorData = new ErrorResolveData();
                        errorData.ErrorState = ErrorResolveState.UnknownError;
                        errorResolvedList.Add(errorData);
                        this.LogScheuleSentError(questionnaireScheduleId, errorResolvedList);
                        Logger.Instance.Error(ex, "Error occurent while creation resovler object");
                        throw;
                    }
                        
                    // The resolver replaces the asset list and receives errorResolvedList.
                    // Whatever that list holds afterwards is serialized to XML and written to the
                    // schedule's run data, even when it is empty.
                    invitationInfo.AssetInfoList = assetInfoResolver.ResolveAllAssetInfoForSchedule(invitationInfo.AssetInfoList, errorResolvedList);
                    ExecuteStoredProcedure.UpdateQuestionnaireScheduleRunData(new ExecuteStoredProcedure.UpdateQuestionnaireScheduleRunDataCriteria()
                    {
                        QuestionnaireScheduleId = questionnaireScheduleId.Value,
                        Data = Helper.SerializeToXML(errorResolvedList)
                    });

                }
                Logger.Instance.Verbose("Saving asset data");
                // Asset rows are upserted before the owner map is built, so they are stored even
                // when no invitation is created afterwards.
                this.SaveAssetData(invitationInfo);
                Dictionary<string, List<AssetInfo>> userAssetMap = new Dictionary<string, List<AssetInfo>>();
                Logger.Instance.Verbose("Creating user asset map");
                // Walks the whole tree. An asset enters the map only if SendInvite is true, its
                // type is Asset or Business_Asset, and IsSelected is 1. It is keyed by its owner's
                // trimmed SID, and tree order is kept within each owner's list.
                CreateUserAssetMap(invitationInfo.AssetInfoList, userAssetMap);
                // The map was created just above and is filled in place, so it is never null here.
                // An empty map means no selected owned asset was found.
                if (userAssetMap == null || userAssetMap.Count == 0)
                {
                    // Without a schedule, an empty map only saves the assessment and updates its
                    // invitations. The method then returns before any map, tree, mail or status
                    // work.
                    if (!questionnaireScheduleId.HasValue)
                    {
                        Logger.Instance.Warning("All Users and Assets are not resovled to send invitation. So Update other data for assessment '{0}'", this.AssessmentId);
                        Logger.Instance.Verbose("Update other assessment data");
                        Save();
                        UpdateInvitaions(invitationInfo);
                        return;
                    }

                    else
                    {
                        // For a scheduled run the same case sets ScheduledSentError and throws a
                        // plain Exception. The general catch logs that exception and rethrows it.
                        string errMsg = string.Format("All Users and Assets are not resovled to send invitation for schedule assessment '{0}'", AssessmentId);

                        Logger.Instance.Error(errMsg);
                        Logger.Instance.Write(LogMessageLevels.Verbose, "Updating Assessment '{0}' with ERROR status", AssessmentId);                        
                        UpdateAssessmentStatus(AssessmentId, (int)DBAssessmentStatus.ScheduledSentError);
                        throw new Exception(errMsg);
                    }
                }

                List<ErrorResolveData> assetToUserMap = new List<ErrorResolveData>();
                Dictionary<string, string> businessAssetEmptyMap = new Dictionary<string, string>();

                string errorMessageBody = string.Empty;
                // In BAOnly mode, owners whose assets have no Asset-type node anywhere below them
                // are taken out of the map and listed in assetToUserMap. Each listed owner's first
                // business asset is then removed from the tree, so SaveAssessmentAssetTree adds no
                // node for it.
                if (AssetSelectionMode.BAOnly == invitationInfo.AssetSelectionMode)
                {
                    RemoveUsersWithoutAnyAssets(userAssetMap, assetToUserMap);
                    if (assetToUserMap != null && assetToUserMap.Count > 0)
                    {
                        string messageBody = string.Empty;
                        foreach (ErrorResolveData data in assetToUserMap)
                        {
                            // Each dropped owner adds one row naming the owner's first asset and
                            // display name, for example "Business Asset: Finance, User: Ann"
                            // followed by a newline. The rows are joined into errorMessageBody
                            // after the loop.
                            messageBody += "Business Asset: " + data.AssetList[0].Name + ", User: " + data.UserName + "\n";
                            // Two attesters whose first business asset has the same name share
                            // one entry, which lists both user names.
                            businessAssetEmptyMap[data.AssetList[0].Name] = businessAssetEmptyMap.ContainsKey(data.AssetList[0].Name) ? businessAssetEmptyMap[data.AssetList[0].Name] + ", " + data.UserName : data.UserName;
                            // Remove node which is not sent
                            this.RemoveAssetNodeFromAssetTree(invitationInfo.AssetInfoList, data.AssetList[0].ID);
                        }

                        errorMessageBody = "Following assessment invitations are not sent as business asset is empty,\n" + messageBody;
                    }
                    // When every owner was dropped, nothing is sent. A scheduled run first records
                    // the dropped owners and sets ScheduledSentError, and the exception carries
                    // the message and the asset-name-to-users map.
                    if (userAssetMap == null || userAssetMap.Count == 0)
                    {
                        Logger.Instance.Error("No users to send inviation. Updating the status for Assessment id '{0}' to 0", AssessmentId);
                        if (questionnaireScheduleId.HasValue)
                        {
                            LogScheuleSentError(questionnaireScheduleId, assetToUserMap);
                        }
                        throw new AMBusinessAssetEmptyException(errorMessageBody, businessAssetEmptyMap);
                    }
                }
                // Both map lists are filled in memory by CreateInvitations. They are saved only
                // after the assessment has been saved and the invitations updated.
                InvitationAssetMapList invitationAssetMapList = InvitationAssetMapList.NewInvitationAssetMapList();
                InvitationQuestionnaireMapList invitationQuestionnaireMapList = InvitationQuestionnaireMapList.NewInvitationQuestionnaireMapList();
                Logger.Instance.Verbose("Creating invitations");
                this.CreateInvitations(invitationInfo, userAssetMap, invitationAssetMapList, invitationQuestionnaireMapList);
                Logger.Instance.Verbose("Saving assessment object");
                // A scheduled run persists through SaveProperties, any other run through Save.
                // Either one happens before the invitations, maps and tree are written.
                if (!questionnaireScheduleId.HasValue)
                {
                    Save();
                }
                else
                {
                    SaveProperties();
                }
                Logger.Instance.Verbose("Updating invitations");
                UpdateInvitaions(invitationInfo);

                Logger.Instance.Verbose("Saving asset map list");
                // Each map row holds the invitation GUID that AddNewInvitation produced, so the
                // maps are saved after UpdateInvitaions.
                invitationAssetMapList.Save();
                Logger.Instance.Verbose("Saving questionnaire map list");
                invitationQuestionnaireMapList.Save();
                Logger.Instance.Verbose("Saving Assessment tree");
                // The tree is saved from the asset list after the BAOnly removals, so dropped
                // business assets get no tree node.
                this.SaveAssessmentAssetTree(invitationInfo);                
                Logger.Instance.Verbose("Sending notifications");
                this.SendInvitationMailNotifications(invitationInfo);
                Logger.Instance.Verbose("Succesfully created assessment");
                // Status becomes Sent before the partial-result exception below, so a BAOnly run
                // that skipped some owners is still stored as Sent.
                this.UpdateAssessmentStatus(this.AssessmentId, (int)DBAssessmentStatus.Sent);

                // A BAOnly run that sent to some owners but dropped others still throws
                // AMBusinessAssetEmptyException after all saving, mailing and status work is done.
                // The exception carries the skipped business assets and their users.
                if (AssetSelectionMode.BAOnly == invitationInfo.AssetSelectionMode && businessAssetEmptyMap != null && businessAssetEmptyMap.Count > 0)
                {
                    throw new AMBusinessAssetEmptyException(errorMessageBody, businessAssetEmptyMap);
                }
            }
            catch (AMBusinessAssetEmptyException)
            {
                // The empty-business-asset exception passes through without the general error log.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred while sending invitation for procedural assessment");
                throw;
            }
        }

        /// <summary>
        /// Depth-first search that removes the first node at any depth that is a Business_Asset
        /// with IsSelected 1 and the given id. It returns true straight after Remove, so the
        /// foreach never continues over the changed list.
        /// </summary>
        private bool RemoveAssetNodeFromAssetTree(List<AssetInfo> assetInfoLst, Guid assetId)
        {
            foreach (AssetInfo info in assetInfoLst)
            {
                if (info.Type == AssetType.Business_Asset && info.IsSelected == 1 && info.ID == assetId)
                {
                    Logger.Instance.Write(LogMessageLevels.Verbose, "Removing asset id '{0}' from Asset hierarchy", assetId);
                    assetInfoLst.Remove(info);
                    return true;
                }
                if (info.ChildList != null)
                {
                    if (RemoveAssetNodeFromAssetTree(info.ChildList, assetId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Serializes the error list to XML as the schedule's run data and sets ScheduledSentError.
        /// questionnaireScheduleId must have a value, because .Value is read without a check.
        /// </summary>
        private void LogScheuleSentError(Guid? questionnaireScheduleId, List<ErrorResolveData> errorResolvedList)
        {
            ExecuteStoredProcedure.UpdateQuestionnaireScheduleRunData(new ExecuteStoredProcedure.UpdateQuestionnaireScheduleRunDataCriteria()
            {
                QuestionnaireScheduleId = questionnaireScheduleId.Value,
                Data = Helper.SerializeToXML(errorResolvedList)
            });
            this.UpdateAssessmentStatus(this.AssessmentId, (int)DBAssessmentStatus.ScheduledSentError);
        }

        /// <summary>
        /// Rewrites the tree in place: every Folder and Asset_Group gets IsSelected 2, and each
        /// selected Business_Asset loses its children, so the recursion stops there. Example:
        /// Folder F &gt; selected Business_Asset B &gt; Asset A becomes F with IsSelected 2 &gt; B
        /// with a null ChildList.
        /// </summary>
        private void UpdateAssetHierarchyScheduleBA(List<AssetInfo> assetInfoLst)
        {
            foreach (AssetInfo assetInfo in assetInfoLst)
            {
                if (assetInfo.Type == AssetType.Folder
                    || assetInfo.Type == AssetType.Asset_Group)
                {
                    assetInfo.IsSelected = 2;
                }
                // In schedule BA case, Business asset child is required to link child to BA attestor
                if(assetInfo.Type == AssetType.Business_Asset && 
                    assetInfo.IsSelected == 1)
                {
                    assetInfo.ChildList = null;
                }
                if (assetInfo.ChildList != null)
                {
                    UpdateAssetHierarchyScheduleBA(assetInfo.ChildList);
                }
            }
        }

        /// <summary>
        /// An owner is removed when its list is null or empty, or when no Asset-type node exists
        /// among its assets or their descendants. Keys are collected first and removed afterwards,
        /// because removing from a Dictionary while enumerating it throws
        /// InvalidOperationException.
        /// </summary>
        private void RemoveUsersWithoutAnyAssets(Dictionary<string, List<AssetInfo>> userAssetMap, List<ErrorResolveData> assetToUserMap)
        {
            List<string> keysToRemove = new List<string>();
            foreach (KeyValuePair<string, List<AssetInfo>> entry in userAssetMap)
            {
                List<AssetInfo> assetInfoList = entry.Value;

                if (assetInfoList == null || assetInfoList.Count == 0)
                {
                    keysToRemove.Add(entry.Key);
                }
                else
                {
                    if (!IsPhysicalAssetExists(assetInfoList))
                    {
                        keysToRemove.Add(entry.Key);
                    }
                }
            }
            foreach (string key in keysToRemove)
            {
                // Only owners whose list held at least one asset are reported, and each report
                // describes the first asset in that list. Its Owner is set, because
                // FillUserAssetMap keyed the entry by Owner.SID.
                if (userAssetMap[key].Count > 0)
                {
                    ErrorResolveData data = new ErrorResolveData();
                    data.ErrorState = ErrorResolveState.AssetContianerEmpty;
                    data.UserSID = userAssetMap[key][0].Owner.SID;
                    data.UserName = userAssetMap[key][0].Owner.DisplayName;
                    data.AssetList.Add(new ErrorAssetInfo(userAssetMap[key][0].ID, userAssetMap[key][0].Name, userAssetMap[key][0].Type));
                    assetToUserMap.Add(data);
                }
                userAssetMap.Remove(key);
            }
        }

        /// <summary>
        /// Returns true at the first node of type Asset in the list or anywhere below it. A
        /// Business_Asset that holds only folders, or whose ChildList was nulled, returns false.
        /// </summary>
        private bool IsPhysicalAssetExists(IList<AssetInfo> assetInfoList)
        {
            foreach (AssetInfo assetInfo in assetInfoList)
            {
                if (assetInfo.Type == AssetType.Asset)
                {
                    return true;
                }
                if (assetInfo.ChildList != null)
                {
                    if (IsPhysicalAssetExists(assetInfo.ChildList))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Pre-order walk: each child of parentId is appended, then that child's own descendants,
        /// before the next sibling, so every node follows its parent. Example: root R with children
        /// A and B, where A has child C, gives R, A, C, B. Nodes whose parent chain never reaches
        /// the starting parent are not appended.
        /// </summary>
        private void GetOrderedAssetList(List<AssessmentInvitationInfoAssetNode> orderedList, List<AssessmentInvitationInfoAssetNode> originalList, Guid? parentId)
        {
            string msg = String.Format("Parent Id '{0}'", parentId);
            Logger.Instance.Write(LogMessageLevels.Verbose, msg);

            // childNodes is a lazy query, so the Count in the log message and the foreach each run
            // the filter over originalList again.
            IEnumerable<AssessmentInvitationInfoAssetNode> childNodes = originalList.Where(o => o.ParentId == parentId);
            msg = String.Format("Parent Id '{0}' Child list count = {1}", parentId, childNodes.Count());
            Logger.Instance.Write(LogMessageLevels.Verbose, msg);
            
            foreach (AssessmentInvitationInfoAssetNode aasetinvitationassetFolder in childNodes)
            {
                msg = String.Format("Child Asset Id '{0}' Name '{1}'", aasetinvitationassetFolder.AssetId, aasetinvitationassetFolder.Name);
                Logger.Instance.Write(LogMessageLevels.Verbose, msg);
                Guid childId = aasetinvitationassetFolder.AssetId;
                orderedList.Add(aasetinvitationassetFolder);
                GetOrderedAssetList(orderedList, originalList, childId);
            }
        }

        #endregion
        #region GetInvitationInfo

        /// <summary>
        /// Rebuilds the invitation info from stored tree nodes. Nodes without a SelectedNodeId come
        /// first in parent-first order, then those with one sorted by that id. Each is converted to
        /// an AssetInfo and placed by UpdateAssetInfoList, and the selection mode is then derived
        /// from the owned, selected nodes.
        /// </summary>
        public override InvitationInfo GetInvitationInfo()
        {
            try
            {
                AssetComplinaceInvitationInfo assetComplinaceInvitationInfo = new AssetComplinaceInvitationInfo();
                SetInvitationInfoFields(assetComplinaceInvitationInfo);
                AssessmentInvitationInfoAssetNodeList assetNodeList = AssessmentInvitationInfoAssetNodeList.GetAssessmentInvitationInfoAssetTreeNodeList(AssessmentId);
                InvitationQuestionnaireMapList invitationQuestionnaireMapList = InvitationQuestionnaireMapList.GetInvitationQuestionnaireMapList(new InvitationQuestionnaireMapList.InvitationQnrMapForAssessmentIdCriteria(AssessmentId));
                assetComplinaceInvitationInfo.AssetInfoList = new List<AssetInfo>();
                assetComplinaceInvitationInfo.AssetSelectionMode = AssetSelectionMode.PAOnly;
                bool isPAOnlySelected = false;
                bool isBAOnlySelected = false;

                AssetInfo assetInfo;

                List<AssessmentInvitationInfoAssetNode> orderedList = new List<AssessmentInvitationInfoAssetNode>();
                List<AssessmentInvitationInfoAssetNode> originalList = assetNodeList.ToList();
                // Nodes without a SelectedNodeId are ordered from the roots down, so each parent
                // is in the tree before its children are inserted.
                GetOrderedAssetList(orderedList, assetNodeList.Where(a => !a.SelectedNodeId.HasValue).ToList(), null);
                string msg = String.Format("Original list count = {0}, first order list count = {1} on SelectedNodeIds null ", originalList.Count(), orderedList.Count());
                Logger.Instance.Write(LogMessageLevels.Verbose, msg);

                // Nodes with a SelectedNodeId go after the base tree, sorted by that id, so their
                // selected node can be found when they are inserted.
                var remainingList = assetNodeList.Where(a => a.SelectedNodeId.HasValue).OrderBy(a => a.SelectedNodeId).ToList();
                msg = String.Format("Partial list count = {0} On SelectedNodeIds not null ", remainingList.Count());
                Logger.Instance.Write(LogMessageLevels.Verbose, msg);
                orderedList.AddRange(remainingList);

                msg = String.Format("Merged ordered list count = {0} ", orderedList.Count());
                Logger.Instance.Write(LogMessageLevels.Verbose, msg);
                
                foreach (AssessmentInvitationInfoAssetNode assetNode in orderedList)
                {
                    
                    assetInfo = new AssetInfo();
                    assetInfo.ID = assetNode.AssetId;
                    assetInfo.IsSelected = assetNode.IsSeleted;
                    assetInfo.Name = assetNode.Name;
                    assetInfo.SendInvite = (assetNode.IsSeleted == 1 ? true : false);
                    assetInfo.SubType = assetNode.SubType;
                    assetInfo.Type = (AssetType)assetNode.AssetType;
                    if (assetNode.IsEntireQuestionnaireAssigned.HasValue)
                    {
                        assetInfo.IsEntireQuestionnaireAssigned = assetNode.IsEntireQuestionnaireAssigned.Value;
                    }
                    // Questionnaire sections are attached only for a non-empty invitation id.
                    // Other assets keep QuestionnaireSectionInfoList unset, and CreateInvitations
                    // later treats that as "assign all parent sections".
                    if (assetNode.InvitationId.HasValue)
                    {
                        if (Guid.Empty != assetNode.InvitationId)
                        {
                            assetInfo.QuestionnaireSectionInfoList = GetQuestionnaireSectionInfoList(invitationQuestionnaireMapList, assetNode.InvitationId.Value);
                        }
                    }

                    // Everything in this block runs only for nodes with an owner SID, so unowned
                    // selected nodes do not affect the selection mode and keep ReadState unset.
                    if (!String.IsNullOrEmpty(assetNode.OwnerSID))
                    {
                        if (assetNode.AssetType == (int)AssetType.Asset && assetNode.IsSeleted == 1)
                        {
                            isPAOnlySelected = true;
                        }
                        else if (assetNode.AssetType == (int)AssetType.Business_Asset && assetNode.IsSeleted == 1)
                        {
                            isBAOnlySelected = true;
                        }
                        
                        
                        // Owners with status NotEligible are left off, so the asset keeps a null
                        // Owner and ReadState 0. Other owners get UserLevel 3 when the level
                        // column is null, and Enabled false when the enabled column is null.
                        if (assetNode.OwnerInvitationStatus.Value != (int)InvitationStatus.NotEligible)
                        {
                            assetInfo.Owner = new UserInfo { Name = assetNode.OwnerName, DisplayName = assetNode.OwnerDisplayName, SID = assetNode.OwnerSID, UserInfoType = (UserInfoType)assetNode.OwnerUserInfoType, UserLevel = assetNode.OwnerUserLevel.HasValue ? assetNode.OwnerUserLevel.Value : 3, Path = assetNode.OwnerDN, Email = assetNode.OwnerEmail, Enabled = assetNode.OwnerEnabled.HasValue ? assetNode.OwnerEnabled.Value : false, Comments = assetNode.OwnerComments };
                        }
                        assetInfo.ReadState = assetInfo.Owner == null ? 0 : 1;
                    }

                    // A node with a null ParentId becomes a root, and any other node is placed
                    // under its parent. When a SelectedNodeId is set, the parent is searched for
                    // from the selected node. The return value is not used here.
                    UpdateAssetInfoList(assetComplinaceInvitationInfo.AssetInfoList, assetInfo, assetNode.ParentId, assetNode.SelectedNodeId);
                }

                // Asset takes precedence: if both kinds are selected the mode is PAOnly, and with
                // neither it stays at the PAOnly default set above.
                if (isPAOnlySelected)
                {
                    assetComplinaceInvitationInfo.AssetSelectionMode = AssetSelectionMode.PAOnly;
                }
                else if (isBAOnlySelected)
                {
                    assetComplinaceInvitationInfo.AssetSelectionMode = AssetSelectionMode.BAOnly;
                }

                return assetComplinaceInvitationInfo;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred while retreiving invitationInfo for user assessment");
                throw;
            }
        }

        /// <summary>
        /// Returns one section info for each map row with the matching InvitationId, in row order.
        /// A null or empty map list, or an empty invitation id, gives an empty list, never null.
        /// </summary>
        private List<QuestionnaireSectionInfo> GetQuestionnaireSectionInfoList(InvitationQuestionnaireMapList invitationQuestionnaireMapList, Guid invitationId)
        {
            List<QuestionnaireSectionInfo> qnrSectionInfoList = new List<QuestionnaireSectionInfo>();

            if (null == invitationQuestionnaireMapList || (invitationQuestionnaireMapList.Count <= 0))
            {
                return qnrSectionInfoList;
            }
            if (Guid.Empty == invitationId)
            {
                return qnrSectionInfoList;
            }
            foreach (InvitationQuestionnaireMap map in invitationQuestionnaireMapList)
            {
                if(map.InvitationId.Equals(invitationId))
                {
                    QuestionnaireSectionInfo qnrSectionInfo = new QuestionnaireSectionInfo();
                    qnrSectionInfo.QuestionnaireParentHierarchy = map.QuestionnaireParentHierarchy;
                    qnrSectionInfo.QuestionnaireSectionId = map.QuestionnaireId;
                    qnrSectionInfoList.Add(qnrSectionInfo);
                }
            }
            return qnrSectionInfoList;
        }

        #endregion

        #region Invitation Methods

        /// <summary>
        /// Removes at most one matching asset/owner pair from the incoming tree for each stored
        /// Asset node and each stored selected Business_Asset node. Example: stored (A1, S-1)
        /// against an incoming tree holding A1 owned by S-1 and A1 owned by S-2 removes only the
        /// S-1 copy.
        /// </summary>
        private void RemoveAlreadyAddedAssetAndAttester(AssetComplinaceInvitationInfo invitationInfo)
        {
            if (_assetNodeList == null)
            {
                _assetNodeList = AssessmentInvitationInfoAssetNodeList.GetAssessmentInvitationInfoAssetNodeList(AssessmentId);
            }
            
            AssetType assetType;
            foreach (AssessmentInvitationInfoAssetNode assetNode in _assetNodeList)
            {
                assetType = (AssetType)assetNode.AssetType;

                if (assetType == AssetType.Asset ||
                    (assetType == AssetType.Business_Asset && assetNode.IsSeleted == 1))
                {
                    RemoveAssetNodeWithAttester(invitationInfo.AssetInfoList, assetNode.AssetId, assetNode.OwnerSID);
                }
            }
        }

        /// <summary>
        /// Depth-first search. A node matches when its id equals AssetId, it has an Owner, and the
        /// trimmed SIDs are equal, with a null or empty ownerSID compared as an empty string.
        /// Removing a node drops its whole subtree. Returning right after RemoveAt keeps the index
        /// from being used on the shortened list. Owner.SID must be non-null whenever Owner is set.
        /// </summary>
        private bool RemoveAssetNodeWithAttester(List<AssetInfo> assetInfoList, Guid AssetId, string ownerSID)
        {
            if (assetInfoList == null || assetInfoList.Count == 0)
                return false;
            else
            {
                for (int count = 0; count < assetInfoList.Count; count++)
                {
                    bool isRemoved = false;
                    if (assetInfoList[count].ID == AssetId && assetInfoList[count].Owner != null)
                    {
                        if (String.Equals(assetInfoList[count].Owner.SID.Trim(), (!String.IsNullOrEmpty(ownerSID)) ? ownerSID.Trim() : string.Empty))
                        {
                            assetInfoList.RemoveAt(count);
                            return true;
                        }
                    }
                    isRemoved = RemoveAssetNodeWithAttester(assetInfoList[count].ChildList, AssetId, ownerSID);
                    if (isRemoved)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// When this node matches, it is returned. Otherwise the matching node found in a child's
        /// subtree is returned. ChildList must be non-null.
        /// </summary>
        private AssetInfo FindSelectedNode(AssetInfo node, Guid selectedId)
        {
            // Only nodes with IsSelected 1 can match. A node with the right id but another
            // IsSelected value is passed over, and its children are still searched.
            if (node.IsSelected == 1 && node.ID == selectedId)
            {
                return node;
            }
            foreach (AssetInfo childNode in node.ChildList)
            {
                AssetInfo foundNode = FindSelectedNode(childNode, selectedId);
                if (foundNode != null)
                {
                    return foundNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first node with id parentGuid, depth first, and appends assetInfoToAdd to it
        /// unless a child with the same id is already there. The added node gets a fresh empty
        /// ChildList. A duplicate returns false, so the caller's loop goes on to later siblings in
        /// case another node has the same id. Every node visited must have a non-null ChildList.
        /// </summary>
        private bool AddChildToParentNode(AssetInfo assetInfo, AssetInfo assetInfoToAdd, Guid parentGuid)
        {
            string msg;

            if (assetInfo.ID == parentGuid)
            {
                msg = String.Format("Adding asset id '{0}', Parent Id '{1}' ", assetInfoToAdd.ID, parentGuid);
                Logger.Instance.Write(LogMessageLevels.Verbose, msg);
                AssetInfo equalAssetInfo = assetInfo.ChildList.Find(ast => ast.ID == assetInfoToAdd.ID);
                if (equalAssetInfo == null)
                {
                    assetInfo.ChildList.Add(assetInfoToAdd);
                    assetInfoToAdd.ChildList = new List<AssetInfo>();
                    return true;
                }
            }
            else
            {
                foreach (AssetInfo childInfo in assetInfo.ChildList)
                {
                    if (AddChildToParentNode(childInfo, assetInfoToAdd, parentGuid))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts one rebuilt node. A root (no parent) is added once per id, and a repeat root row
        /// only supplies a missing Owner. Any other node is placed under parentGuid, searching only
        /// from the first root, either directly or from the selected node when selectedNodeId is
        /// given. It returns true only for the root case and the owner-fill case.
        /// </summary>
        private bool UpdateAssetInfoList(List<AssetInfo> assetInfoList, AssetInfo assetInfoToAdd, Guid? parentGuid, Guid? selectedNodeId, bool matchFound = false)
        {
            string msg;
            if (assetInfoList == null)
            {
                return false;
            }

            msg = String.Format("Parent Id '{0}' Selected node id '{1}'", parentGuid, selectedNodeId);
            Logger.Instance.Write(LogMessageLevels.Verbose, msg);

            if (!parentGuid.HasValue)
            {
                AssetInfo equalAssetInfo = assetInfoList.Find(ast => ast.ID == assetInfoToAdd.ID);
                if (equalAssetInfo == null)
                {
                    msg = String.Format("Asset info is null. Adding asset id '{0}', name '{1}'", assetInfoToAdd.ID, assetInfoToAdd.Name);
                    Logger.Instance.Write(LogMessageLevels.Verbose, msg);
                    assetInfoList.Add(assetInfoToAdd);
                    assetInfoToAdd.ChildList = new List<AssetInfo>();
                }
                else
                {
                    // A second root row with the same id is not added again. It only supplies its
                    // Owner when the first row had none.
                    if(equalAssetInfo.Owner == null && assetInfoToAdd.Owner != null)
                    {
                        msg = String.Format("Asset info Owner null. Assiging Owner sid '{0}', name '{1}'", assetInfoToAdd.Owner.SID, assetInfoToAdd.Owner.DisplayName);
                        Logger.Instance.Write(LogMessageLevels.Verbose, msg);
                        equalAssetInfo.Owner = assetInfoToAdd.Owner;
                    }
                }
                return true;
            }
            
            // A non-root node needs at least one root already present; without one it is dropped
            // here and not added later.
            if (assetInfoList.Count() == 0)
            {
                msg = String.Format("Asset info list count is 0");
                Logger.Instance.Write(LogMessageLevels.Verbose, msg);
                return false;
            }

            if (selectedNodeId.HasValue)
            {
                AssetInfo selectedNode = FindSelectedNode(assetInfoList[0], selectedNodeId.Value);
                if (selectedNode != null)
                {
                    msg = String.Format("Selected Node Found, id '{0}' name '{1}'", selectedNode.ID, selectedNode.Name);
                    Logger.Instance.Write(LogMessageLevels.Verbose, msg);
                    // When the row is the selected node itself (same id and same IsSelected) and
                    // that node has no owner yet, the row's owner is copied onto it with ReadState
                    // 1 in place of adding a duplicate child.
                    if (selectedNode.IsSelected == assetInfoToAdd.IsSelected && selectedNode.ID == assetInfoToAdd.ID
                    && selectedNode.Owner == null && assetInfoToAdd.Owner != null)
                    {
                        msg = String.Format("Updating Selected Node Owner, Assiging Owner sid '{0}', name '{1}'", assetInfoToAdd.Owner.SID, assetInfoToAdd.Owner.DisplayName);
                        Logger.Instance.Write(LogMessageLevels.Verbose, msg);
                        selectedNode.Owner = assetInfoToAdd.Owner;
                        selectedNode.ReadState = 1;
                        return true;
                    }
                    else
                    {
                        // Otherwise the node goes under parentGuid inside the selected node's
                        // subtree. When the selected node is not found, the search runs from the
                        // first root.
                        AddChildToParentNode(selectedNode, assetInfoToAdd, (Guid)parentGuid);
                    }
                }
                else
                {
                    AddChildToParentNode(assetInfoList[0], assetInfoToAdd, (Guid)parentGuid);
                }
            }
            else
            {
                AddChildToParentNode(assetInfoList[0], assetInfoToAdd, (Guid)parentGuid);
            }

            return false;
        }

        /// <summary>
        /// Pre-order walk over the whole tree. A null child list ends the recursion, while a null
        /// element throws through ValidateAssetInfo.
        /// </summary>
        private void CreateUserAssetMap(List<AssetInfo> assetInfoList, Dictionary<string, List<AssetInfo>> userAssetMap)
        {
            if (assetInfoList == null)
                return;
            foreach (AssetInfo assetInfo in assetInfoList)
            {
                ValidateAssetInfo(assetInfo);
                FillUserAssetMap(assetInfo, userAssetMap);
                CreateUserAssetMap(assetInfo.ChildList, userAssetMap);
            }
        }

        /// <summary>
        /// Creates one invitation per owner SID in the map. The first asset of each owner's list
        /// supplies the owner and the questionnaire sections. The shared invitationInfo fields are
        /// overwritten for every owner, so each AddNewInvitation call sees that owner's values.
        /// </summary>
        private void CreateInvitations(AssetComplinaceInvitationInfo invitationInfo, Dictionary<string, List<AssetInfo>> userAssetMap, InvitationAssetMapList invitationAssetMapList, InvitationQuestionnaireMapList invitationQuestionnaireMapList)
        {
            if (null == userAssetMap || 0 >= userAssetMap.Count)
            {
                string errorMessage = "User asset map is empty, no invitation can be created, this may be becuase no assets are selected for invitations";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }  
            // Fetched once before the loop. The same list instance is assigned to the first asset
            // of every owner that has no sections of its own.
            List<QuestionnaireSectionInfo> parentQuestionnaireSectionInfoList = GetParentQuestionnaireSectionInfoList();
            foreach (KeyValuePair<string, List<AssetInfo>> entry in userAssetMap)
            {
                if (entry.Value.Count <= 0)
                {
                    Logger.Instance.Verbose("No assets are selected for user");
                    continue;
                }  
                // A first asset with no sections gets every parent section of the document, and
                // the invitation is flagged as an entire-questionnaire one. Otherwise the flag is
                // cleared for this owner.
                if (null == entry.Value[0].QuestionnaireSectionInfoList || entry.Value[0].QuestionnaireSectionInfoList.Count <= 0)
                {
                   entry.Value[0].QuestionnaireSectionInfoList = parentQuestionnaireSectionInfoList;
                   invitationInfo.IsEntireQuestionnaireAssigned = true;
                }
                else
                {
                    invitationInfo.IsEntireQuestionnaireAssigned = false;
                }
                // Counts come from the first asset only. Example: an owner whose first asset lists
                // sections S1 and S2 gets AssignedQuestionnaireCount 2 and the question count the
                // stored procedure returns for those two ids.
                invitationInfo.AssignedQuestionnaireCount = entry.Value[0].QuestionnaireSectionInfoList.Count;
                UserInfo user = entry.Value[0].Owner;
                invitationInfo.AssignedQuestionCount = ExecuteStoredProcedure.GetQuestionCount(GetQuestionnaireIdList(entry.Value[0].QuestionnaireSectionInfoList));
                
                invitations invitation = AddNewInvitation(invitationInfo, null, user);
                // All of the owner's selected assets are mapped to the invitation, but only the
                // first asset's sections are mapped to it.
                FillInvitationAssetMap(invitation.InvitationGUID, entry.Value, invitationAssetMapList);
                FillInvitationQuestionnaireMap(invitation.InvitationGUID, entry.Value[0].QuestionnaireSectionInfoList, invitationQuestionnaireMapList);
            }
        }

        /// <summary>
        /// Projects the section ids in order, keeping duplicates, for the question-count query.
        /// </summary>
        private List<string> GetQuestionnaireIdList(List<QuestionnaireSectionInfo> questionnaireSectionInfoList)
        {
            List<string> questionnaireSectionIdList = new List<string>();
            foreach (QuestionnaireSectionInfo qnrSectionInfo in questionnaireSectionInfoList)
            {
                questionnaireSectionIdList.Add(qnrSectionInfo.QuestionnaireSectionId);
            }
            return questionnaireSectionIdList;
        }

        /// <summary>
        /// Builds a section info, with no parent hierarchy, for each parent section of
        /// this.DocumentId. This is the default section set for owners whose first asset names
        /// none.
        /// </summary>
        private List<QuestionnaireSectionInfo> GetParentQuestionnaireSectionInfoList()
        {
            QuestionnaireSectionList questionnaireSectionList = QuestionnaireSectionList.GetQuestionnaireSectionList(new QuestionnaireSectionList.ParentQuestionnaireSectionForDocumentIdCriteria(this.DocumentId));
            List<QuestionnaireSectionInfo> qnrSectionInfoList = new List<QuestionnaireSectionInfo>();
            foreach (QuestionnaireSection qnrSection in questionnaireSectionList)
            {
                QuestionnaireSectionInfo qnrSectionInfo = new QuestionnaireSectionInfo();
                qnrSectionInfo.QuestionnaireSectionId = qnrSection.Id;
                qnrSectionInfo.QuestionnaireParentHierarchy = null;
                qnrSectionInfoList.Add(qnrSectionInfo);
            }
            return qnrSectionInfoList;
        }
        /// <summary>
        /// Adds a row only for assets with IsSelected 1. FillUserAssetMap admits no other assets,
        /// so each asset in an owner's list gets a row.
        /// </summary>
        private void FillInvitationAssetMap(Guid invitationGuid, List<AssetInfo> assetInfolist, InvitationAssetMapList invitationAssetMapList)
        {
            foreach (AssetInfo info in assetInfolist)
            {
                if (info.IsSelected == 1)
                {
                    InvitationAssetMap invitationAssetmap = invitationAssetMapList.AddNew();
                    invitationAssetmap.InvitationId = invitationGuid;
                    invitationAssetmap.AssetId = info.ID;
                }
            }
        }

        /// <summary>
        /// One map row per section, with no deduplication.
        /// </summary>
        private void FillInvitationQuestionnaireMap(Guid invitationGuid, List<QuestionnaireSectionInfo> questionnaireSectionInfoList, InvitationQuestionnaireMapList invitationQuestionnaireMapList)
        {
            foreach(QuestionnaireSectionInfo info in questionnaireSectionInfoList)
            {
                InvitationQuestionnaireMap invitationQuestionnaireMap = invitationQuestionnaireMapList.AddNew();
                invitationQuestionnaireMap.InvitationId = invitationGuid;
                invitationQuestionnaireMap.QuestionnaireId = info.QuestionnaireSectionId;
                invitationQuestionnaireMap.QuestionnaireParentHierarchy = info.QuestionnaireParentHierarchy;
            }
        }

        /// <summary>
        /// Assets are keyed by Owner.SID trimmed, so SIDs that differ only by surrounding spaces
        /// share one invitation. ValidateUserInfo runs before the SID is read. Appending in walk
        /// order makes the first list entry the owner's first selected asset met in pre-order,
        /// which CreateInvitations relies on.
        /// </summary>
        private void FillUserAssetMap(AssetInfo assetInfo, Dictionary<string, List<AssetInfo>> userAssetMap)
        {
            if (assetInfo.SendInvite) // if SendInvite is false then there is no need to add to these assets to map
            {
                if ((assetInfo.Type == AssetType.Asset) || (assetInfo.Type == AssetType.Business_Asset))
                {
                    if (1 == assetInfo.IsSelected) // only attestors of selected assets should get assigned the invitation
                    {
                        Assessment.ValidateUserInfo(assetInfo);
                        List<AssetInfo> userAssetInfoList;
                        if (!userAssetMap.TryGetValue(assetInfo.Owner.SID.Trim(), out userAssetInfoList))
                        {
                            userAssetInfoList = new List<AssetInfo>();
                            userAssetMap.Add(assetInfo.Owner.SID.Trim(), userAssetInfoList);
                        }
                        userAssetInfoList.Add(assetInfo);
                    }
                }
            }
        }
        
        /// <summary>
        /// Logs, then throws a plain Exception, when the cast to AssetComplinaceInvitationInfo gave
        /// null.
        /// </summary>
        private void ValidateInvitationInfo(AssetComplinaceInvitationInfo invitationInfo)
        {
            if (null == invitationInfo)
            {
                string errorMessage = "Null invitationInfo received for aset compliance assessment";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        private void ValidateAssetInfo(AssetInfo assetInfo)
        {
            if (null == assetInfo)
            {
                string errorMessage = "Null assetinfo received";
                Logger.Instance.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Upserts every node of the invitation tree into the full asset list by id. Existing rows
        /// are refilled from the AssetInfo, new ids get a new row, and the whole list is saved once
        /// at the end.
        /// </summary>
        public void SaveAssetData(AssetComplinaceInvitationInfo invitationInfo)
        {
            AssetList assetList = AssetList.NewAssetList();
            Logger.Instance.Verbose("Getting asset list");
            // Contains and Get search this fully loaded list, which decides between updating and
            // adding.
            assetList = AssetList.GetAssetList();

            Logger.Instance.Verbose("Filling asset info");

            foreach (AssetInfo assetInfo in invitationInfo.AssetInfoList)
            {
                Asset asset = null;
                if (!assetList.Contains(assetInfo.ID))
                {
                    asset = assetList.AddNew();
                }
                else
                {
                    asset = assetList.Get(assetInfo.ID);
                }
                Asset.FillAsset(asset, assetInfo);
                if (assetInfo.ChildList != null)
                    this.AddAssetChildren(assetList, assetInfo, assetInfo.ChildList);
            }
            Logger.Instance.Verbose("Completed iteration of asset list");
            assetList.Save();
            Logger.Instance.Verbose("Saving asset list");
        }

        /// <summary>
        /// Recursive part of the upsert. A node whose id appears twice in the tree is filled twice,
        /// and the later fill wins.
        /// </summary>
        private void AddAssetChildren(AssetList assetList, AssetInfo Parent, List<AssetInfo> Children)
        {
            if (Children == null)
                return;

            foreach (AssetInfo assetInfo in Children)
            {
                Asset asset = null;
                if (!assetList.Contains(assetInfo.ID))
                {
                    asset = assetList.AddNew();
                }
                else
                {
                    asset = assetList.Get(assetInfo.ID);
                }
                Asset.FillAsset(asset, assetInfo);
                AddAssetChildren(assetList, assetInfo, assetInfo.ChildList);
            }
        }

        /// <summary>
        /// Adds tree nodes for the incoming hierarchy, with Guid.Empty as the parent of root nodes.
        /// A root not yet stored or pending gets a new node, and an existing one is looked up. Only
        /// a selected root becomes the selection root handed to its children. The whole pending
        /// tree is saved once at the end.
        /// </summary>
        public void SaveAssessmentAssetTree(AssetComplinaceInvitationInfo invitationInfo)
        {
            if (_assetNodeList == null)
            {
                _assetNodeList = AssessmentInvitationInfoAssetNodeList.GetAssessmentInvitationInfoAssetNodeList(AssessmentId);
            }
            

            foreach (AssetInfo assetInfo in invitationInfo.AssetInfoList)
            {
                AssessmentAssetTreeNode assessmentAssetTreeNode = null;
                AssessmentAssetTreeNode nodeForProces = null;
                // Duplicates are checked against two sources: nodes stored earlier
                // (_assetNodeList) and nodes already added to the in-memory tree.
                if ((!(_assetNodeList.Contains(assetInfo.ID))) && (!_assessmentassettree.Contains(AssessmentId, assetInfo.ID, Guid.Empty)))
                {
                    nodeForProces = _assessmentassettree.AddNew();
                    AssessmentAssetTreeNode.FillAssessmentAssetTreeNode(nodeForProces, AssessmentId, assetInfo.ID, Guid.Empty, assetInfo.IsSelected, null);

                    //This if block is for fetching selected node only to pass it childrens.
                    if (nodeForProces.IsSeleted == 1)
                    {
                        assessmentAssetTreeNode = nodeForProces;
                    }
                }
                else
                {
                    // For an existing root this may return null, and the children then start with
                    // no selection root.
                    nodeForProces = _assessmentassettree.GetNodeForAsessment(AssessmentId, assetInfo.ID, Guid.Empty);
                    if (nodeForProces != null && nodeForProces.IsSeleted == 1)
                    {
                        assessmentAssetTreeNode = nodeForProces;
                    }
                }
                if (assetInfo.ChildList != null)
                    AddAssessmentAssetTreeChildren(assetInfo, assetInfo.ChildList, assessmentAssetTreeNode);
            }
            _assessmentassettree.Save();
        }

        /// <summary>
        /// For each child, adds a (child, parent) tree node unless one is already stored or
        /// pending. The first selected Business_Asset added or found outside any selection root
        /// becomes the selectionRoot for its whole subtree. Below it, selectAllChildOfContainer
        /// skips the duplicate check, so every descendant gets a new node linked to that root.
        /// </summary>
        private void AddAssessmentAssetTreeChildren(AssetInfo Parent, List<AssetInfo> Children, AssessmentAssetTreeNode selectionRoot = null, bool selectAllChildOfContainer = false)
        {
            if (Children == null)
                return;

            if (_assetNodeList == null)
            {
                _assetNodeList = AssessmentInvitationInfoAssetNodeList.GetAssessmentInvitationInfoAssetNodeList(AssessmentId);
            }
            foreach (AssetInfo assetinfo in Children)
            {
                AssessmentAssetTreeNode nodeJustAdded = null;
                AssessmentAssetTreeNode selectionRootTemp = null;
                bool selectAllChildTemp = selectAllChildOfContainer;
                bool alreadyAdded = false;
                // Inside a selected business asset's subtree, no duplicate check is made and every
                // child is added as a new node.
                if (!selectAllChildOfContainer)
                {
                    if ((_assetNodeList.Where(o => o.AssetId == assetinfo.ID && o.ParentId == Parent.ID).Count() != 0) || _assessmentassettree.Contains(AssessmentId, assetinfo.ID, Parent.ID))
                    {
                        //Need not add child again, only the child contents needs to be added.
                        alreadyAdded = true;
                    }
                }
                if (!alreadyAdded)
                {
                    nodeJustAdded = _assessmentassettree.AddNew();
                    AssessmentAssetTreeNode.FillAssessmentAssetTreeNode(nodeJustAdded, AssessmentId, assetinfo.ID, Parent.ID, assetinfo.IsSelected, selectionRoot);
                }
                else if (selectionRoot == null && AssetType.Asset != assetinfo.Type)
                {
                    // An existing node outside any selection root that is not of type Asset has
                    // its IsSeleted refreshed from the incoming tree. Existing Asset nodes, and
                    // existing nodes under a selection root, are left as stored.
                    nodeJustAdded = _assessmentassettree.GetNodeForAsessment(AssessmentId, assetinfo.ID, Parent.ID);
                    if (nodeJustAdded != null)
                    {
                        if (nodeJustAdded.IsSeleted != assetinfo.IsSelected)
                            nodeJustAdded.IsSeleted = assetinfo.IsSelected;
                    }
                }
                if (selectionRoot == null)
                {
                    if (nodeJustAdded != null && nodeJustAdded.IsSeleted == 1 && AssetType.Business_Asset == assetinfo.Type)
                    {
                        /*
                        After a certain depth in selected hierarchy,
                        if the type is businessasset, selectionhierarchy stops and every children under it is displayed
                        */
                        selectionRootTemp = nodeJustAdded;
                        // This flag applies only to this node's subtree, not to later siblings.
                        selectAllChildTemp = true;
                    }
                }
                else
                {
                    // Inside a selection root, every descendant keeps pointing at the same root
                    // node, however deep it is.
                    selectionRootTemp = selectionRoot;
                }
                AddAssessmentAssetTreeChildren(assetinfo, assetinfo.ChildList, selectionRootTemp, selectAllChildTemp);
            }
        }

        #endregion

        #region Fetch Related
        /// <summary>
        /// Returns the nodes stored under one parent, and optionally one selected node, as a flat
        /// list. Each item carries ParentId in place of child links, converted by GetAssetsInfo.
        /// </summary>
        public static List<AssetInfoEx> GetIndividualAssetsInfo(Guid assessmentId, Guid parentAssestId, Guid? selectedNodeId = null)
        {
            try
            {
                AssessmentInvitationInfoAssetNodeList assetNodeList = AssessmentInvitationInfoAssetNodeList.GetAssessmentInvitationInfoAssetNodeList(assessmentId, parentAssestId, selectedNodeId);
                return GetAssetsInfo(assessmentId, assetNodeList);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred while retreiving Asset info for assessment = {0}, ParentAssetId = {1}", assessmentId.ToString(), parentAssestId.ToString());
                throw;
            }
        }

        /// <summary>
        /// Passes Guid.Empty as the parent id and no selected node to the three-argument overload,
        /// and logs and rethrows any failure.
        /// </summary>
        public static List<AssetInfoEx> GetIndividualAssetsInfo(Guid assessmentId)
        {
            try
            {
                return GetIndividualAssetsInfo(assessmentId, Guid.Empty, null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred while retreiving Asset info for assessment = {0}", assessmentId.ToString());
                throw;
            }
        } 

        /// <summary>
        /// Runs the same tree-node query that GetInvitationInfo uses, but returns the nodes flat
        /// and in query order, without the parent-first ordering.
        /// </summary>
        public static List<AssetInfoEx> GetParentAssetTreeInfo(Guid assessmentId)
        {
            try
            {
                AssessmentInvitationInfoAssetNodeList assetNodeList = AssessmentInvitationInfoAssetNodeList.GetAssessmentInvitationInfoAssetTreeNodeList(assessmentId);
                return GetAssetsInfo(assessmentId, assetNodeList);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred while retreiving Asset info for assessment {0} ", assessmentId.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs the query that loads every invitation asset node of the assessment and returns the
        /// nodes flat.
        /// </summary>
        public static List<AssetInfoEx> GetAllAssetsInfo(Guid assessmentId)
        {
            try
            {
                AssessmentInvitationInfoAssetNodeList assetNodeList = AssessmentInvitationInfoAssetNodeList.GetAssessmentInvitationInfoAssetNodeList(assessmentId);
                return GetAssetsInfo(assessmentId, assetNodeList);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred while retreiving Asset info for assessment = {0}}", assessmentId.ToString());
                throw;
            }
        }

        /// <summary>
        /// Unlike GetInvitationInfo, no selection mode is derived, ReadState is not set, and node
        /// order is kept as loaded. The questionnaire map list is loaded once per call and shared
        /// by all nodes.
        /// </summary>
        private static List<AssetInfoEx> GetAssetsInfo(Guid assessmentId, AssessmentInvitationInfoAssetNodeList assetNodeList)
        {
            try
            {
                InvitationQuestionnaireMapList invitationQuestionnaireMapList = InvitationQuestionnaireMapList.GetInvitationQuestionnaireMapList(new InvitationQuestionnaireMapList.InvitationQnrMapForAssessmentIdCriteria(assessmentId));

                List<AssetInfoEx> assetInfoEx = new List<AssetInfoEx>();
                foreach (AssessmentInvitationInfoAssetNode node in assetNodeList)
                {
                    AssetInfoEx asset = new AssetInfoEx();
                    asset.ID = node.AssetId;
                    asset.IsSelected = node.IsSeleted;
                    asset.Name = node.Name;
                    // Every returned asset is marked to send, whatever its IsSelected value.
                    asset.SendInvite = true;
                    asset.SubType = node.SubType;
                    asset.Type = (AssetType)node.AssetType;
                    asset.ParentId = node.ParentId;
                    if (node.IsEntireQuestionnaireAssigned.HasValue)
                    {
                        asset.IsEntireQuestionnaireAssigned = node.IsEntireQuestionnaireAssigned.Value;
                    }
                    if (node.InvitationId.HasValue)
                    {
                        if (Guid.Empty != node.InvitationId)
                        {
                            asset.QuestionnaireSectionInfoList = GetQuestionnaireSectionInfoList2(invitationQuestionnaireMapList, node.InvitationId.Value);
                        }
                    }
                    if (!String.IsNullOrEmpty(node.OwnerSID))
                    {
                        if (node.OwnerInvitationStatus.Value != (int)InvitationStatus.NotEligible)
                        {
                            asset.Owner = new UserInfo { Name = node.OwnerName, DisplayName = node.OwnerDisplayName, SID = node.OwnerSID, UserInfoType = (UserInfoType)node.OwnerUserInfoType, UserLevel = node.OwnerUserLevel.HasValue ? node.OwnerUserLevel.Value : 3, Path = node.OwnerDN, Email = node.OwnerEmail, Enabled = node.OwnerEnabled.HasValue ? node.OwnerEnabled.Value : false, Comments = node.OwnerComments };
                        }
                    }

                    assetInfoEx.Add(asset);
                }

                return assetInfoEx;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "An error ocurred while retreiving Asset info for assessment {0}, assetid ");
                throw;
            }
        }
        #endregion

        #region Data Access
        /// <summary>
        /// Same matching as GetQuestionnaireSectionInfoList, made static because the static fetch
        /// methods have no instance to call the instance version on.
        /// </summary>
        private static List<QuestionnaireSectionInfo> GetQuestionnaireSectionInfoList2(InvitationQuestionnaireMapList invitationQuestionnaireMapList, Guid invitationId)
        {
            List<QuestionnaireSectionInfo> qnrSectionInfoList = new List<QuestionnaireSectionInfo>();

            if (null == invitationQuestionnaireMapList || (invitationQuestionnaireMapList.Count <= 0))
            {
                return qnrSectionInfoList;
            }
            if (Guid.Empty == invitationId)
            {
                return qnrSectionInfoList;
            }
            foreach (InvitationQuestionnaireMap map in invitationQuestionnaireMapList)
            {
                if (map.InvitationId.Equals(invitationId))
                {
                    QuestionnaireSectionInfo qnrSectionInfo = new QuestionnaireSectionInfo();
                    qnrSectionInfo.QuestionnaireParentHierarchy = map.QuestionnaireParentHierarchy;
                    qnrSectionInfo.QuestionnaireSectionId = map.QuestionnaireId;
                    qnrSectionInfoList.Add(qnrSectionInfo);
                }
            }
            return qnrSectionInfoList;
        }

        #endregion


        /// <summary>
        /// Sends DBNull when AssetAttesterType is null, and otherwise its int value, with DbType
        /// Int32 in both cases. ReadProperty reads the value without the authorization checks that
        /// GetProperty applies.
        /// </summary>
        protected override void AddAssetAttesterType(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@AssetAttesterType", ReadProperty(AssetAttesterTypeProperty) == null ? (object)DBNull.Value : (object)ReadProperty(AssetAttesterTypeProperty).Value).DbType = DbType.Int32;
        }

        /// <summary>
        /// LoadProperty stores the column value without running business rules or marking the
        /// object dirty, so fetching does not make the object look changed.
        /// </summary>
        protected override void LoadAdditionalProperties(SafeDataReader dr)
        {
            LoadProperty(AssetAttesterTypeProperty, LoadObject("AssetAttesterType", dr));
        }
    }       
    
    
}
