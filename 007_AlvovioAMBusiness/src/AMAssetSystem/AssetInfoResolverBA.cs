/*
 * Expands the assets selected for an assessment in business-asset-only mode and builds them into
 * one AssetInfo tree. Selections come in either as flat path entries (ResolveAllAssetInfo) or as
 * an AssetInfo tree, which CreateResolveAssetPathList flattens into path entries with directory
 * paths for nested business assets. ResolveBusinessAssets then asks the asset system for the
 * children of each unresolved folder or business asset. It appends each child to the shared path
 * list and queues non-leaf children, repeating until a pass finds nothing new.
 * GetAssetInfoHierarchy walks each entry's path chain from root to leaf, creating or reusing tree
 * nodes. The scheduled entry point first removes assets whose owner or asset cannot be found and
 * records them as errors, using the resolvedUserSIDList and inherited owner caches.
 */
namespace Alvovio.AM.Business.AMAssetSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RAM.AssetSystemLib;
    using Alvovio.AM.Util;
    using Logging;
    using System.Web;
    using Alvovio.AM.Business.ADModel;

    /// <summary>
    /// Business Logic Layer for Asset Info extraction and resolution
    /// </summary>
    public class AssetInfoResolverBA : AssetInfoResolver
    {
        #region Constructor

        /// <summary>
        /// Passes the assessment ID to the base class and fixes the selection mode to business
        /// assets only for every resolution done by this instance.
        /// </summary>
        public AssetInfoResolverBA(Guid assmntID)
            : base(assmntID)
        {
            assetSelectionMode = AssetSelectionMode.BAOnly;
        }

        #endregion

        /// <summary>
        /// Resolve all the Asset Info
        /// </summary>
        /// <param name="assets">IEnumerable Assets</param>
        /// <returns>Summerise Asste Info</returns>
        public override AssetInfo ResolveAllAssetInfo(IEnumerable<AssetPathInfo> assets)
        {
            List<AssetInfoEx> alreadySentInfoList = null;
            // A separate list that ResolveBusinessAssets appends resolved children to by
            // reference, so it ends up holding the passed entries plus everything found below
            // them.
            IList<AssetPathInfo> newAssets = assets.ToList<AssetPathInfo>();

            // Only a Sent assessment loads its already sent asset tree; in any other state the
            // list stays null and is passed on as null.
            if (this.AssessmentStatus == AssessmentStatus.Sent)
            {
                Logger.Instance.Verbose("Getting already sent assets list from DB for Sent assessment id '{0}'", this.assessementID);
                alreadySentInfoList = ProceduralAssessment.GetParentAssetTreeInfo(this.assessementID);
            }

            // The already sent list is passed for both of the last two parameters.
            List<ResolvedAssetPathInfo> resolvedAssets = GetResolvedAssetPathInfo(assets, newAssets, alreadySentInfoList, alreadySentInfoList);
            // ResolveAsset mode expands only folders, so business assets found under a folder are
            // added to the list but not expanded further.
            ResolveBusinessAssets(ref resolvedAssets, ref newAssets, ResolveAssetType.ResolveAsset);
            // Rebinds the parameter to the expanded list, so the hierarchy is built from the
            // original entries plus every appended child.
            assets = newAssets.Cast<AssetPathInfo>();
            // True turns on pruning of business assets nested under a selected business asset and
            // of duplicate selections of one ID under different paths.
            return GetAssetInfoHierarchy(assets, true);
        }

        /// <summary>
        /// Resolves Asset Info defer
        /// </summary>
        /// <param name="assetInfoList"></param>
        /// <returns></returns>
        public override List<AssetInfo> ResolveDeferedAllAssetInfo(List<AssetInfo> assetInfoList)
        {
            IList<AssetPathInfo> newAssets = new List<AssetPathInfo>();
            AssetPathInfo parentpathInfo = new AssetPathInfo();
            // Flattens the incoming tree. Only business assets below the top level land in
            // newAssets, and as a side effect folders in the source tree are set to IsSelected =
            // 2.
            CreateResolveAssetPathList(assetInfoList, newAssets, parentpathInfo, true);
            // A copy of all collected business assets. The expanded children are appended to it
            // below, while newAssets is narrowed to the selected ones.
            IList<AssetPathInfo> createResolveAssetPathList = newAssets.ToList<AssetPathInfo>();
            List<AssetInfoEx> alreadySentInfoList = null;

            // Unlike ResolveAllAssetInfo, the sent tree is loaded whenever an assessment ID is
            // set, whatever the assessment's status.
            if (this.assessementID != Guid.Empty)
            {
                alreadySentInfoList = ProceduralAssessment.GetParentAssetTreeInfo(this.assessementID);
            }

            // Only entries with IsSelected exactly 1 seed resolution; entries with 0 or other
            // values stay in the copy but are not expanded.
            newAssets = newAssets.Where(o => o.IsSelected == 1).ToList();
            List<ResolvedAssetPathInfo> resolvedAssets = GetResolvedAssetPathInfo(newAssets, createResolveAssetPathList, alreadySentInfoList, alreadySentInfoList);
            // ResolveBussinessAsset mode expands only business assets, following their
            // associations one level per pass.
            ResolveBusinessAssets(ref resolvedAssets, ref createResolveAssetPathList, ResolveAssetType.ResolveBussinessAsset);

            IEnumerable<AssetPathInfo> assets = createResolveAssetPathList.Cast<AssetPathInfo>();
            // False keeps nested and duplicate business assets in the tree.
            AssetInfo assetInfoHierarchy = GetAssetInfoHierarchy(assets, false);
            // Always a single-element list: the whole tree, or an empty AssetInfo when nothing was
            // collected.
            return new List<AssetInfo>() { assetInfoHierarchy };
        }

        /// <summary>
        /// Resolve Asset Information for scheduled assessment
        /// </summary>
        /// <param name="assetInfoList">Asset Info List</param>
        /// <param name="resolveErrorList">Resolved Error list</param>
        /// <returns></returns>
        public override List<AssetInfo> ResolveAllAssetInfoForSchedule(List<AssetInfo> assetInfoList, List<ErrorResolveData> resolveErrorList)
        {
            // A fresh SID cache for this run. ValidateOwners reads and appends to it, so it must
            // be assigned before that call.
            resolvedUserSIDList = new List<string>();
            // Removes failing entries from assetInfoList in place, so the deferred resolution
            // below sees only entries that passed.
            ValidateOwners(assetInfoList, resolveErrorList);
            return ResolveDeferedAllAssetInfo(assetInfoList);
        }

        #region private methods

        /// <summary>
        /// Override to fill data with match the path
        /// </summary>
        /// <param name="a">Current Asset</param>
        /// <param name="currentAssetInfo">New Asset</param>
        /// <returns>True - If match the path</returns>
        protected override bool DoAssetMatch(AssetPathInfo a, AssetInfo currentAssetInfo)
        {
            string message = String.Format("currentAsset path'{0}',  a Path '{1}' ", getPath(a.Path), currentAssetInfo.PathHierarchy);
            Logger.Instance.Write(LogMessageLevels.Verbose, message);
            // A match needs the same ID and the identical backslash path. For example, the same ID
            // under \Corp\Fin and \Corp\HR does not match, so one asset at two places counts as
            // two entries.
            return (a.ID == currentAssetInfo.ID && string.Equals(getPath(a.Path), currentAssetInfo.PathHierarchy));
        }

        /// <summary>
        /// Validate the sub owners
        /// </summary>
        /// <param name="assetInfoList">Asset Info List</param>
        /// <param name="resolveErrorList">Error List</param>
        private void ValidateOwners(List<AssetInfo> assetInfoList, List<ErrorResolveData> resolveErrorList)
        {
            // A null child list ends the recursion.
            if (assetInfoList == null)
            {
                return;
            }

            // The loop is index-based because entries are removed in place. Each removal is
            // followed by i--, so the element that shifts into slot i is not skipped.
            for (int i = 0; i < assetInfoList.Count; i++)
            {
                // Only entries flagged for invitation are checked. Other entries are kept as they
                // are, but their children are still visited at the end of the loop.
                if (assetInfoList[i].SendInvite)
                {
                    AssetInfo currentAssetInfo = assetInfoList[i];
                    Logger.Instance.Verbose("Checking for Asset '{0}', Validating User'{1}' .", currentAssetInfo.Name, currentAssetInfo.Owner.Name);

                    // Counts errors already recorded as UserNotFound for this owner's SID; a hit
                    // means an earlier asset of this owner failed the AD lookup, so no second
                    // lookup is done.
                    int result = resolveErrorList.Where(user => user.UserSID == currentAssetInfo.Owner.SID && user.ErrorState == ErrorResolveState.UserNotFound).Count();
                    if (result > 0)
                    {
                        // User is already added in list
                        ErrorResolveData resolveErrorData = resolveErrorList.Where(user => user.UserSID == currentAssetInfo.Owner.SID).First();
                        // The asset joins the first error entry with this SID, whatever that
                        // entry's state. For example, two assets owned by the same missing user
                        // produce one error entry listing both.
                        ErrorAssetInfo tempAssetInfo = new ErrorAssetInfo(currentAssetInfo.ID, currentAssetInfo.Name, currentAssetInfo.Type);
                        resolveErrorData.AssetList.Add(tempAssetInfo);
                        Logger.Instance.Error("Removing Asset id '{0}' and Name '{1}' from list", currentAssetInfo.ID, currentAssetInfo.Name);
                        // A removed entry skips the folder recursion at the end of the loop, so
                        // its children are not validated.
                        assetInfoList.RemoveAt(i);
                        i--;
                        continue;
                    }

                    // User is already resolved
                    result = resolvedUserSIDList.Where(user => user == currentAssetInfo.Owner.SID).Count();
                    // A SID in resolvedUserSIDList already passed the AD check in this run, so the
                    // directory is not queried again.
                    if (result > 0)
                    {
                        Logger.Instance.Verbose("User '{0}' is already Resolved.", currentAssetInfo.Owner.Name);
                    }
                    else
                    {
                        Logger.Instance.Verbose("Resolving User'{0}' from AD", currentAssetInfo.Owner.Name);

                        // Check for User existance in AD
                        if (!ADAccount.IsUserExistsOnSID(currentAssetInfo.Owner.SID))
                        {
                            // The owner is missing in AD, so a new UserNotFound entry is started
                            // for this SID; later assets of the same owner join it through the
                            // check above.
                            Logger.Instance.Error("User '{0}' not found in AD", currentAssetInfo.Owner.Name);
                            Logger.Instance.Error("Adding Asset '{0}' and User info in error list", currentAssetInfo.Name);

                            // Create Error for User
                            ErrorResolveData resolveErrorData = new ErrorResolveData();
                            resolveErrorData.ErrorState = ErrorResolveState.UserNotFound;
                            resolveErrorData.UserSID = currentAssetInfo.Owner.SID;
                            resolveErrorData.UserName = currentAssetInfo.Owner.Name;
                            ErrorAssetInfo errorAssetInfo = new ErrorAssetInfo(currentAssetInfo.ID, currentAssetInfo.Name, currentAssetInfo.Type);
                            resolveErrorData.AssetList.Add(errorAssetInfo);
                            resolveErrorList.Add(resolveErrorData);

                            Logger.Instance.Error("Removing Asset id '{0}' and Name '{1}' from list", currentAssetInfo.ID, currentAssetInfo.Name);

                            // Delete the Asset from the list
                            assetInfoList.RemoveAt(i);
                            i--;
                            continue;
                        }

                        // Only SIDs that passed the AD check are cached.
                        resolvedUserSIDList.Add(currentAssetInfo.Owner.SID);
                    }

                    Logger.Instance.Verbose("Now try to resolve Asset '{0}' from CCS Asset system", currentAssetInfo.Name);

                    // Check for Invited asset existance
                    if (!assetSystem.IsAssetExists(currentAssetInfo.ID))
                    {
                        // The asset check runs only after the owner passed. Each missing asset
                        // gets its own AssetNotFound entry, even when its owner already has one.
                        Logger.Instance.Error("Asset '{0}'  Name '{1}' not found in CCS Asset System", currentAssetInfo.ID, currentAssetInfo.Name);
                        Logger.Instance.Error("Adding associated User '{0}' error list", currentAssetInfo.Owner.Name);

                         // Create Error for User
                        ErrorResolveData resolveErrorData = new ErrorResolveData();
                        resolveErrorData.ErrorState = ErrorResolveState.AssetNotFound;
                        resolveErrorData.UserSID = currentAssetInfo.Owner.SID;
                        resolveErrorData.UserName = currentAssetInfo.Owner.Name;
                        ErrorAssetInfo errorAssetInfo = new ErrorAssetInfo(currentAssetInfo.ID, currentAssetInfo.Name, currentAssetInfo.Type);
                        resolveErrorData.AssetList.Add(errorAssetInfo);
                        resolveErrorList.Add(resolveErrorData);

                        assetInfoList.RemoveAt(i);
                        i--;
                        continue;
                    }
                }

                // For Folder
                if (assetInfoList[i].Type != AssetType.Asset)
                {
                    // Each surviving entry that is not a plain Asset has its children validated
                    // against the same error list, whether or not it was flagged for invitation.
                    ValidateOwners(assetInfoList[i].ChildList, resolveErrorList);
                }
            }
        }


        /// <summary>
        /// Get the Path
        /// </summary>
        /// <param name="pathInfo">PAth info</param>
        /// <returns>String Path</returns>
        private string getPath(PathInfo pathInfo)
        {
            // The chain has ended. The recursion puts each element's name before those further
            // along the chain; for example, the chain Corp then Fin yields \Corp\Fin, with HTML
            // entities in the names decoded.
            if (pathInfo == null)
            {
                return string.Empty;
            }

            string path = @"\" + HttpUtility.HtmlDecode(pathInfo.Name) + getPath(pathInfo.Path);
            return path;
        }

        /// <summary>
        /// Extract the Asset Info from the path Info
        /// </summary>
        /// <param name="assets">Asset list</param>
        /// <param name="removeChildsAndDuplicateBAs">Remove childs and duplicate Business Assets from child's</param>
        /// <returns>Summerise Info</returns>
        private AssetInfo GetAssetInfoHierarchy(IEnumerable<AssetPathInfo> assets, bool removeChildsAndDuplicateBAs = false)
        {
            Logger.Instance.Write(LogMessageLevels.Verbose, "Calling GetAssetInfoHierarchy - Start");
            // Wall-clock start for the timing log at the end; it has no effect on the result.
            DateTime dtAssetInfoStart = System.DateTime.Now;

            // Holds the first node recorded for each selected asset ID; it is used only when
            // removeChildsAndDuplicateBAs is true.
            Dictionary<Guid, AssetInfo> selectedAssets = new Dictionary<Guid, AssetInfo>();
            // Root of the result. The first node created becomes the root, and later nodes are
            // reachable only as its descendants.
            AssetInfo resultantAssetInfo = null;

            foreach (var a in assets)
            {
                AssetInfo parent_assetInfo = null;
                PathInfo path = a.Path;
                string objectPath = string.Empty;
                // Decodes HTML entities on the input entries themselves, so callers see the
                // decoded values afterwards.
                a.Name = HttpUtility.HtmlDecode(a.Name);
                a.ADAMPath = HttpUtility.HtmlDecode(a.ADAMPath);

                string message = String.Format("Asset id '{0}', name '{1}' ", a.ID, a.Name);
                Logger.Instance.Write(LogMessageLevels.Verbose, message);

                // Walks the chain from the root outward. objectPath grows by one segment per
                // level, for example \Corp and then \Corp\Fin, and serves as both the lookup key
                // and the stored PathHierarchy.
                while (path != null)
                {
                    objectPath = objectPath + "\\" + HttpUtility.HtmlDecode(path.Name);
                    // Reuses a node already built by an earlier entry with the same ID and path,
                    // so shared ancestors are created only once.
                    AssetInfo currentAssetInfo = SearchInAssetInfoHierarchy(resultantAssetInfo, path.ID, objectPath, AssetSelectionMode.BAOnly);

                    message = String.Format("Asset path '{0}'", objectPath);
                    Logger.Instance.Write(LogMessageLevels.Verbose, message);

                    // We did not find an entry in the list, so we have to create a new
                    if (currentAssetInfo == null)
                    {
                        // A new node takes its identity from the path element but its
                        // questionnaire data from the entry being walked. An ancestor created here
                        // therefore carries the sections of the entry that created it.
                        currentAssetInfo = new AssetInfo();
                        currentAssetInfo.ID = path.ID;
                        currentAssetInfo.Name = path.Name;
                        currentAssetInfo.Type = path.Type;
                        currentAssetInfo.SubType = path.SubType;
                        currentAssetInfo.QuestionnaireSectionInfoList = a.QuestionnaireSectionInfoList;
                        currentAssetInfo.IsEntireQuestionnaireAssigned = a.IsEntireQuestionnaireAssigned;
                        currentAssetInfo.PathHierarchy = objectPath;

                        // Lazy initialization
                        if (resultantAssetInfo == null)
                        {
                            resultantAssetInfo = currentAssetInfo;
                        }

                        // Add the child for the parent (If any)
                        if (parent_assetInfo != null)
                        {
                            // ChildList is created when the first child is added.
                            if (parent_assetInfo.ChildList == null)
                            {
                                parent_assetInfo.ChildList = new List<AssetInfo>();
                            }

                            parent_assetInfo.ChildList.Add(currentAssetInfo);
                        }
                    }

                    message = String.Format("currentAsset id '{0}', name '{1}' Path '{2}'", currentAssetInfo.ID, currentAssetInfo.Name, currentAssetInfo.PathHierarchy);
                    Logger.Instance.Write(LogMessageLevels.Verbose, message);
                    
                    // Runs before the pruning checks below, which read IsSelected and ReadState
                    // from the node as this call leaves it.
                    UpdateDataFromList(assets, currentAssetInfo);

                    
                    if (removeChildsAndDuplicateBAs)
                    {
                        // A business asset directly below a selected business asset is dropped
                        // from its parent's children. It still serves as parent for the next level
                        // of this chain.
                        if (parent_assetInfo != null && parent_assetInfo.Type == AssetType.Business_Asset && parent_assetInfo.IsSelected == 1 && currentAssetInfo!= null && currentAssetInfo.Type == AssetType.Business_Asset)
                        {
                            if (parent_assetInfo.ChildList.Count() > 0)
                            {
                                parent_assetInfo.ChildList.Remove(currentAssetInfo);
                            }
                        }
                        // Try to get the entry from the dictionary
                        else if (currentAssetInfo.IsSelected == 1)
                        {
                            // The ID has been seen before. Only an occurrence at a different path
                            // is handled; a repeat at the identical path changes nothing.
                            if (selectedAssets.Keys.Contains(currentAssetInfo.ID) == true)
                            {
                                // Check the other path entry (NOTE : Here we try to find the alternate path in the dictionary, if there are more than one retail item from same parent)
                                if (selectedAssets.Where(o => o.Key == currentAssetInfo.ID && !o.Value.PathHierarchy.Equals(currentAssetInfo.PathHierarchy)).Count() > 0)
                                {
                                    AssetInfo availableAssetInfo = null;
                                    if (selectedAssets.TryGetValue(currentAssetInfo.ID, out availableAssetInfo))
                                    {
                                        // ReadState 1 beats 0. The new node replaces the recorded
                                        // one in the dictionary, and the old node is deselected
                                        // but stays in the tree.
                                        if (availableAssetInfo.ReadState == 0 && currentAssetInfo.ReadState == 1)
                                        {
                                            selectedAssets.Remove(currentAssetInfo.ID);
                                            selectedAssets.Add(currentAssetInfo.ID, currentAssetInfo);
                                            availableAssetInfo.IsSelected = 0;
                                        }
                                        else if (availableAssetInfo.IsSelected == 1 && currentAssetInfo.IsSelected == 1)
                                        {
                                            // Otherwise, when both are selected, the later
                                            // occurrence is removed from its parent and the first
                                            // is kept. A root-level duplicate has no parent and
                                            // stays.
                                            if (parent_assetInfo != null && parent_assetInfo.ChildList.Count() > 0)
                                            {
                                                parent_assetInfo.ChildList.Remove(currentAssetInfo);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // First selected occurrence of this ID; later ones are compared
                                // against it.
                                selectedAssets.Add(currentAssetInfo.ID, currentAssetInfo);
                            }
                        }

                    }

                    // Steps down the chain. The current node becomes parent for the next element,
                    // even if it was just removed from its own parent.
                    parent_assetInfo = currentAssetInfo;
                    path = path.Path;
                }
                
            }
            DateTime dtAssetInfoEnd = System.DateTime.Now;
            TimeSpan createListTimeSpan = dtAssetInfoEnd - dtAssetInfoStart;
            Logger.Instance.Write(LogMessageLevels.Verbose, "Calling GetAssetInfoHierarchy - End");
            Logger.Instance.Write(LogMessageLevels.Verbose, "GetAssetInfoHierarchy - Time taken(mm:ss:ms) = {0}:{1}:{2}", createListTimeSpan.Minutes, createListTimeSpan.Seconds, createListTimeSpan.Milliseconds);

            // With no entries, an empty AssetInfo is returned instead of null.
            if (resultantAssetInfo == null)
            {
                resultantAssetInfo = new AssetInfo();
            }

            return resultantAssetInfo;
        }

        /// <summary>
        /// Remove UnSelected BA Path 
        /// </summary>
        /// <param name="assetInfoHierarchy">Asset Info Hierarchy</param>
        /// <returns>True - Identifed folder this need to remove, False - Folder should be keep</returns>
        private bool RemoveUnSelectedBAPath(AssetInfo assetInfoHierarchy)
        {
            // A selected node that is not a business asset is kept, and its subtree is not
            // visited.
            if (assetInfoHierarchy.Type != AssetType.Business_Asset && assetInfoHierarchy.IsSelected  == 1)
            {
                return false;
            }
            else if (assetInfoHierarchy.ChildList == null || assetInfoHierarchy.ChildList.Count() == 0)
            {
                // A leaf is removed only when IsSelected is 0. Any other value, such as the 2 set
                // on folders, keeps it.
                if (assetInfoHierarchy.IsSelected == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Walks children from last to first so RemoveAt does not shift unvisited indices.
                // The method returns right after the first removal and reports whether the list is
                // now empty.
                for (int i = (assetInfoHierarchy.ChildList.Count - 1); i >= 0; i--)
                {
                    bool removeItem = RemoveUnSelectedBAPath(assetInfoHierarchy.ChildList[i]);
                    if (removeItem)
                    {
                        assetInfoHierarchy.ChildList.RemoveAt(i);
                        if (assetInfoHierarchy.ChildList.Count == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            // No child asked to be removed, so the node stays.
            return false;
        }        

        /// <summary>
        /// Create Resolved Asset Path Info
        /// </summary>
        /// <param name="assetInfoList">Asset Info</param>
        /// <param name="newAssets">New Assets</param>
        /// <param name="parentPathInfo">Parent Path Info</param>
        /// <param name="isFirstCall">Is Invoking method the first call</param>
        private void CreateResolveAssetPathList(List<AssetInfo> assetInfoList, IList<AssetPathInfo> newAssets, AssetPathInfo parentPathInfo, bool isFirstCall = false)
        {
            // A null list marks a leaf.
            if (assetInfoList == null)
            {
                return;
            }

            for (int i = 0; i < assetInfoList.Count; i++)
            {
                // Each source node is copied into a new path entry; the source object itself is
                // not put into the list.
                AssetPathInfo currentPathInfo = new AssetPathInfo();
                currentPathInfo.Owner = assetInfoList[i].Owner;
                currentPathInfo.SendInvite = assetInfoList[i].SendInvite;
                currentPathInfo.ID = assetInfoList[i].ID;
                currentPathInfo.IsSelected = assetInfoList[i].IsSelected;
                currentPathInfo.Name = assetInfoList[i].Name;
                currentPathInfo.QuestionnaireSectionInfoList = assetInfoList[i].QuestionnaireSectionInfoList;
                currentPathInfo.SubType = assetInfoList[i].SubType;
                currentPathInfo.Type = assetInfoList[i].Type;
                currentPathInfo.Version = assetInfoList[i].Version;

                // only the top level gets its own path; all others get the parent path
                if (isFirstCall)
                {
                    // A top-level node gets a one-element path chain typed as Folder with no
                    // parent. It is never added to newAssets, whatever its own type.
                    currentPathInfo.Path = new PathInfo()
                    {
                        ID = currentPathInfo.ID, 
                        Name = currentPathInfo.Name, 
                        Type = AssetType.Folder, 
                        SubType = IsNullOrEmpty(string.Empty), // Since this will be used for displaying the paths only, hence it is imp to set it to empty, because we are no longer sending Sub Type in assessment
                        Path = null
                    };

                    parentPathInfo = currentPathInfo;

                }
                else
                {                    
                    // A nested node gets a chain built by the base class from the parent entry's
                    // path.
                    CreateAssetPathInfo(parentPathInfo, currentPathInfo, true);

                    // Collect business assets in the list
                    if (currentPathInfo.Type == AssetType.Business_Asset)
                    {
                        // A business asset is collected and given a directory path built from its
                        // chain.
                        newAssets.Add(currentPathInfo);

                        string strADAMPath = string.Empty;
                        // Starts empty so that GetADAMPath anchors the first chain element under
                        // ADAMRootPath.
                        GetADAMPath(currentPathInfo.Path, ref strADAMPath);
                        currentPathInfo.ADAMPath = strADAMPath;
                    }
                    else if (currentPathInfo.Type == AssetType.Folder)
                    {
                        // Changes the source tree node, not the path entry, which keeps the value
                        // copied above.
                        assetInfoList[i].IsSelected = 2; // For folder we will select it in IDM portal UI
                    }
                }

                if (assetInfoList[i].ChildList != null)
                {
                    // Children use the current entry as parent. isFirstCall defaults to false, so
                    // only the outermost level is treated as top level.
                    CreateResolveAssetPathList(assetInfoList[i].ChildList, newAssets, currentPathInfo);
                }
            }
        }

        /// <summary>
        /// Get the ADAM path
        /// </summary>
        /// <param name="pathInfo">Path Info</param>
        /// <param name="strADAMPath">Full ADAM Path</param>
        private void GetADAMPath(PathInfo pathInfo, ref string strADAMPath)
        {
            // The chain is exhausted and the distinguished name is complete.
            if (pathInfo == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(strADAMPath))
            {
                // The first (root) element anchors under ADAMRootPath and always uses its name,
                // even when it is a business asset.
                strADAMPath = string.Format("CN={0},{1}", pathInfo.Name, AssetInfoResolver.ADAMRootPath);
            }
            else
            {
                // For Business Asset
                if (pathInfo.Type == AssetType.Business_Asset)
                {
                    // Deeper business assets are named by ID and other types by name. Each element
                    // is prepended, so the leaf comes first: for example, root Corp, folder Fin
                    // and a business asset with ID g give CN=g,CN=Fin,CN=Corp,<ADAMRootPath>.
                    strADAMPath = string.Format("CN={0},{1}", pathInfo.ID, strADAMPath);
                }
                else
                {
                    strADAMPath = string.Format("CN={0},{1}", pathInfo.Name, strADAMPath);
                }                
            }

            GetADAMPath(pathInfo.Path, ref strADAMPath);
        }

        /// <summary>
        /// Resolve Child Asset Info
        /// </summary>
        /// <param name="a">Current Asset Path Info</param>
        /// <param name="resolvedAssets">Resolved Assets</param>
        /// <param name="assets">Assets</param>
        /// <param name="resolveAssetType">Type of Assets</param>
        private void ResolveChildAssetInfo(ResolvedAssetPathInfo a, ref List<ResolvedAssetPathInfo> resolvedAssets, ref IList<AssetPathInfo> assets, ResolveAssetType resolveAssetType)
        {
            try
            {
                Logger.Instance.Write(LogMessageLevels.Verbose, "Calling ResolveAssetInfo - Start");
                DateTime dtAllResolvedCallStart = System.DateTime.Now;

                Logger.Instance.Verbose("Fetching Associated childs for {0}", a.Name);
                // Without an asset system nothing is fetched and no children are added; the caller
                // has already marked the entry resolved.
                if (assetSystem == null)
                {
                    Logger.Instance.Error("Asset System is not initialized");
                    return;
                }

                // This is the shared allResolvedAssets collection, which the next call clears.
                // This loop consumes all of it before ResolveBusinessAssets requests any other
                // parent's children.
                IList<AssetDetail> allResolvedAssets = GetAllAssetDetails(a.ADAMPath, a.Type, a.ID, resolveAssetType);

                Logger.Instance.Verbose("Fetched {0} associate child for {1} ", allResolvedAssets.Count, a.Name);

                Logger.Instance.Write(LogMessageLevels.Verbose, "Calling Owner Assign Loop - Start");
                DateTime dtOwnerAssignLoopStart = System.DateTime.Now;

                // Every child built below is hung under the entry being resolved.
                AssetPathInfo currentAssestPath = a;
                CacheOwnerFound isCacheOwnerFound = CacheOwnerFound.NotInCache;
                foreach (AssetDetail assetDetail in allResolvedAssets)
                {
                    AssetPathInfo assetPathInfo = new AssetPathInfo();
                    assetPathInfo.ID = assetDetail.ID;
                    assetPathInfo.Name = assetDetail.DisplayName;

                    // if this is a business asset and an owner username is present, retrieve his properties from AD
                    if (assetDetail.Type == AssetType.Business_Asset)
                    {
                        // Reset for each business asset. For other types the previous value
                        // carries over, but their Owner is never set, so the caching step at the
                        // end of the loop skips them.
                        isCacheOwnerFound = CacheOwnerFound.NotInCache;

                        if (!string.IsNullOrEmpty(assetDetail.Owner))
                        {
                            // Now Check in currently processed Cache Owner List
                            foreach (UserInfo userInfoFromList in cacheOwnerList)
                            {
                                // The owner name is compared case-insensitively with each cached
                                // user's Name and DisplayName; the first match wins.
                                if(string.Compare(assetDetail.Owner, userInfoFromList.Name, true) == 0 || string.Compare(assetDetail.Owner, userInfoFromList.DisplayName, true) == 0)
                                {
                                    isCacheOwnerFound = CacheOwnerFound.InCacheList;
                                    assetPathInfo.Owner = userInfoFromList;
                                    break;
                                }
                            }
                            
                            if (isCacheOwnerFound == CacheOwnerFound.NotInCache)
                            {
                                // next try in the db and if found there
                                users db_Owner = dbUsersList.GetUserFromName(assetDetail.Owner);

                                // A database hit is copied into a new UserInfo and cached at once.
                                if (db_Owner != null)
                                {
                                    isCacheOwnerFound = CacheOwnerFound.InDBList;
                                    UserInfo newOwner = copyOwnerDetails(db_Owner);
                                    cacheOwnerList.Add(newOwner);
                                    assetPathInfo.Owner = newOwner;
                                }
                            }

                            if (isCacheOwnerFound == CacheOwnerFound.NotInCache)
                            {
                                // The last resort is an AD lookup. A non-null result is cached
                                // after the entry is built, so later assets with the same owner
                                // avoid AD.
                                assetPathInfo.Owner = ADAccount.GetAssetOwnerDetails(assetDetail.Owner);
                            }
                        }
                    }

                    assetPathInfo.Type = assetDetail.Type;
                    assetPathInfo.SubType = IsNullOrEmpty(assetDetail.AssetTypeDisplayName);
                    assetPathInfo.ADAMPath = assetDetail.Path;
                    CreateAssetPathInfo(currentAssestPath, assetPathInfo, false);
                    // Every child, leaf or not, is appended to the caller's list, from which the
                    // final hierarchy is built.
                    assets.Add(assetPathInfo);

                    // Anything other than a plain Asset is queued as unresolved with its own path.
                    // The next ResolveBusinessAssets pass expands it if its type matches that
                    // pass's mode.
                    if (assetDetail.Type != AssetType.Asset)
                    {
                        ResolvedAssetPathInfo resolvedAssetPathInfo = new ResolvedAssetPathInfo();
                        resolvedAssetPathInfo.IsResolved = false; // to start resolving it again
                        resolvedAssetPathInfo.ID = assetDetail.ID;
                        resolvedAssetPathInfo.Name = assetDetail.DisplayName;
                        resolvedAssetPathInfo.Owner = assetPathInfo.Owner;
                        resolvedAssetPathInfo.Type = assetDetail.Type;
                        resolvedAssetPathInfo.SubType = IsNullOrEmpty(assetDetail.AssetTypeDisplayName);
                        resolvedAssetPathInfo.ADAMPath = assetDetail.Path;
                        resolvedAssetPathInfo.Path = assetPathInfo.Path;
                        resolvedAssets.Add(resolvedAssetPathInfo);
                    }

                    // Only owners that came from AD are added here; cache and database hits were
                    // handled above, so nothing is added twice.
                    if (assetPathInfo.Owner != null && isCacheOwnerFound == CacheOwnerFound.NotInCache)
                    {
                        cacheOwnerList.Add(assetPathInfo.Owner);
                    }
                }

                DateTime dtOwnerAssignLoopEnd = System.DateTime.Now;
                TimeSpan ownerAssignLoopTimeSpan = dtOwnerAssignLoopEnd - dtOwnerAssignLoopStart;
                Logger.Instance.Write(LogMessageLevels.Verbose, "Calling Owner Assign Loop - End");
                Logger.Instance.Write(LogMessageLevels.Verbose, "Owner Assign Loop - Time taken(mm:ss:ms) = {0}:{1}:{2}", ownerAssignLoopTimeSpan.Minutes, ownerAssignLoopTimeSpan.Seconds, ownerAssignLoopTimeSpan.Milliseconds);

                // The overall time reuses the loop's end stamp, so it covers both the fetch and
                // the loop.
                DateTime dtAllResolvedCallEnd = dtOwnerAssignLoopEnd;
                TimeSpan allResolvedCallTimeSpan = dtAllResolvedCallEnd - dtAllResolvedCallStart;
                Logger.Instance.Write(LogMessageLevels.Verbose, "Calling ResolveAssetInfo - End");
                Logger.Instance.Write(LogMessageLevels.Verbose, "ResolveAssetInfo - Time taken(mm:ss:ms) = {0}:{1}:{2}", allResolvedCallTimeSpan.Minutes, allResolvedCallTimeSpan.Seconds, allResolvedCallTimeSpan.Milliseconds);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Get all the Asset Details
        /// </summary>
        /// <param name="containerPath">LDAP Container Path</param>
        /// <param name="assetType">Parent AssetTyoe</param>
        /// <param name="parentGuid">Parent GUID</param>
        /// <param name="resoleAssetType">Resolve Asset Type</param>
        /// <returns>List of Asset Details</returns>
        private IList<AssetDetail> GetAllAssetDetails(string containerPath, AssetType assetType, Guid parentGuid, ResolveAssetType resoleAssetType)
        {
            // allResolvedAssets is one shared collection refilled on every call; clearing it first
            // drops the previous parent's children.
            allResolvedAssets.Clear();

            switch (assetType)
            {
                case AssetType.Folder:
                    // For a folder, its sub-folders are fetched and then ResolveAssets runs for
                    // the same parent ID with ResolveAssetsCallBack as handler.
                    GetSubFolders(parentGuid, containerPath);
                    assetSystem.ResolveAssets(parentGuid, new AssetHandler(ResolveAssetsCallBack), resoleAssetType);
                    break;

                case AssetType.Business_Asset:
                    GetAssociatedBusinessAssets(parentGuid, containerPath, resoleAssetType);
                    break;

                case AssetType.Asset_Group:
                    // Asset groups are rejected with an exception in this mode.
                    throw new Exception("Not supported for Business Asset selection mode");

                default:
                    // Any other type, such as a plain Asset, returns the cleared, empty
                    // collection.
                    break;
            }

            return allResolvedAssets;
        }

        /// <summary>
        /// Resolve Business Assets
        /// </summary>
        /// <param name="resolvedAssets">Resolved Assets</param>
        /// <param name="assets">Assets</param>
        /// <returns>True</returns>
        private bool ResolveBusinessAssets(ref List<ResolvedAssetPathInfo> resolvedAssets, ref IList<AssetPathInfo> assets, ResolveAssetType resolveAssetType)
        {
            List<ResolvedAssetPathInfo> filteredAssets;
            
            // ResolveAsset mode expands only folders, and any other mode only business assets. The
            // filter is a separate list, so children appended to resolvedAssets during the loop
            // are picked up only by the next pass.
            if(resolveAssetType == ResolveAssetType.ResolveAsset)
            {
                filteredAssets = resolvedAssets.Where(a => !a.IsResolved && (a.Type == AssetType.Folder)).ToList();
            }
            else
            {
                filteredAssets = resolvedAssets.Where(a => !a.IsResolved && (a.Type == AssetType.Business_Asset)).ToList();
            }

            if (filteredAssets.Count() > 0)
            {
                foreach (var a in filteredAssets)
                {
                    // Marked before resolving, so an entry is never expanded twice, even if
                    // resolution returns early.
                    a.IsResolved = true;
                    ResolveChildAssetInfo(a, ref resolvedAssets, ref assets, resolveAssetType);
                }

                // One pass per generation. For example, a folder with a sub-folder takes two
                // expanding passes and then an empty third pass that returns false, while the
                // outer calls return true.
                ResolveBusinessAssets(ref resolvedAssets, ref assets, resolveAssetType);
            }
            else
            {
                return false;
            }

            return true;
        }

        #endregion private methods

    }
}
