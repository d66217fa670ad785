/*
 * Turns asset selections for an assessment into resolved asset lists and linked path chains by
 * working against an asset store through a CCSAssetSystem client. GetAssetInfoResolver picks a
 * concrete subclass from the selection mode. The constructor reads the app server settings once
 * into static fields, initializes the client and loads the user list. The browsing methods clear
 * the shared allResolvedAssets list and refill it from folders, business assets, asset groups and
 * resolve callbacks, so a list returned by one call is emptied by the next and must be used or
 * copied first. Private helpers convert comma-separated distinguished names to backslash display
 * paths and back, and build PathInfo chains that run from the topmost ancestor down to an asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RAM.AssetSystemLib;
using System.ServiceModel;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.ServiceModel.Channels;
using Csla;
using System.Xml;
using System.Text;
using C = Csla;
using System.Configuration;
using Alvovio.CCS.ContainerBusinessLayer;
using CBC = Alvovio.CCS.ContainerBusinessLayer;
using System.DirectoryServices;
using System.Web;
using Alvovio.Logging;

namespace Alvovio.AM.Business.AMAssetSystem
{
    /// <summary>
    /// This is base class to resolve asset information.
    /// </summary>
    public abstract class AssetInfoResolver
    {
        #region ADAMAssetAttributes

        /// <summary>
        /// Column and attribute names looked up in the data rows returned by the asset client. The
        /// objectGUID column holds raw bytes that are turned into a Guid, and it is protected so
        /// subclasses can use the same name.
        /// </summary>
        protected const string ASSET_OBJECTGUID = "objectGUID";
        private const string ASSET_NAME = "name";
        private const string ASSET_DN = "distinguishedName";
        /// <summary>
        /// Owner attribute name, used both to read an owner column from a data row and to fetch a
        /// business asset's owner from the client by its DN.
        /// </summary>
        private const string ASSET_OWNER_ATTRIBUTE = "symc-csm-AssetSystem-Asset-AssetBase-Owner";
        private const string ASSET_DISPLAYNAME = "displayName";

        #endregion

        #region "Protected Members"
        /// <summary>
        /// Default root DN, exposed read-only through the static ADAMRootPath property. It is
        /// static and not readonly, so an assignment from a subclass affects every resolver.
        /// </summary>
        protected static string ADAMDefaultRootPath = "CN=Asset Management,CN=BusinessObjects,O=Alvovio";
        /// <summary>
        /// Shared limit available to subclasses; being static and assignable, a change applies to
        /// all instances at once.
        /// </summary>
        protected static int MAX_ASSET_COUNT = 3000;

        /// <summary>
        /// Server name and port cached across all instances by ReadCCSConfigurationSettings. An
        /// empty value means no successful read yet, so the next construction reads the
        /// configuration again.
        /// </summary>
        protected static string CCSAppServer = string.Empty;
        protected static string CCSPortNumber = string.Empty;
        

        #endregion
        /// <summary>
        /// Created empty in the constructor. This class never adds entries to it, so any contents
        /// come through the DicGuidAndAssetList property, which hands out this same dictionary
        /// object.
        /// </summary>
        private Dictionary<Guid, IList<AssetDetail>> _dicGuidAndAssetList;
        protected int assetFecthed;
        /// <summary>
        /// Not assigned in this class, so it keeps the enum's default unless a subclass sets it.
        /// GetFirstLevelAssetDetailList reads it to decide whether asset groups are listed under a
        /// folder.
        /// </summary>
        protected AssetSelectionMode assetSelectionMode;
        /// <summary>
        /// Loaded once per resolver in the constructor, so users added later are not seen by an
        /// existing instance.
        /// </summary>
        protected usersList dbUsersList;
        /// <summary>
        /// This will maintain the cache of all the owners
        /// </summary>
        protected List<UserInfo> cacheOwnerList;

        /// <summary>
        /// Final list of all the resolved assets.
        /// </summary>
        protected IList<AssetDetail> allResolvedAssets;

        /// <summary>
        /// Asset System object
        /// </summary>
        protected CCSAssetSystem assetSystem;
        /// <summary>
        /// Not initialized here, so it stays null until a subclass assigns a list.
        /// </summary>
        protected List<string> resolvedUserSIDList;        
       
        #region Constructor
        /// <summary>
        /// The order matters: the settings must be read before the client is initialized with the
        /// static server and port values, and the collections must exist before any browsing method
        /// adds to allResolvedAssets.
        /// </summary>
        protected AssetInfoResolver(Guid assmntID)
        {
            assessementID = assmntID;

            // The bool result is not checked. When the settings cannot be read, Initialize
            // receives whatever the static fields hold, which are empty strings if no earlier read
            // succeeded.
            ReadCCSConfigurationSettings();

            assetSystem = new CCSAssetSystem();
            assetSystem.Initialize(CCSAppServer, CCSPortNumber);

            _dicGuidAndAssetList = new Dictionary<Guid, IList<AssetDetail>>();
            dbUsersList = usersList.GetusersList();
            cacheOwnerList = new List<UserInfo>();
            allResolvedAssets = new List<AssetDetail>();

            // Each new resolver starts in the New state; the public setter lets callers move it
            // on.
            AssessmentStatus = AssessmentStatus.New;
        }
        #endregion

        

        #region Properties
        /// <summary>
        /// Returns the field itself, so callers that change the dictionary change the resolver's
        /// own state.
        /// </summary>
        public Dictionary<Guid, IList<AssetDetail>> DicGuidAndAssetList
        {
            get { return _dicGuidAndAssetList; }
        }
        public AssetSelectionMode AssetSelectionMode
        {
            get { return assetSelectionMode; }
        }

        public static string ADAMRootPath
        {
            get
            {
                return ADAMDefaultRootPath;
            }
        }

        /// <summary>
        /// Gets the assessment id.
        /// </summary>
        /// <value>The assessment id.</value>
        protected Guid assessementID = Guid.Empty;
        /// <summary>
        /// Holds the id passed to the constructor; there is no setter, so it cannot change after
        /// construction.
        /// </summary>
        public Guid AssessmentId
        {
            get { return assessementID; }
        }
        public AssessmentStatus AssessmentStatus { set; get; }


        #endregion

        #region Public Methods

        /// <summary>
        /// GetAssetInfoResolver return asset info resolver according to selection mode
        /// </summary>
        /// <param name="assetSelectionMode">asset selection mode</param>
        /// <param name="assmntID">assessment Id</param>
        /// <returns>asset info resolver for respctive asset selection mode</returns>
        public static AssetInfoResolver GetAssetInfoResolver(AssetSelectionMode assetSelectionMode, Guid assmntID)
        {
            // Only BAOnly gets the BA resolver; every other mode, PAOnly included, falls through
            // to the IA resolver.
            if (assetSelectionMode == AssetSelectionMode.BAOnly)
            {
                return new AssetInfoResolverBA(assmntID);
            }
            else
            {
                return new AssetInfoResolverIA(assmntID);
            }
        }

        /// <summary>
        /// Resolves the asset paths in asset paths list into asset details and creates a single hierarchical tree.
        /// </summary>
        /// <returns>The resolved hierarchical asset detail tree</returns>
        public abstract AssetInfo ResolveAllAssetInfo(IEnumerable<AssetPathInfo> assets);
        
        /// <summary>
        /// Resolves the all asset information.
        /// </summary>
        /// <param name="assetInfoList">The asset information list.</param>
        /// <returns></returns>
        public abstract List<AssetInfo> ResolveDeferedAllAssetInfo(List<AssetInfo> assetInfoList);

        public abstract List<AssetInfo> ResolveAllAssetInfoForSchedule(List<AssetInfo> assetInfoList, List<ErrorResolveData> resolveErrorList);
        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Checks whether the given asset path matches the current asset.
        /// </summary>
        /// <param name="assetPathInfo">The asset path.</param>
        /// <param name="currentAssetInfo">The current asset.</param>
        /// <returns>True if the assets match.</returns>
        protected abstract bool DoAssetMatch(AssetPathInfo assetPathInfo, AssetInfo currentAssetInfo);

        /// <summary>
        /// Creates the path of the asset from its parent assets.
        /// </summary>
        /// <param name="assetPath">The asset to create the path for.</param>
        /// <param name="dbParentAssetList">The parent assets.</param>
        /// <param name="parentId">The id of the asset's parent.</param>
        protected void CreateAssetPath(AssetPathInfo assetPath, List<AssetInfoEx> dbParentAssetList, Guid? parentId)
        {
            // Builds the chain from the asset upward and then rewires it so the result starts at
            // the topmost ancestor. Example: asset X with parent P, whose parent R has no
            // ParentId, ends with assetPath.Path = R, R.Path = P and P.Path = X. Every ancestor id
            // reached through ParentId must be present in dbParentAssetList.
            PathInfo path = null;

            //Create childest path entry
            PathInfo childPath = new PathInfo { ID = assetPath.ID, Name = assetPath.Name, Type = assetPath.Type, SubType = assetPath.SubType };

            path = childPath;

            //Create other path entries
            while (parentId != null)
            {
                // Looks up the current ancestor by id; the first match is used if the list holds
                // duplicates.
                var parent = dbParentAssetList.Where(ast => ast.ID == parentId).FirstOrDefault();
                // The new ancestor node points down to the node made in the previous step, which
                // is how the chain ends up ordered from the top down.
                PathInfo parentPath = new PathInfo { ID = parent.ID, Name = parent.Name, Type = parent.Type, SubType = parent.SubType, Path = childPath };
                childPath = parentPath;
                path = parentPath;
                // The loop stops when an ancestor has no ParentId, which makes that ancestor the
                // head of the chain.
                parentId = parent.ParentId;
            }

            // Replaces any existing path on the asset rather than merging with it.
            assetPath.Path = path;
        }

        /// <summary>
        /// Html encode if not encoded.
        /// </summary>
        /// <param name="value">Input value.</param>
        /// <returns>Returns the double html encoded value</returns>
        protected string HtmlEncodeIfNotEncoded(string value)
        {
            // Handle empty strings
            if (string.IsNullOrEmpty(value))
            {
                // Null and empty input both come back as an empty string, never null, so callers
                // can assign the result without a null check.
                return string.Empty;
            }

            // First HTML Decode the value, so that value is a decoded string.
            string decodedValue = HttpUtility.HtmlDecode(value);

            // Three cases are handled. If decoding changes nothing, the value is treated as plain
            // text and encoded twice: "a&b" becomes "a&amp;amp;b". Text with no special
            // characters, such as "abc", comes back unchanged from every branch.
            if (value.Equals(decodedValue))
            {
                // Decoded value is same as given Html String. Thus, encode twice
                // to get the double encoded string.
                 return HttpUtility.HtmlEncode(HttpUtility.HtmlEncode(value));
            }
            else
            {
                // HTML Decoded value is different. Check whether its double HTML 
                // Encoded.
                string doubleDecodedValue = HttpUtility.HtmlDecode(decodedValue);

                // If one decode changes the value but a second decode does not, the value is taken
                // as encoded once and gets one more encoding: "a&amp;b" becomes "a&amp;amp;b". If
                // both decodes change it, the value is returned as is.
                if (decodedValue.Equals(doubleDecodedValue))
                {
                    // HTML String is encoded once. Encode it once more.
                    return HttpUtility.HtmlEncode(value);
                }
                else
                {
                    // Value is already double encoded. Return the same.
                    return value; 
                }
            }            
        }

        /// <summary>
        /// Creates the asset path from the parent path
        /// </summary>
        /// <param name="Parent">The parent asset.</param>
        /// <param name="rootAssetPathInfo">The asset to create the path for.</param>
        /// <param name="htmlEncodePathName">Whether the path names are html encoded.</param>
        protected void CreateAssetPathInfo(AssetPathInfo Parent, AssetPathInfo rootAssetPathInfo, bool htmlEncodePathName = false)
        {
            // Copies the parent's path chain and appends a node for rootAssetPathInfo at its end,
            // then makes that copy the asset's path. Example: Parent.Path = A -> B and asset X
            // gives X.Path = A' -> B' -> X', where the primed nodes are new objects and the
            // parent's chain is left as it was.
            string finalPathName = string.Empty;

            // The same flag drives both the appended node and every copied node in CreatePathCopy,
            // so the whole chain is encoded the same way.
            if (htmlEncodePathName)
            {
                // Need HTML Encoded path so the that special Chars in path names can be displayed properly on URL, if user
                // selects the URL something along the EN disclaimer or SIR Invite links.

                finalPathName = HtmlEncodeIfNotEncoded(rootAssetPathInfo.Name);                
            }
            else
            {
                // Do not need HTML Encoded path..just use the rootAssetPathInfo.Name...
                finalPathName = rootAssetPathInfo.Name;
            }

            PathInfo rootAssetPath = CreatePathCopy(Parent, htmlEncodePathName);
            // The SubType comes from the head of the asset's current path, not from the asset
            // itself, and is "NA" when it has no path. This must be read before the Path is
            // replaced below.
            PathInfo parentPathInfo = new PathInfo { ID = rootAssetPathInfo.ID, Name = finalPathName, Type = rootAssetPathInfo.Type, SubType = rootAssetPathInfo.Path != null ? IsNullOrEmpty(rootAssetPathInfo.Path.SubType) : "NA" };
            // When Parent.Path is null the copy is null and so is its last node, and the method
            // returns without changing rootAssetPathInfo.
            PathInfo lastNode = GetLastNode(rootAssetPath);
            if (lastNode == null)
                return;

            lastNode.Path = parentPathInfo;
            // Done last, after the old path has been used for SubType.
            rootAssetPathInfo.Path = rootAssetPath;

        }
        /// <summary>
        /// Returns true as soon as one entry has the id; duplicates beyond the first make no
        /// difference.
        /// </summary>
        protected bool IsDuplicate(Guid id, IList<AssetPathInfo> assets)
        {
            IEnumerable<AssetPathInfo> assetList = assets.Where(a => a.ID == id);

            if (assetList.Count() > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Returns the value unchanged, or "NA" when it is null, empty or only whitespace. Callers
        /// use it to fill SubType so path nodes never carry a blank subtype.
        /// </summary>
        protected string IsNullOrEmpty(string val)
        {
            if (!string.IsNullOrWhiteSpace(val))
                return val;
            else
                return "NA";
        }

        /// <summary>
        /// Maps a user record to a UserInfo whose type is always User. Returns null for a null
        /// record or a blank user name, so callers must handle null before using the result.
        /// </summary>
        protected UserInfo copyOwnerDetails(users userInfo)
        {
            if (userInfo == null)
            {
                Logger.Instance.Verbose("userinfo object is null.");
                return null;
            }

            if (string.IsNullOrWhiteSpace(userInfo.UserName))
            {
                Logger.Instance.Verbose("userinfo.UserName is null or empty.");
                return null;
            }

            Logger.Instance.Verbose("Copying Owner Detail for {0}", userInfo.UserName);
            return new UserInfo
            {
                Name = userInfo.UserName,
                SID = userInfo.UserSID,
                Email = userInfo.EmailAddress,
                Comments = userInfo.Comments,
                DisplayName = userInfo.DisplayName,
                Enabled = userInfo.Enabled,
                Path = userInfo.DN,
                UserInfoType = UserInfoType.User,
                UserLevel = userInfo.UserLevel
            };
        }


        /// <summary>
        /// Depth-first search that returns the first node that matches. In BAOnly mode both the ID
        /// and PathHierarchy must match, so an asset listed under several parents is found only at
        /// the given path. In PAOnly mode the ID alone is enough. In any other mode no node
        /// matches, so the whole tree is walked and null is returned.
        /// </summary>
        protected AssetInfo SearchInAssetInfoHierarchy(AssetInfo assetInfo, Guid id, string assetPath, AssetSelectionMode assetSelectionMode)
        {
            if (assetInfo == null)
                return null;

            if (assetSelectionMode == AssetSelectionMode.BAOnly)
            {
                if (assetInfo.ID == id && assetInfo.PathHierarchy.Equals(assetPath))
                {
                    return assetInfo;
                }
            }
            else if (assetSelectionMode == AssetSelectionMode.PAOnly)
            {
                if (assetInfo.ID == id)
                {
                    return assetInfo;
                }
            }

            //search in ChildList
            if (assetInfo.ChildList == null)
                return null;
            // Children are searched in list order, and the first match in a subtree ends the
            // search without looking at later siblings.
            foreach (AssetInfo ast in assetInfo.ChildList)
            {
                AssetInfo obj = SearchInAssetInfoHierarchy(ast, id, assetPath, assetSelectionMode);
                if (obj != null)
                    return obj;
            }
            return null;
        }

        /// <summary>
        /// UpdateDataFromList
        /// </summary>
        /// <param name="assets">asset list</param>
        /// <param name="currentAssetInfo">asset info</param>
        protected void UpdateDataFromList(IEnumerable<AssetPathInfo> assets, AssetInfo currentAssetInfo)
        {
            // Only entries with the same ID are considered, and the break applies just the first
            // one DoAssetMatch accepts. If none match, currentAssetInfo is left untouched.
            IEnumerable<AssetPathInfo> resolvedAssetList = assets.Where(o => o.ID == currentAssetInfo.ID);
            foreach (AssetPathInfo asset in resolvedAssetList)
            {
                //Get this asset information
                if (DoAssetMatch(asset, currentAssetInfo))
                {
                    AssetInfo resolvedAssetInfo = currentAssetInfo;
                    // ID is copied too even though it already equals currentAssetInfo.ID because
                    // of the filter above.
                    resolvedAssetInfo.ID = asset.ID;
                    resolvedAssetInfo.IsSelected = asset.IsSelected;
                    resolvedAssetInfo.SendInvite = asset.SendInvite;
                    resolvedAssetInfo.Name = asset.Name;
                    resolvedAssetInfo.Owner = asset.Owner;
                    resolvedAssetInfo.SubType = asset.SubType;                    
                    resolvedAssetInfo.Type = asset.Type;
                    resolvedAssetInfo.Version = asset.Version;
                    resolvedAssetInfo.ReadState = asset.ReadState;
                    break;
                }
            }
        }


        /// <summary>
        /// Return the list of AssetPathInfo
        /// </summary>
        /// <returns></returns>
        protected List<ResolvedAssetPathInfo> GetResolvedAssetPathInfo(IEnumerable<AssetPathInfo> assets, IList<AssetPathInfo> newAssets, List<AssetInfoEx> dbAllAssetList, List<AssetInfoEx> dbParentAssetList)
        {
            // Works in two phases. First, when both database lists are given, each database asset
            // is merged into newAssets: existing entries get questionnaire data and possibly the
            // stored owner, and database-only assets are appended with a built path. Second, each
            // entry of assets becomes a ResolvedAssetPathInfo. Entries appended to newAssets reach
            // the result only if assets enumerates them.
            List<ResolvedAssetPathInfo> assetPathList = new List<ResolvedAssetPathInfo>();
            string message;

            if (dbAllAssetList != null && dbParentAssetList != null)
            {
                foreach (AssetInfoEx dbAssetInfo in dbAllAssetList)
                {
                    message = string.Format("DB Asset id '{0}', name '{1}' ", dbAssetInfo.ID, dbAssetInfo.Name);
                    Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);

                    var selAssetInfo = from answer in newAssets
                                       where answer.ID == dbAssetInfo.ID
                                       select answer;

                    // Counts the input entries that share this database asset's id. A count above
                    // zero means the user's selection already holds the asset and only gets
                    // enriched; zero means the asset exists only in the database.
                    int cnt = selAssetInfo.Count<AssetPathInfo>();
                    if (cnt > 0)
                    {
                        message = string.Format("Asset id '{0}' found count {1} in input asset list.", dbAssetInfo.ID, cnt);
                        Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);

                        var resolvedAssetList = from answer in newAssets
                                                where answer.ID == dbAssetInfo.ID
                                                select answer;

                        foreach (AssetPathInfo asset in resolvedAssetList)
                        {
                            message = string.Format("input Asset id '{0}', IsSelected '{1}'", asset.ID, asset.IsSelected);
                            Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);

                            // Questionnaire assignment always comes from the database record,
                            // overriding what the input carried.
                            asset.IsEntireQuestionnaireAssigned = dbAssetInfo.IsEntireQuestionnaireAssigned;
                            asset.QuestionnaireSectionInfoList = dbAssetInfo.QuestionnaireSectionInfoList;

                            // The stored owner fills in only for a fully selected input entry that
                            // has no owner of its own, so an owner given in the input is never
                            // overwritten.
                            if (asset.Owner == null && dbAssetInfo.Owner != null && (int)SelectionType.FullySelected == asset.IsSelected)
                            {
                                message = string.Format("Owner is null for asset id '{0}'.  Assigning the owner from DB ", asset.ID);
                                Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);
                                asset.Owner = dbAssetInfo.Owner;
                                // Marks the read state as fully selected because an owner is now
                                // present.
                                asset.ReadState = (int)SelectionType.FullySelected;
                            }
                        }
                    }
                    else
                    {
                        // Builds a new entry for an asset known only to the database. Its parent
                        // chain is built from dbParentAssetList through CreateAssetPath.
                        AssetPathInfo newtAssetInfo = new AssetPathInfo { ID = dbAssetInfo.ID, Name = dbAssetInfo.Name, Owner = dbAssetInfo.Owner };
                        CreateAssetPath(newtAssetInfo, dbParentAssetList, dbAssetInfo.ParentId);

                        newtAssetInfo.SendInvite = dbAssetInfo.SendInvite;
                        newtAssetInfo.Type = dbAssetInfo.Type;
                        newtAssetInfo.ADAMPath = dbAssetInfo.PathHierarchy;
                        newtAssetInfo.ChildList = dbAssetInfo.ChildList;
                        newtAssetInfo.IsSelected = dbAssetInfo.IsSelected;
                        newtAssetInfo.SendInvite = dbAssetInfo.SendInvite;
                        newtAssetInfo.Version = dbAssetInfo.Version;
                        newtAssetInfo.SubType = dbAssetInfo.SubType;                                             
                        newtAssetInfo.IsEntireQuestionnaireAssigned = dbAssetInfo.IsEntireQuestionnaireAssigned;
                        newtAssetInfo.QuestionnaireSectionInfoList = dbAssetInfo.QuestionnaireSectionInfoList;
                        // Read state follows owner presence: no stored owner gives NotSelected, an
                        // owner gives FullySelected.
                        newtAssetInfo.ReadState = dbAssetInfo.Owner == null ? (int)SelectionType.NotSelected : (int)SelectionType.FullySelected;            
                            

                        newAssets.Add(newtAssetInfo);
                    }
                }
            }

            message = string.Format("Now creating asset list to needs resolve.");
            Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);
            foreach (AssetPathInfo api in assets)
            {
                message = string.Format("Asset id '{0}', name '{1}', IsSelected '{2}'", api.ID, api.Name, api.IsSelected);
                Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);

                ResolvedAssetPathInfo assetPathItem = new ResolvedAssetPathInfo();
                // Starts unresolved. Only the two checks below can set it to true.
                assetPathItem.IsResolved = false;

                // A partially selected asset counts as resolved without any database check.
                if (api.IsSelected == (int)SelectionType.PartiallySelected)
                {
                    assetPathItem.IsResolved = true;                    
                    message = string.Format("Asset id '{0}' name '{1}' is partially selected. Setting resolved state to true.", api.ID, api.Name);
                    Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);
                }
                else if (dbParentAssetList != null)
                {
                    message = string.Format("Now check in DB for Asset id '{0}' name '{1}'.", api.ID, api.Name);
                    Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);
                    var dbAssetInfo = from answer in dbParentAssetList
                                      where answer.ID == api.ID
                                      select answer;
                    message = string.Format("Asset id '{0}' found count = {1}", api.ID, dbAssetInfo.Count());
                    Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);
                    foreach (AssetInfoEx dbasessinfo in dbAssetInfo)
                    {
                        message = string.Format("DB Asset IsSelected = {0} ", dbasessinfo.IsSelected);
                        Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);
                        // A single database row with the same selection state and a non-null owner
                        // is enough, and later rows never set the flag back to false.
                        if (dbasessinfo.IsSelected == api.IsSelected && dbasessinfo.Owner != null)
                        {
                            message = string.Format("DB Owner is not null. Setting resolved state to true.");
                            Logger.Instance.Write(Alvovio.Logging.LogMessageLevels.Verbose, message);
                            assetPathItem.IsResolved = true;
                        }
                    }
                }

                assetPathItem.ID = api.ID;
                // Name and ADAMPath are HTML-decoded for the output, while every other field is
                // copied as it is.
                assetPathItem.Name = HttpUtility.HtmlDecode(api.Name);
                assetPathItem.Owner = api.Owner;
                assetPathItem.Path = api.Path;
                assetPathItem.SendInvite = api.SendInvite;
                assetPathItem.Type = api.Type;
                assetPathItem.ADAMPath = HttpUtility.HtmlDecode(api.ADAMPath);
                assetPathItem.ChildList = api.ChildList;
                assetPathItem.IsSelected = api.IsSelected;

                assetPathItem.SendInvite = api.SendInvite;
                assetPathItem.Version = api.Version;
                assetPathItem.SubType = api.SubType;

                 assetPathItem.QuestionnaireSectionInfoList = api.QuestionnaireSectionInfoList;
                assetPathItem.IsEntireQuestionnaireAssigned = api.IsEntireQuestionnaireAssigned;

                assetPathList.Add(assetPathItem);
            }
            return assetPathList;
        }

        /// <summary>
        /// Get assets from the business asset.
        /// </summary>
        /// <param name="containerGuid">Container details.</param>
        /// <param name="DN">Distinguished name.</param>
        /// <param name="resoleAssetType">Resolved asset type.</param>
        protected void GetAssociatedBusinessAssets(Guid containerGuid, string DN, RAM.AssetSystemLib.ResolveAssetType resoleAssetType)
        {
            // Appends the assets associated with a business asset to allResolvedAssets through
            // CreateAssetDetailList. A CommunicationException is logged and rethrown; any other
            // exception is logged and dropped, so the caller just sees fewer assets.
            DataSet ds = new DataSet();
            try
            {

                Logger.Instance.Verbose("Resolving Business Asset id '{0}' for resolve type '{1}'", containerGuid, resoleAssetType);
                ds = assetSystem.GetBusinessAssetAssociations(containerGuid, resoleAssetType);

                if (ds.Tables != null && ds.Tables.Count > 0)
                {
                    Logger.Instance.Verbose("Recevied '{0}' assets for Business Asset id '{1}'", ds.Tables[0].Rows.Count, containerGuid);
                }
                else
                {
                    Logger.Instance.Warning("Recevied 0 assets for Business Asset id '{0}'", containerGuid);
                }
                
                // Called even when no tables came back; CreateAssetDetailList then adds nothing.
                CreateAssetDetailList(ds, DN);
            }
            catch (CommunicationException e)
            {
                Logger.Instance.Error(e);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Get assets from the Asset Group
        /// </summary>
        /// <param name="id">The unique identifier</param>
        /// <param name="dn">Distinguished name</param>
        protected void GetAssetsFromGroup(Guid id, string dn)
        {
            // Same pattern as GetAssociatedBusinessAssets, but for the members of an asset group:
            // rows are appended to allResolvedAssets, communication failures are rethrown and
            // other errors are only logged.
            DataSet dataSet = null;
            try
            {
                dataSet = assetSystem.GetAllAssetsForGroup(id);

                if (dataSet.Tables != null && dataSet.Tables.Count > 0)
                {
                    Logger.Instance.Verbose("Recevied '{0}' assets for Asset Group id '{1}'", dataSet.Tables[0].Rows.Count, id);
                }
                else
                {
                    Logger.Instance.Warning("Recevied 0 assets for Asset Group id '{0}'", id);
                }
                
                CreateAssetDetailList(dataSet, dn);
            }
            catch (CommunicationException ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Exception ocurred in GetEumeratedAssetsFromGroup");
            }
        }

        /// <summary>
        /// Retrieves the sub folder within a given folder
        /// </summary>
        /// <param name="id">Folder id to retrieve the sub folders</param>
        /// <param name="containerPath">Distinguished name of the folder</param>
        protected void GetSubFolders(Guid id, string containerPath)
        {
            // The folder DN is turned into a backslash path for the client, and each returned
            // child's path is turned back into a DN. Example: "CN=f1,CN=Asset Management,..." is
            // sent as "Asset Management\f1". Unlike the other lookups, an exception of any kind
            // leaves this method after it is logged.
            try
            {
                FolderDetails parentFolder = new FolderDetails { FolderID = id, FullPath = GetFullPathFromDN(containerPath) };
                List<FolderDetails> folderDetailsCollection = assetSystem.EnumerateFolders(parentFolder);

                Logger.Instance.Verbose("Recevied '{0}' child forlders for folder '{1}'", folderDetailsCollection.Count(), id);

                foreach (FolderDetails bal in folderDetailsCollection)
                {
                    Logger.Instance.Verbose("Child Folder id '{0}' name '{1}'", bal.FolderID, bal.Name);

                    //We have the subfolder information in bal
                    AssetDetail assetDetail = new AssetDetail();
                    assetDetail.DisplayName = bal.Name;
                    assetDetail.ID = bal.FolderID;
                    assetDetail.Path = GetDNFromDisplayPath(bal.FullPath);
                    assetDetail.Type = AssetType.Folder;

                    // Child folders are added to allResolvedAssets with type Folder and no owner.
                    allResolvedAssets.Add(assetDetail);
                }
            }
            catch (CommunicationException ex)
            {
                Logger.Instance.Error(ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Exception in GetFolder");
                throw ex;
            }
        }

        /// <summary>
        /// Returns the asset groups stored in the container path.
        /// </summary>
        /// <param name="containerPath">Container path.</param>
        protected void GetGroupsInFolder(string containerPath)
        {
            try
            {
                // The empty string is the second argument passed to the asset group enumeration
                // alongside the container path.
                DataSet ds = assetSystem.EnumerateAssetGroups(containerPath, string.Empty);

                if (ds.Tables != null && ds.Tables.Count > 0)
                {
                    Logger.Instance.Verbose("Recevied '{0}' Asset Groups for container path '{1}'", ds.Tables[0].Rows.Count, containerPath);
                }

                // Rows are read only when exactly one table comes back; a result with several
                // tables adds no groups.
                if (ds.Tables.Count == 1)
                {
                    AssetDetail assetDetail;
                    foreach (System.Data.DataRow assetAttributesRow in ds.Tables[0].Rows)
                    {
                        // Each row has its own try, so a bad row, such as one whose objectGUID is
                        // not a byte array, is logged and skipped while the remaining rows are
                        // still added.
                        try
                        {
                            assetDetail = new AssetDetail()
                            {
                                Type = AssetType.Asset_Group,
                                AssetTypeDisplayName = "Asset Group",
                                DisplayName = assetAttributesRow[ASSET_DISPLAYNAME].ToString(),
                                ID = new Guid(assetAttributesRow[ASSET_OBJECTGUID] as byte[]),
                                Path = assetAttributesRow[ASSET_DN].ToString()
                            };

                            Logger.Instance.Verbose("Asset Group id '{0}' name '{1}'", assetDetail.ID, assetDetail.DisplayName);

                            allResolvedAssets.Add(assetDetail);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Error(ex, "Exception ocurred in GetEumeratedAssetGroup");
                        }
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
                Logger.Instance.Error(ex, "Exception ocurred in GetEumeratedAssetGroup");
            }
        }        
        #endregion

        #region public functions
        /// <summary>
        /// Gets assets/folders/asset groups for the given CN. Based upon asset type it will internally
        /// call appropriate CCS adapter functions.
        /// </summary>
        /// <param name="containerPath">DN of the container.</param>
        /// <param name="parentAssetType">Container asset type.</param>
        /// <param name="parentGuid">Id of the container.</param>
        /// <returns>Returns the list of asset details</returns>
        public IList<AssetDetail> GetFirstLevelAssetDetailList(string containerPath, AssetType parentAssetType, Guid parentGuid)
        {
            // An empty container path returns only the root folder. A Folder returns its child
            // folders, then its business assets through ResolveAssetsCallBack, and its asset
            // groups only in PAOnly mode. A Business_Asset returns its associated business assets,
            // and any other type returns an empty list. Every exception is logged here and
            // whatever was collected before it is returned.
            try
            {
                Logger.Instance.Verbose("Getting first level AssetFolders/BusinessAssets/AssetGroups for CN '{0}', AssetType '{1}', ParentGuid '{2}'", containerPath, parentAssetType, parentGuid);

                allResolvedAssets.Clear();
                if (string.IsNullOrEmpty(containerPath))
                {
                    Logger.Instance.Verbose("Getting root folder information");
                    // Returns a separate one-item list, or null if the root lookup failed, rather
                    // than allResolvedAssets.
                    return GetRootFolderInformation();
                }
                switch (parentAssetType)
                {
                    case AssetType.Folder:
                        Logger.Instance.Verbose("Getting Child Folders from folder id '{0}'", parentGuid);
                        GetSubFolders(parentGuid, containerPath);

                        Logger.Instance.Verbose("Getting Business Assets from Folder id '{0}'", parentGuid);
                        // Business assets arrive only through ResolveAssetsCallBack, which appends
                        // them to allResolvedAssets.
                        assetSystem.ResolveAssets(parentGuid, ResolveAssetsCallBack, ResolveAssetType.FolderBusinessAssetsOnly);

                        if (this.AssetSelectionMode == AssetSelectionMode.PAOnly)
                        {
                            Logger.Instance.Verbose("Getting Asset Groups from Folder id '{0}'", parentGuid);
                            GetGroupsInFolder(containerPath);
                        }
                        break;

                    case AssetType.Business_Asset:
                        Logger.Instance.Verbose("Getting Associate Business Assets of Business Assets id '{0}'", parentGuid);
                        GetAssociatedBusinessAssets(parentGuid, containerPath, ResolveAssetType.FolderBusinessAssetsOnly);
                        break;
                }
            }
            catch (CommunicationException ex)
            {
                Logger.Instance.Error(ex);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return allResolvedAssets;
        }

        /// <summary>
        /// Gets assets for the given CN. Based upon asset type it will internally
        /// call appropriate CCS adapter functions.
        /// </summary>
        /// <param name="dn">DN of the container.</param>
        /// <param name="assetType">Container asset type.</param>
        /// <param name="parentGuid">Id of the container.</param>
        /// <returns>Returns the list of asset details.</returns>
        public IList<AssetDetail> GetFirstLevelAssetList(string dn, AssetType assetType, Guid parentGuid)
        {
            // Clearing before the new list is assigned empties any list handed out by an earlier
            // call.
            allResolvedAssets.Clear();
            try
            {
                Logger.Instance.Verbose("Getting first level assets for CN '{0}', AssetType '{1}', ParentGuid '{2}'", dn, assetType, parentGuid);

                allResolvedAssets = new List<AssetDetail>();
                // Folders and business assets ask for plain assets and asset groups together by
                // OR-ing the two flags. Asset groups list their members, and any other type leaves
                // the list empty.
                switch (assetType)
                {
                    case AssetType.Folder:
                        assetSystem.ResolveAssets(parentGuid, ResolveAssetsCallBack, (ResolveAssetType)(ResolveAssetType.FolderAssetsOnly | ResolveAssetType.FolderAssetGroupsOnly));
                        break;

                    case AssetType.Business_Asset:
                        GetAssociatedBusinessAssets(parentGuid, dn, (ResolveAssetType)(ResolveAssetType.FolderAssetsOnly | ResolveAssetType.FolderAssetGroupsOnly));
                        break;

                    case AssetType.Asset_Group:
                        GetAssetsFromGroup(parentGuid, dn);
                        break;
                }
            }
            catch (CommunicationException ex)
            {
                Logger.Instance.Error(ex);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return allResolvedAssets;
        }
        #endregion


        #region Supporting classes     
        /// <summary>
        /// Makes new PathInfo nodes for each node in Parent.Path so the caller can change the copy
        /// without touching the parent's chain. Example: A -&gt; B gives A' -&gt; B', with names
        /// encoded when the flag is set and blank subtypes set to "NA". Returns null when
        /// Parent.Path is null.
        /// </summary>
        private PathInfo CreatePathCopy(AssetPathInfo Parent, bool htmlEncodePathName)
        {
            // HTML Encode path if needed so that user can hit the links for SIR Invite or some other
            // workflow expecting links or names with special characters.
            
            PathInfo rootNode = null;

            PathInfo curentNode = Parent.Path;
            PathInfo prvNode = rootNode;

            while (curentNode != null)
            {
                string finalPathName = string.Empty;
                
                if (htmlEncodePathName)
                {                    
                    finalPathName = HtmlEncodeIfNotEncoded(curentNode.Name);
                }
                else
                {   // Not HTML encoded names
                    finalPathName = curentNode.Name;
                }
                // Path first points back into the original chain, but the next pass swaps it for
                // the next copied node. The last copy keeps the original last node's Path, which
                // is null, so the copy ends where the original does.
                PathInfo newNode = new PathInfo { ID = curentNode.ID, Name = finalPathName, Type = curentNode.Type, Path = curentNode.Path, SubType = IsNullOrEmpty(curentNode.SubType) };

                if (rootNode == null)
                {
                    rootNode = newNode;
                    prvNode = rootNode;
                }
                else
                {
                    prvNode.Path = newNode;
                    prvNode = prvNode.Path;
                }

                curentNode = curentNode.Path;
            }

            return rootNode;
        }

        /// <summary>
        /// Follows Path links to the end and returns the final node, or null when the chain is
        /// null.
        /// </summary>
        private PathInfo GetLastNode(PathInfo node)
        {
            PathInfo currentNode = node;
            while (currentNode != null)
            {
                node = currentNode;
                currentNode = currentNode.Path;
            }

            return node;
        }
        #endregion Supporting classes

        #region Private Functions

        /// <summary>
        /// Create list of asset details.
        /// </summary>
        /// <param name="ds">The data set.</param>
        /// <param name="containerPath">The container path.</param>
        private void CreateAssetDetailList(DataSet ds, string containerPath)
        {
            // Turns each row of the first table into an AssetDetail that starts as type Asset with
            // the container path. Columns are matched by name without regard to case. A
            // CommunicationException is rethrown; any other error in a row is logged and the
            // partly filled detail is still added.
            AssetDetail assetDetail;
            // to create a dictionary which contians schema type string and display name
            IDictionary dict = assetSystem.GetAllAssetTypesAndDisplayNames();
            string assetAttribute = string.Empty;
            if (ds.Tables != null && ds.Tables.Count > 0)
            {
                foreach (System.Data.DataRow assetAttributesRow in ds.Tables[0].Rows)
                {
                    assetDetail = new AssetDetail();
                    assetDetail.Type = AssetType.Asset;
                    assetDetail.Path = containerPath;
                    string trimmedDN = string.Empty;
                    try
                    {
                        for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                        {
                            assetAttribute = string.Empty;
                            assetAttribute = ds.Tables[0].Columns[i].ColumnName;
                            if (string.Compare(ASSET_DISPLAYNAME, assetAttribute, true) == 0)
                            {
                                assetDetail.DisplayName = assetAttributesRow[assetAttribute].ToString();
                            }
                            else if (string.Compare(ASSET_OBJECTGUID, assetAttribute, true) == 0)
                            {
                                assetDetail.ID = new Guid(assetAttributesRow[assetAttribute] as byte[]);
                            }
                            else if (string.Compare(ASSET_OWNER_ATTRIBUTE, assetAttribute, true) == 0)
                            {
                                assetDetail.Owner = assetAttributesRow[assetAttribute].ToString();
                            }
                            else if (string.Compare(ASSET_DN, assetAttribute, true) == 0)
                            {
                                trimmedDN = assetAttributesRow[assetAttribute].ToString();
                                // Get the path without the AM asset
                                string path = SplitAssetDistinguishedName(trimmedDN);
                                if (!string.IsNullOrEmpty(path))
                                {
                                    assetDetail.Path = path;
                                }
                            }
                            else if (string.Compare("objectCategory", assetAttribute, true) == 0)
                            {
                                string objCategory = assetAttributesRow[assetAttribute].ToString();
                                // Uses the first '=' and the first ','. Example:
                                // "CN=SomeClass,CN=Schema" gives "SomeClass".
                                int strStartPos = objCategory.IndexOf('=');
                                int strEndPos = objCategory.IndexOf(',');
                                // When either character is missing, the type stays Asset and no
                                // type display name is set.
                                if (strStartPos != -1 && strEndPos != -1)
                                {
                                    string assetType = objCategory.Substring(strStartPos + 1, strEndPos - strStartPos - 1);

                                    if (string.Compare(assetType, "symc-csm-AssetSystem-Asset-BA", true) == 0)
                                    {
                                        assetDetail.Type = AssetType.Business_Asset;
                                    }
                                    // "Asset" is the fallback display name when the dictionary has
                                    // no entry for the class.
                                    assetDetail.AssetTypeDisplayName = "Asset";
                                    if (!string.IsNullOrEmpty(assetType))
                                    {
                                        if (dict.Contains(assetType))
                                        {
                                            assetDetail.AssetTypeDisplayName = (string)dict[assetType];
                                        }
                                    }

                                }
                            }
                        }
                        // For business assets the full DN replaces the split folder path. This
                        // runs after every column has been read, so it relies on the DN column
                        // having been seen.
                        if (AssetType.Business_Asset == assetDetail.Type)
                        {
                            assetDetail.Path = trimmedDN;// If an asset is available in the root folder the splitted path will be empty
                            // The owner is read with a separate client call per business asset and
                            // replaces any owner column value read above. It is skipped when the
                            // row had no DN.
                            if (!string.IsNullOrEmpty(assetDetail.Path))
                            {
                                //Get RO for this asset
                                assetDetail.Owner = assetSystem.GetStringAssetAttribute(trimmedDN, ASSET_OWNER_ATTRIBUTE);
                            }
                        }
                    }
                    catch (CommunicationException e)
                    {
                        Logger.Instance.Error(e);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(ex);
                    }

                    // Reached even after a non-communication error, so partly filled details are
                    // still added to the list.
                    Logger.Instance.Verbose("Adding Asset id '{0}' name '{1}' type '{2}'", assetDetail.ID, assetDetail.DisplayName, assetDetail.Type);

                    allResolvedAssets.Add(assetDetail);
                }                
            }
        }


        /// <summary>
        /// Returns the asset system root folder information.
        /// </summary>
        /// <returns>Root folder information wrapped in list of AssetDetail type</returns>
        private IList<AssetDetail> GetRootFolderInformation()
        {
            // Wraps the store's root folder in a one-item list. A CommunicationException is
            // rethrown; any other error is logged and null is returned.
            try
            {
                IList<AssetDetail> info = new List<AssetDetail>();
                CBC.FolderDetails rootFolder = assetSystem.GetAssetSystemRootFolder();
                AssetDetail rootInfo = new AssetDetail();
                rootInfo.DisplayName = rootFolder.Name;
                rootInfo.ID = rootFolder.FolderID;
                // The root's display path is turned into a DN so it matches the DN form the other
                // lookups expect as containerPath.
                rootInfo.Path = GetDNFromDisplayPath(rootFolder.FullPath);
                rootInfo.Type = AssetType.Folder;
                info.Add(rootInfo);

                return info;
            }
            catch (CommunicationException e)
            {
                Logger.Instance.Error(e);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Convert "CN\sec-asset95" into "CN=sec-asset95,CN=CN,CN=BusinessObjects,O=Alvovio"
        /// </summary>
        /// <param name="fullPath">Full path string as received from adapter.</param>
        /// <returns>Distinguished name string.</returns>
        private string GetDNFromDisplayPath(string fullPath)
        {
            //Split the string based on Delimeter '\\'
            string[] tokens = fullPath.Split('\\');
            // An empty input gives one empty token and so a leading "CN=," component.
            // GetFullPathFromDN performs the reverse conversion.
            string DN = string.Empty;

            // Tokens are read from last to first. Example: "A\B\C" becomes
            // "CN=C,CN=B,CN=A,CN=BusinessObjects,O=Alvovio".
            for (int i = tokens.Length - 1; i >= 0; i--)
            {
                DN = DN + "CN=" + tokens[i] + ",";
            }

            DN = DN + "CN=BusinessObjects,O=Alvovio";
            return DN;
        }

        /// <summary>
        /// Convert "CN=risk-asset0,CN=Asset Management,CN=BusinessObjects,O=Alvovio" into "Asset Management\risk-asset0"
        /// </summary>
        /// <param name="assetDn">Distinguished name string.</param>
        /// <returns>Full path string.</returns>
        private string GetFullPathFromDN(string assetDn)
        {
            // Everything from the first occurrence of the fixed root suffix onward is removed. A
            // leading comma is then added so the first component also starts with ",CN=" and
            // splits like the rest.
            try
            {
                //Ignore everthing after ",CN=BusinessObjects,O=Alvovio"
                //Convert substring -> ",CN=folder1,CN=Asset Management,CN=BusinessObjects,O=Alvovio" to ",CN=folder1,CN=Asset Management"
                int startStingPoint = assetDn.IndexOf(",CN=BusinessObjects,O=Alvovio");
                int totalStingLength = assetDn.Length;
                string strippedDN = "," + assetDn.Remove(startStingPoint, (totalStingLength - startStingPoint));

                //Split the string based on ",CN="
                string[] delimitter = new string[] { ",CN=" };
                // Empty entries are removed, so the leading empty piece before the first ",CN=" is
                // dropped. Example: ",CN=f1,CN=Asset Management" gives ["f1", "Asset Management"],
                // which is reversed below to "Asset Management\f1".
                string[] tokens = strippedDN.Split(delimitter, StringSplitOptions.RemoveEmptyEntries);

                if (tokens != null)
                {
                    StringBuilder folderPath = new StringBuilder();
                    for (int i = tokens.Length - 1; i >= 0; i--)
                    {
                        folderPath.Append(tokens[i]);
                        if (i != 0)
                        {
                            folderPath.Append(@"\");
                        }
                    }
                    return folderPath.ToString();
                }
            }
            catch (CommunicationException e)
            {
                Logger.Instance.Error(e);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Exception ocurred while GetFullPathFromDN");
            }

            return string.Empty;
        }

        /// <summary>
        /// Splits AM attribute from DN
        /// </summary>
        /// <param name="assetDn"></param>
        /// <returns></returns>
        private string SplitAssetDistinguishedName(string assetDn)
        {
            // The existing example covers which tokens are kept. In addition, a kept token without
            // '=' is skipped, and for a value containing '=' only the part between the first and
            // second '=' is used.
            try
            {
                //Split the string based on Delimeter ','
                string[] tokens = assetDn.Split(',');

                if (tokens != null)
                {
                    StringBuilder displayName = new StringBuilder();
                    // Token 0 (the asset itself) and the last three tokens are dropped. Example:
                    // "CN=a,CN=f2,CN=f1,CN=Asset Management,CN=BusinessObjects,O=Alvovio" gives
                    // "f1\f2". An asset directly under the root, with four tokens, gives an empty
                    // string. A comma inside a component value shifts the token positions.
                    for (int i = tokens.Length - 1; i > 0; i--)
                    {
                        if (i < (tokens.Length - 3))
                        {
                            string[] cnToken = tokens[i].Split('=');
                            if (cnToken != null)
                            {
                                if (cnToken.Length >= 2)
                                {
                                    displayName.Append(cnToken[1]);

                                    if (i != 1)
                                    {
                                        displayName.Append(@"\");
                                    }
                                }
                            }
                        }
                    }
                    return displayName.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Exception ocurred while SplitAssetDistinguishedName");
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolve Assets CallBack
        /// </summary>
        /// <param name="assets">Asset list</param>
        protected void ResolveAssetsCallBack(IList<IGenericAsset> assets)
        {
            // Passed as the callback to assetSystem.ResolveAssets; each batch it receives is
            // appended to allResolvedAssets.
            Logger.Instance.Verbose("assets count: {0}", assets.Count);

            AddAssetList(assets);
        }

        /// <summary>
        /// Add Asset List
        /// </summary>
        /// <param name="assets">Asset list</param>
        protected void AddAssetList(IList<IGenericAsset> assets)
        {
            // Type comes from the schema type: BusinessAsset maps to Business_Asset and everything
            // else to Asset. DisplayName and Owner default to empty strings when the attribute is
            // missing. Guid.Parse throws on malformed text, and nothing here catches it, so the
            // assets after a bad one in the batch are not added.
            AssetDetail assetDetail;
            foreach (IGenericAsset ga in assets)
            {
                assetDetail = new AssetDetail();
                if (ga.SchemaType == AssetSchemaType.BusinessAsset)
                {
                    assetDetail.Type = AssetType.Business_Asset;
                }
                else
                {
                    assetDetail.Type = AssetType.Asset;
                }

                assetDetail.Path = ga.DN;
                assetDetail.AssetTypeDisplayName = ga.LdapSchemaObjectClassDisplayName;

                assetDetail.DisplayName = "";
                if (ga.GetEX(ASSET_DISPLAYNAME) != null)
                {
                    assetDetail.DisplayName = ga.GetEX(ASSET_DISPLAYNAME).ToString();
                }

                assetDetail.ID = Guid.Parse(ga.Guid);

                assetDetail.Owner = "";
                if (ga.GetEX(AssetBusinessLayerConstants.AssetBaseTypeAttributes.Owner) != null)
                {
                    assetDetail.Owner = ga.GetEX(AssetBusinessLayerConstants.AssetBaseTypeAttributes.Owner).ToString();
                }

                allResolvedAssets.Add(assetDetail);
            }
        }

        /// <summary>
        /// Reads the server name and port from the configuration only while either cached value is
        /// empty; later calls just log the cached values. It returns false, leaving the cached
        /// values unchanged, when the install flag is missing or is neither "1" nor "True"
        /// (case-insensitive). It returns true once the flag passes, even if the server or port
        /// values read are empty.
        /// </summary>
        public static bool ReadCCSConfigurationSettings()
        {
            Logger.Instance.Verbose("Fetching ADAM Server Name and Port Number");

            if (string.IsNullOrEmpty(CCSAppServer) || string.IsNullOrEmpty(CCSPortNumber))
            {
                ConfigurationList configList = ConfigurationList.GetConfigurationList();
                string isCCSInstalled = configList.GetConfigurationValue("isccsinstalled");

                if (!String.IsNullOrEmpty(isCCSInstalled))
                {
                    if (String.Compare(isCCSInstalled, "1", true) == 0 || String.Compare(isCCSInstalled, "True", true) == 0)
                    {
                        // These are written to static fields shared by every resolver, so all
                        // later instances use the same server and port.
                        CCSAppServer = configList.GetConfigurationValue("appservername");
                        CCSPortNumber = configList.GetConfigurationValue("appserverport");
                    }
                    else
                    {
                        Logger.Instance.Error("CCS is not configured");
                        return false;
                    }
                    Logger.Instance.Verbose("ADAM Server: {0} Port number: {1}", CCSAppServer, CCSPortNumber);
                }
                else
                {
                    Logger.Instance.Error("CCS is not installed");
                    return false;
                }
            }
            else
            {
                // This branch skips the configuration entirely, so configuration changes made
                // after the first successful read are not picked up.
                Logger.Instance.Verbose("Already fetched ADAM Server Name: {0} and Port Number: {1}", CCSAppServer, CCSPortNumber);
            }
            return true;
        }

        #endregion Private Functions
    }
}
