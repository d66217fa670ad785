/*
 * Expands a selection of asset paths into a full container tree, and checks scheduled asset lists
 * against the directory and the asset system. ResolveAllAssetInfo resolves the selected paths,
 * then ResolvedAllChildAssets expands each unexpanded container through ResolveChildAssetInfo.
 * Children are appended to a shared asset list while the running assetFecthed count is checked
 * against MAX_ASSET_COUNT, and GetAssetInfoHierarchy folds the flat list into one AssetInfo tree.
 * ResolveAllAssetInfoForSchedule walks an existing AssetInfo tree, removes entries whose owner or
 * asset cannot be found and records them in the caller's error list. Both paths share base-class
 * state (assetSystem, allResolvedAssets, owner caches), so one instance carries state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Web;
using RAM.AssetSystemLib;
using Alvovio.AM.Business.ADModel;
using Alvovio.Logging;

namespace Alvovio.AM.Business.AMAssetSystem
{
    public class AssetInfoResolverIA : AssetInfoResolver
    {
        #region Member variables

        /// <summary>
        /// IDs already confirmed during the current schedule validation: expanded parent container
        /// IDs plus the member IDs their expansion returned. It is null until
        /// ResolveAllAssetInfoForSchedule creates it, so GetOnlyAssetIDs, CreateAssetIDList and
        /// ResolveAssetsCallBackForAssetID must only run after that call.
        /// </summary>
        List<Guid> resolvedAssetsIDList;

        #endregion

        #region Constructor

        public AssetInfoResolverIA(Guid assmntID)
            : base(assmntID)
        {
            // Fixes the selection mode for every instance; GetAssetInfoHierarchy passes the same
            // PAOnly mode to its duplicate search explicitly.
            this.assetSelectionMode = AssetSelectionMode.PAOnly;
        }

        #endregion

        #region Public Method

        #region ResolveAllAssetInfo

        /// <summary>
        /// Builds the tree in four steps. It loads stored data for sent assessments, resolves the
        /// given paths, and expands every container until only plain assets remain. It then folds
        /// the result into a hierarchy. An AMExceedMaxAssetException from the expansion stops the
        /// whole call.
        /// </summary>
        public override AssetInfo ResolveAllAssetInfo(IEnumerable<AssetPathInfo> assets)
        {
            try
            {
                List<AssetInfoEx> assetsFromDB = null;
                List<AssetInfoEx> assetsHierarchyFromDB = null;

                // Materialized once so the same list can be counted, extended in place by the
                // child expansion, and handed back to GetAssetInfoHierarchy with the added
                // children.
                IList<AssetPathInfo> allAssets = assets.ToList();

                //get the data from the different on local table when assessment have been sent.
                if (AssessmentStatus == AMAssetSystem.AssessmentStatus.Sent)
                {
                    // Only sent assessments read their stored asset data and parent tree.
                    // Otherwise both lists stay null when passed to GetResolvedAssetPathInfo.
                    assetsFromDB = ProceduralAssessment.GetAllAssetsInfo(assessementID);
                    assetsHierarchyFromDB = ProceduralAssessment.GetParentAssetTreeInfo(assessementID);
                }

                //resolve the assets
                List<ResolvedAssetPathInfo> resolvedAssets = GetResolvedAssetPathInfo(assets, allAssets, assetsFromDB, assetsHierarchyFromDB);

                // Seeds the running count with the plain assets already in the selection. Each
                // later expansion adds to it before comparing with MAX_ASSET_COUNT, so this must
                // be set before ResolvedAllChildAssets runs.
                assetFecthed = allAssets.Where(ast => ast.Type == AssetType.Asset).Count();
                      
                // Grows allAssets with every descendant of the unexpanded containers in
                // resolvedAssets. It may throw AMExceedMaxAssetException part-way through.
                ResolvedAllChildAssets(ref resolvedAssets, ref allAssets);
                // Rebinds assets to the grown list, so the hierarchy also includes the descendants
                // found during expansion.
                assets = allAssets.Cast<AssetPathInfo>();
                return GetAssetInfoHierarchy(assets);
            }
            catch (AMExceedMaxAssetException ex)
            {
                
                throw ex; 
            }
            catch (Exception ex)
            {
                throw ex ;
            }
        }
        #endregion

        public override List<AssetInfo> ResolveDeferedAllAssetInfo(List<AssetInfo> assetInfoList)
        {
            Logger.Instance.Error("Not implemented for Individual Asset selection mode");
            return null;
        }

        /// <summary>
        /// This method resolves the assets, its owners and validates whether the resolved owners and assets exists or not
        /// If a resolved owner or an asset are not resolved, then it adds those info in the resolveErrorList.
        /// This List is used in the GUI to display the error to user
        /// </summary>
        /// <param name="assetInfoList">Final asset list that needs to be added to the Assessment.</param>
        /// <param name="resolveErrorList">List of errors occurred during the resolve of owners and assets</param>
        /// <returns>List of resolved AssetInfo objects</returns>
        public override List<AssetInfo> ResolveAllAssetInfoForSchedule(List<AssetInfo> assetInfoList, List<ErrorResolveData> resolveErrorList)
        {
            // Fresh caches on every call, so confirmed IDs and user SIDs from an earlier schedule
            // run do not carry over. The validation below needs both lists to be non-null.
            resolvedAssetsIDList = new List<Guid>();
            resolvedUserSIDList = new List<string>();

            // Empty placeholder that acts as the parent of the top-level entries, so the recursion
            // has a parent to expand on its first level.
            AssetInfo parentAssetInfo = new AssetInfo();

            //validate the owner and asset resolved structure
            ResolveAllAssetInfoValidateOwners(assetInfoList, parentAssetInfo, resolveErrorList);

            // Returns the same list instance that was passed in. Failed entries have been removed
            // from it at every level, and their details appended to resolveErrorList.
            return assetInfoList;
        }

        

        /// <summary>
        /// Match by ID alone; the path is not compared.
        /// </summary>
        protected override bool DoAssetMatch(AssetPathInfo a, AssetInfo currentAssetInfo)
        {
            return (a.ID == currentAssetInfo.ID);
        }

        #endregion

        #region Private Method

        /// <summary>
        /// This method resolves the assets, its owners and validates whether the resolved owners and assets exists or not
        /// If a resolved owner or an asset are not resolved, then it adds those info in the resolveErrorList.
        /// </summary>
        /// <param name="assetInfoList">Final asset list that needs to be added to the Assessment.</param>
        /// <param name="parentAssetInfo">PArents of the final asset list.</param>
        /// <param name="resolveErrorList">List of errors occurred during the resolve of owners and assets</param>
        private void ResolveAllAssetInfoValidateOwners(List<AssetInfo> assetInfoList, AssetInfo parentAssetInfo, List<ErrorResolveData> resolveErrorList)
        {
            int count;
            // A null child list ends the recursion; leaf entries usually have no ChildList.
            if (assetInfoList == null)
            {
                //reached the end  
                return;
            }

            //loop through the asset list to find the asset and owner
            for (int i = 0; i < assetInfoList.Count; i++)
            {

                // Only entries flagged to receive an invitation are checked. Other entries stay in
                // the list, but containers among them are still descended into below.
                if (assetInfoList[i].SendInvite)
                {
                    //get the asset info
                    AssetInfo currentAssetInfo = assetInfoList[i];
                    Logger.Instance.Verbose("Checking for Asset '{0}', User'{1}'", currentAssetInfo.Name, currentAssetInfo.Owner.Name);

                    //is cache error contains the currrent resolving asset
                    count = resolveErrorList.Where(user => user.UserSID == currentAssetInfo.Owner.SID
                                                        && user.ErrorState == ErrorResolveState.UserNotFound).Count();
                    // The owner was already recorded as UserNotFound, so there is no second
                    // directory lookup. The asset is appended to the first error entry with that
                    // SID, which the count guarantees exists. RemoveAt then shifts later entries
                    // left, and i -= 1 offsets the loop's increment. For [A,B,C] with B failing at
                    // i=1, i becomes 0, then 1 again, which is now C.
                    if (count > 0)
                    {
                        //get the error UserInfo
                        ErrorResolveData errorResolved = resolveErrorList.Where(user => user.UserSID == currentAssetInfo.Owner.SID).First();
                        //add current asset

                        ErrorAssetInfo assetInfo = new ErrorAssetInfo(currentAssetInfo.ID, currentAssetInfo.Name, currentAssetInfo.Type);
                        //add the asset error details to the error list
                        errorResolved.AssetList.Add(assetInfo);
                        //delete the asset from to be added list
                        assetInfoList.RemoveAt(i);
                        //set the next index
                        i -= 1;
                        //continue the outer foor loop
                        continue;
                    }
                    // Owners already confirmed in this run are not looked up in the directory
                    // again.
                    count = resolvedUserSIDList.Where(user => user == currentAssetInfo.Owner.SID).Count();
                    if (count > 0)
                    {
                        //this user is already resolved
                        Logger.Instance.Verbose("User '{0}' is already Resolved.", currentAssetInfo.Owner.Name);
                    }
                    else
                    {
                        // A missing owner gets a new error entry carrying its SID and name, and
                        // its asset is removed. Later assets of the same owner are caught by the
                        // UserNotFound check above instead of a fresh lookup.
                        Logger.Instance.Verbose("Resolving User'{0}' from AD", currentAssetInfo.Owner.Name);
                        //this user is not resolved, so resolve and check whether user exists in AD
                        if (!ADAccount.IsUserExistsOnSID(currentAssetInfo.Owner.SID))
                        {
                            //user does not exists in AD
                            Logger.Instance.Error("User '{0}' not found in AD", currentAssetInfo.Owner.Name);
                            Logger.Instance.Error("Adding Asset '{0}' and User info in error list", currentAssetInfo.Name);
                            ErrorResolveData errorResolved = new ErrorResolveData();
                            errorResolved.UserSID = currentAssetInfo.Owner.SID;
                            errorResolved.UserName = currentAssetInfo.Owner.Name;
                            ErrorAssetInfo assetInfo = new ErrorAssetInfo(currentAssetInfo.ID, currentAssetInfo.Name, currentAssetInfo.Type);
                            //add the asset error details to the error list
                            errorResolved.AssetList.Add(assetInfo);
                            //add the error to the global list
                            resolveErrorList.Add(errorResolved);
                            //delete the asset from to be added list
                            assetInfoList.RemoveAt(i);
                            //set the next index
                            i -= 1;
                            //continue the outer foor loop
                            continue;
                        }

                        // Cached only after the directory confirms the SID, so failed owners never
                        // enter the confirmed list.
                        resolvedUserSIDList.Add(currentAssetInfo.Owner.SID);
                    }

                    //check whether the parent container is already resolved or not
                    if (!resolvedAssetsIDList.Exists(a => a == parentAssetInfo.ID))
                    {
                        //resolve it
                        GetOnlyAssetIDs(parentAssetInfo.PathHierarchy, parentAssetInfo.Type, parentAssetInfo.ID, ResolveAssetType.BothChildAssetsAndGroups);
                        // Expands the parent container once per call and fills
                        // resolvedAssetsIDList with its member IDs. Recording the parent ID
                        // afterwards makes siblings under the same parent reuse that result.
                        resolvedAssetsIDList.Add(parentAssetInfo.ID);
                    }

                    Logger.Instance.Verbose("Checking Asset '{0}' in already resovled list", currentAssetInfo.Name);

                    // An ID found here came from a parent expansion, so the asset is taken as
                    // existing without a per-asset request.
                    if (resolvedAssetsIDList.Exists(a => a == currentAssetInfo.ID))
                    {
                        Logger.Instance.Verbose("Asset '{0}' in already exists resovled list", currentAssetInfo.Name);
                    }
                    if (!resolvedAssetsIDList.Exists(a => a == currentAssetInfo.ID))
                    {
                        // Falls back to a single existence check for assets the parent expansion
                        // did not return. This also covers a partial ID list, because the ID-fetch
                        // helpers log and swallow non-communication errors.
                        Logger.Instance.Verbose("Now try to resolve Asset '{0}' from CCS Asset system", currentAssetInfo.Name);
                        if (!assetSystem.IsAssetExists(currentAssetInfo.ID))
                        {
                            Logger.Instance.Error("Asset id '{0}' and name '{1}' not found in CCS Asset System", currentAssetInfo.ID, currentAssetInfo.Name);
                            Logger.Instance.Error("Adding User '{0}' and Asset info in error list", currentAssetInfo.Owner.Name);

                            // Each missing asset gets its own AssetNotFound entry, even when its
                            // owner already has one. The UserNotFound lookup above ignores these
                            // entries.
                            ErrorResolveData errorResolved = new ErrorResolveData();
                            errorResolved.ErrorState = ErrorResolveState.AssetNotFound;
                            errorResolved.UserSID = currentAssetInfo.Owner.SID;
                            errorResolved.UserName = currentAssetInfo.Owner.Name;
                            ErrorAssetInfo assetInfo = new ErrorAssetInfo(currentAssetInfo.ID, currentAssetInfo.Name, currentAssetInfo.Type);
                            //add the asset error details to the error list
                            errorResolved.AssetList.Add(assetInfo);
                            //add the error to the global list
                            resolveErrorList.Add(errorResolved);

                            Logger.Instance.Error("Removing Asset id '{0}' and Name '{1}' from list", currentAssetInfo.ID, currentAssetInfo.Name);
                            //delete the asset from to be added list
                            assetInfoList.RemoveAt(i);
                            //set the next index
                            i -= 1;
                            //continue to outer foreach loop
                            continue;
                        }

                        Logger.Instance.Verbose("Asset '{0}' found in CCS Asset system", currentAssetInfo.Name);
                    }
                }

                // Containers are descended into with themselves as the parent for the next level.
                // Removed entries never reach this point because of the continue statements above.
                if (assetInfoList[i].Type != AssetType.Asset)
                {
                    ResolveAllAssetInfoValidateOwners(assetInfoList[i].ChildList, assetInfoList[i], resolveErrorList);
                }
            }
        }

        /// <summary>
        /// Folds flat assets into one tree. For each asset it walks its PathInfo chain and treats
        /// the first link as the top level. Each link is either matched to an existing node by ID
        /// and accumulated path, or created and attached under the previous link. The first node
        /// ever created is the returned root, or null when assets is empty.
        /// </summary>
        private AssetInfo GetAssetInfoHierarchy(IEnumerable<AssetPathInfo> assets)
        {
            Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling GetAssetInfoHierarchy - Start");
            DateTime starttime = DateTime.Now;

            AssetInfo assetInfo = null;

            foreach (AssetPathInfo ast in assets)
            {
                #region Build the AssetInfo object

                AssetInfo parentAssetInfo = null;

                PathInfo pathValues = ast.Path;
                // The accumulated decoded path, for example "\Root\Sub" on the second link.
                // Together with the ID, it is the key for finding an existing node.
                string path = String.Empty;

                // Decodes the input objects in place, so callers see the decoded Name and ADAMPath
                // afterwards.
                ast.Name = System.Web.HttpUtility.HtmlDecode(ast.Name);
                ast.ADAMPath = System.Web.HttpUtility.HtmlDecode(ast.ADAMPath);

                #region travel the path and build the AssetInfo object

                while (pathValues != null)
                {
                    path += "\\" + System.Web.HttpUtility.HtmlDecode(pathValues.Name);

                    //find whether the asset already exists or not in already resolved assetlist
                    AssetInfo dup = SearchInAssetInfoHierarchy(assetInfo, pathValues.ID, path, AssetSelectionMode.PAOnly);

                    // A new node takes its questionnaire settings from the asset whose path
                    // created it. Later assets passing through the same node do not overwrite
                    // them.
                    if (dup == null)
                    {
                        //not found, so add it to the list
                        dup = new AssetInfo();
                        dup.ID = pathValues.ID;
                        dup.Name = pathValues.Name;
                        dup.Type = pathValues.Type;
                        dup.SubType = pathValues.SubType;
                        dup.QuestionnaireSectionInfoList = ast.QuestionnaireSectionInfoList;
                        dup.IsEntireQuestionnaireAssigned = ast.IsEntireQuestionnaireAssigned;

                        // Only the very first node created becomes the root that is returned.
                        if (assetInfo == null)
                        {
                            //first object to be added, so initialize the list
                            assetInfo = dup;
                        }

                        // Attaches the new node under the previous level, creating the child list
                        // on first use.
                        if (parentAssetInfo != null)
                        {
                            if (parentAssetInfo.ChildList == null)
                            {
                                parentAssetInfo.ChildList = new System.Collections.Generic.List<AssetInfo>();
                            }
                            parentAssetInfo.ChildList.Add(dup);
                        }
                    }

                    // The next link's parent is this node, whether it was just created or found.
                    parentAssetInfo = dup;
                    //check whether the asset is to be added to the list
                    UpdateDataFromList(assets, dup);

                    //If the assetinfo is not an asset, then add it to the report list only when sub-structure is selected
                    if (dup.Type != AssetType.Asset && dup.IsSelected == 1)
                    {
                        // Non-Asset nodes that UpdateDataFromList left with IsSelected 1 are
                        // changed to 2; plain assets keep their value.
                        dup.IsSelected = 2;
                    }

                    // Moves one level deeper; a null link ends this asset's path.
                    pathValues = pathValues.Path;
                }
                #endregion

                #endregion
            }

            DateTime endtime = DateTime.Now;
            TimeSpan diff = endtime - starttime;

            Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling GetAssetInfoHierarchy - End");
            // Logs the Minutes, Seconds and Milliseconds components of the TimeSpan, so whole
            // hours are not included.
            Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "GetAssetInfoHierarchy - Time taken(mm:ss:ms) = {0}:{1}:{2}", diff.Minutes, diff.Seconds, diff.Milliseconds);

            return assetInfo;
        }

        /// <summary>
        /// Expands one container. It fetches its direct members into allResolvedAssets and applies
        /// the size limit. It turns each new member into an AssetPathInfo with a resolved owner and
        /// appends it to assets. Nested containers are queued in resolvedAssets with IsResolved
        /// false so the next round expands them.
        /// </summary>
        private void ResolveChildAssetInfo(ResolvedAssetPathInfo a, ref List<ResolvedAssetPathInfo> resolvedAssets, ref IList<AssetPathInfo> assets)
        {
            try
            {
                Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling ResolveAssetInfo - Start");
                DateTime starttime = DateTime.Now;

                Logger.Instance.Verbose("Fetching Associated childs for {0}", a.Name);

                // The caller has already marked this container as resolved, so returning here
                // leaves it permanently unexpanded.
                if (assetSystem == null)
                {
                    Logger.Instance.Error("Asset System is not initialized");
                    return;
                }

                // Clears and refills the shared allResolvedAssets buffer with only this
                // container's members.
                GetAllAssetDetails(a.ADAMPath, a.Type, a.ID, ResolveAssetType.AllAssetDetails);

                Logger.Instance.Verbose("Fetched {0} associate child for {1} ", allResolvedAssets.Count, a.Name);

                //check whether count exceeds max count
                if (a.Type != AssetType.Folder)
                {
                    // Folder members are counted inside ResolveAssetsCallBackCountCheck instead,
                    // so only non-folder containers are counted here; this avoids counting folder
                    // contents twice.
                    this.assetFecthed += allResolvedAssets.Where(ast => (ast.Type == AssetType.Asset)).Count();
                    // The check is strictly greater-than, so a total of exactly MAX_ASSET_COUNT is
                    // still allowed.
                    if (this.assetFecthed > MAX_ASSET_COUNT)
                    {
                        string value = string.Format("Total assets Fetched approx. : {0}  ", this.assetFecthed);
                        Logger.Instance.Error(value);

                        value = string.Format("Cannot create assessment for more than {0} assets. Please select less assets", (int)MAX_ASSET_COUNT);
                        Logger.Instance.Error(value);

                        throw new AMExceedMaxAssetException((int)MAX_ASSET_COUNT);
                    }
                }

                Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling Owner Assign Loop - Start");
                DateTime startassign = DateTime.Now;

                AssetPathInfo parentAsset = a;

                foreach (AssetDetail ast in allResolvedAssets)
                {
                    // Members that IsDuplicate reports against the accumulated list are skipped.
                    // Neither they nor, for containers, their children are queued a second time.
                    if (IsDuplicate(ast.ID, assets))
                        continue;

                    AssetPathInfo pathAsset = new AssetPathInfo();
                    pathAsset.ID = ast.ID;
                    pathAsset.Name = ast.DisplayName;

                    // Owner lookup order: the in-memory cache, matched on Name or DisplayName
                    // ignoring case; then the database user list; then the directory.
                    CacheOwnerFound isOwnerCached = CacheOwnerFound.NotInCache;

                    if (!string.IsNullOrEmpty(ast.Owner))
                    {
                        foreach (UserInfo data in cacheOwnerList)
                        {
                            if ((string.Compare(ast.Owner, data.Name, true) == 0) || (string.Compare(ast.Owner, data.DisplayName, true) == 0))
                            {
                                isOwnerCached = CacheOwnerFound.InCacheList;
                                pathAsset.Owner = data;
                                break;
                            }
                        }

                        if (isOwnerCached == CacheOwnerFound.NotInCache)
                        {
                            var dbUser = dbUsersList.GetUserFromName(ast.Owner);
                            if (dbUser != null)
                            {
                                isOwnerCached = CacheOwnerFound.InDBList;
                                // A database hit is copied and cached at once, so later members
                                // with the same owner stop at the cache.
                                UserInfo user = copyOwnerDetails(dbUser);
                                cacheOwnerList.Add(user);
                                pathAsset.Owner = user;
                            }
                        }

                        //resolve owner
                        if (isOwnerCached == CacheOwnerFound.NotInCache)
                        {
                            // A directory result may be null; only a non-null one is cached, after
                            // the member is built.
                            pathAsset.Owner = ADAccount.GetAssetOwnerDetails(ast.Owner);
                        }
                    }

                    pathAsset.Type = ast.Type;
                    pathAsset.SubType = IsNullOrEmpty(ast.AssetTypeDisplayName);
                    pathAsset.ADAMPath = ast.Path;

                    // Must run before the container entry below copies pathAsset.Path.
                    CreateAssetPathInfo(parentAsset, pathAsset, false);

                    // Marks the member as selected, so a container member is later changed from 1
                    // to 2 when the tree is built.
                    pathAsset.IsSelected = 1;

                    // Appending to the shared list makes later IsDuplicate checks see this member.
                    assets.Add(pathAsset);

                    if (ast.Type != AssetType.Asset)
                    {
                        // Queued unexpanded; ResolvedAllChildAssets picks it up in its next round.
                        ResolvedAssetPathInfo childContainerAsset = new ResolvedAssetPathInfo();
                        childContainerAsset.IsResolved = false;
                        childContainerAsset.ID = ast.ID;
                        childContainerAsset.Name = ast.DisplayName;
                        childContainerAsset.Owner = pathAsset.Owner;
                        childContainerAsset.Type = ast.Type;
                        childContainerAsset.SubType = IsNullOrEmpty(ast.AssetTypeDisplayName);
                        childContainerAsset.ADAMPath = ast.Path;
                        childContainerAsset.Path = pathAsset.Path;

                        resolvedAssets.Add(childContainerAsset);
                    }

                    // Caches directory results only; cache and database hits are already stored.
                    if ((null != pathAsset.Owner) && ((int)isOwnerCached == (int)CacheOwnerFound.NotInCache))
                        cacheOwnerList.Add(pathAsset.Owner);
                }

                DateTime endassign = DateTime.Now;
                TimeSpan diff = endassign - startassign;
                Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling Owner Assign Loop - End");
                Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Owner Assign Loop - Time taken(mm:ss:ms) = {0}:{1}:{2}", diff.Minutes, diff.Seconds, diff.Milliseconds);

                DateTime endtime = DateTime.Now;
                diff = endtime - starttime;
                Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling ResolveAssetInfo - End");
                Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "ResolveAssetInfo - Time taken(mm:ss:ms) = {0}:{1}:{2}", diff.Minutes, diff.Seconds, diff.Milliseconds);
            }
            catch (AMExceedMaxAssetException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills allResolvedAssets according to the container type. The resoleAssetType argument is
        /// not read; the folder case always requests AllAssetDetails.
        /// </summary>
        private void GetAllAssetDetails(string containerPath, AssetType assetType, Guid parentGuid, ResolveAssetType resoleAssetType)
        {
            // Clearing first keeps earlier containers' members out. A type without a case, such as
            // a plain asset, leaves the buffer empty.
            allResolvedAssets.Clear();

            switch (assetType)
            {
                case AssetType.Folder:

                    GetSubFolders(parentGuid, containerPath);
                    GetGroupsInFolder(containerPath);
                    // Folder members arrive through ResolveAssetsCallBackCountCheck, which applies
                    // the size limit to each batch.
                    assetSystem.ResolveAssets(parentGuid, new AssetHandler(ResolveAssetsCallBackCountCheck), ResolveAssetType.AllAssetDetails);
                    break;

                case AssetType.Business_Asset:

                    GetAssociatedBusinessAssets(parentGuid, containerPath, ResolveAssetType.AllAssetDetails);
                    break;

                case AssetType.Asset_Group:

                    GetAssetsFromGroup(parentGuid, containerPath);
                    break;
            }
        }

        /// <summary>
        /// Expands containers round by round until none are unexpanded. It returns true if any
        /// round did work, false if there was nothing to expand.
        /// </summary>
        private bool ResolvedAllChildAssets(ref List<ResolvedAssetPathInfo> resolvedAssets, ref IList<AssetPathInfo> assets)
        {
            // A snapshot list, because ResolveChildAssetInfo adds new entries to resolvedAssets
            // while this loop runs.
            List<ResolvedAssetPathInfo> notResolvedAssets = resolvedAssets.Where(a => !a.IsResolved && a.Type != AssetType.Asset).ToList();

            if (notResolvedAssets.Count() > 0)
            {
                foreach (ResolvedAssetPathInfo a in notResolvedAssets)
                {
                    // Set before expanding, so a later round never picks this container again,
                    // even if the expansion returns early.
                    a.IsResolved = true;
                    ResolveChildAssetInfo(a, ref resolvedAssets, ref assets);
                }

                // Each round handles one more level. For a folder holding a group of assets, round
                // one expands the folder and queues the group, round two expands the group, and
                // round three finds nothing and ends.
                ResolvedAllChildAssets(ref resolvedAssets, ref assets);
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Only collects member IDs into resolvedAssetsIDList, without building asset details. A
        /// type without a case adds nothing.
        /// </summary>
        private void GetOnlyAssetIDs(string containerPath, AssetType assetType, Guid parentGuid, ResolveAssetType resoleAssetType)
        {
            switch (assetType)
            {
                case AssetType.Folder:

                    assetSystem.ResolveAssets(parentGuid, new AssetHandler(ResolveAssetsCallBackForAssetID), resoleAssetType);
                    break;

                case AssetType.Business_Asset:

                    GetAssociatedBusinessAssetsID(parentGuid, containerPath, resoleAssetType);
                    break;

                case AssetType.Asset_Group:

                    GetAssetsIDFromGroup(parentGuid, containerPath);
                    break;
            }
        }

        /// <summary>
        /// Fills resolvedAssetsIDList from the business asset's associations.
        /// </summary>
        private void GetAssociatedBusinessAssetsID(System.Guid containerGuid, string DN, ResolveAssetType resoleAssetType)
        {
            DataSet dsBizAsset = new DataSet();
            try
            {
                dsBizAsset = assetSystem.GetBusinessAssetAssociations(containerGuid, resoleAssetType);

                CreateAssetIDList(dsBizAsset, DN);
            }
            catch (CommunicationException ex)
            {
                Logger.Instance.Error(ex);
                // Communication failures are rethrown to end the whole run. Other errors are
                // logged and swallowed, leaving the ID list partial.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void GetAssetsIDFromGroup(System.Guid id, string dn)
        {
            DataSet dsAssetsForGroup = null;
            try
            {
                dsAssetsForGroup = assetSystem.GetAllAssetsForGroup(id);

                // Any error other than a communication failure, including a null data set, is
                // logged in the catch below, and the ID list stays partial.
                CreateAssetIDList(dsAssetsForGroup, dn);
            }
            catch (CommunicationException ex)
            {
                Logger.Instance.Error(ex);
                //End the whole resolve process
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Exception ocurred in GetEumeratedAssetsFromGroup");
            }
        }

        /// <summary>
        /// Reads the first table only. For each row it takes the value of the column whose name
        /// matches ASSET_OBJECTGUID, ignoring case.
        /// </summary>
        private void CreateAssetIDList(DataSet ds, string containerPath)
        {
            string columName = string.Empty;

            if (ds.Tables != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    try
                    {
                        for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                        {
                            columName = ds.Tables[0].Columns[i].ColumnName;

                            //check the guid is for child asset, so take the object guid value
                            if (string.Compare(ASSET_OBJECTGUID, columName, true) == 0)
                            {
                                // new Guid(byte[]) needs exactly 16 bytes. A null or wrong-length
                                // value throws, is logged below, and only that row is skipped.
                                resolvedAssetsIDList.Add(new Guid(dr[columName] as Byte[]));
                                // Stops at the first matching column in the row.
                                break;
                            }
                        }
                    }
                    catch (CommunicationException ex)
                    {
                        Logger.Instance.Error(ex);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Callback given to assetSystem.ResolveAssets for folders; it records each member's ID.
        /// </summary>
        private void ResolveAssetsCallBackForAssetID(IList<IGenericAsset> assets)
        {
            Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling ResolveAssetsCallBackForAssetID - Start");
            DateTime starttime = DateTime.Now;

            Logger.Instance.Verbose("assets count: {0}", assets.Count);

            foreach (IGenericAsset ast in assets)
            {
                // Guid.Parse throws FormatException on a malformed string, and this method does
                // not catch it.
                resolvedAssetsIDList.Add(Guid.Parse(ast.Guid));
            }

            Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling ResolveAssetsCallBackForAssetID - End");
        }

        /// <summary>
        /// Callback for folder expansion that applies the size limit to each delivered batch before
        /// adding the batch to the resolved assets.
        /// </summary>
        private void ResolveAssetsCallBackCountCheck(IList<IGenericAsset> assets)
        {
            Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling AssetsCallBackWithCountCheck - Start");
            DateTime starttime = DateTime.Now;

            Logger.Instance.Verbose("assets count: {0}", assets.Count);

            // Only WindowsMember entries count toward the limit.
            assetFecthed += assets.Where(ast => ast.SchemaType == AssetSchemaType.WindowsMember).Count();
            // With a limit of 1000, a running count of 990 plus a batch of 15 members gives 1005,
            // so the exception is thrown from inside the callback and that batch is never added.
            if (this.assetFecthed > MAX_ASSET_COUNT)
            {
                string value = string.Format("Total assets Fetched approx. : {0}  ", this.assetFecthed);
                Logger.Instance.Error(value);

                value = string.Format("Cannot create assessment for more than {0} assets. Please select less assets", MAX_ASSET_COUNT);
                Logger.Instance.Error(value);

                throw new AMExceedMaxAssetException((int)MAX_ASSET_COUNT);
            }

            AddAssetList(assets);

            DateTime endtime = DateTime.Now;
            TimeSpan diff = endtime - starttime;

            Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "Calling AssetsCallBackWithCountCheck - End");
            Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "AssetsCallBackWithCountCheck - Time taken(mm:ss:ms) = {0}:{1}:{2}", diff.Minutes, diff.Seconds, diff.Milliseconds);
            Logger.Instance.Write(Logging.LogMessageLevels.Diagnostic, "AssetsCallBackWithCountCheck - Assets fetched = {0}", assetFecthed);
        }
        #endregion
    }
}
