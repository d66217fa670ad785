using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.IO;
using Alvovio.AM.Business.AMAssetSystem;
using System.Runtime.Serialization;
using Alvovio.AM.Business.AMModel;

namespace Alvovio.AM.Business.ADModel
{
    /// <summary>
    /// This data contact models the object used by API to send and receive
    /// user resolution information
    /// </summary>
    [DataContract(Name="ResInfo")]
    public class UserResolutionInfo
    {
        /// <summary>
        /// Gets/sets the search text used to resolve the user information
        /// </summary>
        [DataMember(Name = "Text")]
        public string SearchText { get; set; }

        /// <summary>
        /// Gets/sets the user information
        /// </summary>
        [DataMember(Name = "User")]
        public ADAccount UserInfo { get; set; }
    } 

    /// <summary>
    /// Directory account returned to API callers, whether a user or a group.
    /// </summary>
    [DataContract]
    [KnownType(typeof(AMModel.DelegateInfo))]
    public class ADAccount
    {
        [DataMember]
        public string SID { get; set; }

        // Pre-windows 2000 name. e.g. DOMAIN\user
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Indicates whether the account object is a group
        /// </summary>
        [DataMember]
        public bool IsGroup { get; set; }

        [DataMember]
        public string ADsPath { get; set; }

        /// <summary>
        /// Normalises the criteria in place: trims the text and splits "DOMAIN\name" into domain
        /// and name, e.g. " CORP\ jdoe " gives domain "CORP" and text "jdoe".
        /// </summary>
        private static void ValidateSearchCriteria(ADAccountSearchCriteria searchCriteria)
        {
            if (searchCriteria == null)
            {
                throw new ArgumentNullException("searchCriteria");
            }

            if (searchCriteria.SearchText == null)
            {
                throw new ArgumentException("Search text is not specified in the search criteria.", "searchCriteria");
            }

            searchCriteria.SearchText = searchCriteria.SearchText.Trim();
            if (string.Empty == searchCriteria.SearchText)
            {
                throw new ApplicationException("Search text is empty/whitespace.");
            }

            // Only the first separator splits, so "A\B\C" leaves "B\C" as the search text.
            var index = searchCriteria.SearchText.IndexOf(Path.DirectorySeparatorChar);
            if (-1 != index)
            {
                searchCriteria.DomainName = searchCriteria.SearchText.Substring(0, index).Trim();
                searchCriteria.SearchText = searchCriteria.SearchText.Substring(index + 1).Trim();
            }

            // Rejects a separator with nothing on one side, such as "\jdoe" or "CORP\".
            if (searchCriteria.DomainName == String.Empty || searchCriteria.SearchText == String.Empty)
            {
                throw new ApplicationException("The search text is invalid (formatted not supported)");
            }

            // Only a short NetBIOS style domain is accepted; a dotted or spaced name fails.
            if (!String.IsNullOrEmpty(searchCriteria.DomainName))
            {
                // In case the search text contains the FQDN, we don't need to allow it
                if (searchCriteria.DomainName.Contains(".") || searchCriteria.DomainName.Contains(" "))
                {
                    throw new ApplicationException("The specified domain name is invalid.");
                }
            }
        }

        /// <summary>
        /// Name is built from the NetBIOS domain passed in, not from the entry's own path.
        /// </summary>
        private static ADAccount GetADAccount(SearchResult searchResult, string domainNetBiosName)
        {
            return new ADAccount
            {
                ADsPath = searchResult.Path,

                // SID
                SID = ADHelper.GetSID(searchResult).ToString(),
                
                // SamAccountName
                Name = string.Format(@"{0}\{1}", domainNetBiosName, ADHelper.GetSAMAccountName(searchResult)),

                // DisplayName
                DisplayName = ADHelper.GetDisplayName(searchResult),

                // Email
                Email = ADHelper.GetEmail(searchResult),

                IsGroup = ADHelper.IsGroup(searchResult)
            };

        }


        /// <summary>
        /// Resolves a given user/group name into its account information.
        /// </summary>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        public static ADAccountSearchResult ResolveADAccount(ADAccountSearchCriteria searchCriteria)
        {
            /* Step 1: Validate the search criteria */
            try
            {
                // Any validation failure, including null criteria, yields null rather than an
                // exception.
                ValidateSearchCriteria(searchCriteria);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Search criteria is not valid. Error: " + ex.Message);
                return null;
            }


            /* Step 2: Perform the search */
            ADAccountSearchResult result = null;
            // Search errors are logged and leave the result null, so callers must handle null.
            try
            {
                string[] additionalProperties = new string[]
                                                    {
                                                        ADHelper.Prop_DistinguishedName,
                                                        ADHelper.Prop_SAMAccountName,
                                                        ADHelper.Prop_DisplayName,                                                       
                                                        ADHelper.Prop_ObjectSID,
                                                        ADHelper.Prop_Mail,
                                                        ADHelper.Prop_ObjectClass
                                                    };

                Logger.Instance.Verbose("Resolving user/group members with search text: {0} and domain: {1}",
                    searchCriteria.SearchText, searchCriteria.DomainName == null ? "CURRENT DOMAIN" : searchCriteria.DomainName);

                string domainNetBiosName = searchCriteria.DomainName;
                List<ADAccount> ADAccounts = new List<ADAccount>();
                bool moreRecordsAvailable = false;
                // The helper reports through this callback whether more entries exist beyond the
                // limit.
                Action<bool> resultReportAction = (x) => moreRecordsAvailable = x;
                foreach (SearchResult searchResult in ADHelper.ResolveUserAndGroup(searchCriteria.SearchText,
                    searchCriteria.DomainName, additionalProperties, resultReportAction, searchCriteria.SearchLimit, searchCriteria.ResolveUsersOnly, searchCriteria.ExpandGroups, searchCriteria.NameSearchCriteria))
                {
                    // The current domain's NetBIOS name is looked up once, on the first result,
                    // and reused for the rest.
                    if (domainNetBiosName == null)
                    {
                        string currentDomainName = Domain.GetCurrentDomain().Name;
                        domainNetBiosName = ADHelper.GetDomainNetBiosName(currentDomainName);
                    }

                    ADAccounts.Add(GetADAccount(searchResult, domainNetBiosName));
                }

                result = new ADAccountSearchResult
                {
                    MoreRecordsAvailable = moreRecordsAvailable,
                    ADAccounts = ADAccounts
                };

                Logger.Instance.Verbose("Found {0} users/groups. More records available: {1}", ADAccounts.Count(), moreRecordsAvailable.ToString());
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e, "Error while resolving users/group members with with search text: {0} and domain: {1}",
                    searchCriteria.SearchText, searchCriteria.DomainName == null ? "CURRENT DOMAIN" : searchCriteria.DomainName);
            }

            return result;
        }

        /// <summary>
        /// Searches AD and returns account names matching a particular search criteria.
        /// </summary>
        /// <param name="searchCriteria"></param>
        /// <returns></returns>
        public static IEnumerable<string> SearchADAccounts(ADAccountSearchCriteria searchCriteria)
        {
            // Unlike the resolver, an argument error here is rethrown as ArgumentException; other
            // validation errors return an empty list.
            List<string> names = new List<string>();

            /* Step 1: Validate the search criteria */
            try
            {
                ValidateSearchCriteria(searchCriteria);
            }
            catch (ArgumentException)
            {
                throw new ArgumentException("searchCriteria");
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Search criteria is not valid. Error: " + e.Message);
                return names;
            }


            /* Step 2: Search AD */
            try
            {
                string[] additionalProperties = new string[]
                                                    {
                                                        ADHelper.Prop_DisplayName,
                                                        ADHelper.Prop_SAMAccountName
                                                    };

                Logger.Instance.Verbose("Searching users/groups with search text: {0} and domain: {1}",
                    searchCriteria.SearchText, searchCriteria.DomainName == null ? "CURRENT DOMAIN" : searchCriteria.DomainName);

                // Results are capped at 50 regardless of the criteria's limit.
                foreach (SearchResult searchResult in ADHelper.SearchUsersAndGroups(
                    searchCriteria.SearchText, searchCriteria.DomainName, additionalProperties, 50))
                {
                    string name = ADHelper.GetDisplayName(searchResult);
                    // The domain prefix is added only when the caller named a domain.
                    if (searchCriteria.DomainName != null)
                    {
                        name = string.Format(@"{0}\{1}", searchCriteria.DomainName, name);
                    }

                    names.Add(name);
                }

                Logger.Instance.Verbose("Found {0} users/groups.", names.Count());
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e, "Error while searching users/groups with with search text: {0} and domain: {1}",
                    searchCriteria.SearchText, searchCriteria.DomainName == null ? "CURRENT DOMAIN" : searchCriteria.DomainName);
            }

            return names;
        }

        /// <summary>
        /// Gets user information from AD
        /// </summary>
        /// <param name="userNames">names of the users</param>
        /// <returns></returns>
        public static IEnumerable<UserResolutionInfo> GetUserInfoInternal(IEnumerable<string> userNames, ADHelper.NameSearchCriteria nameSearchCriteria)
        {
            // Resolves each name with a limit of one, users only; errors are logged and whatever
            // was collected so far is returned.
            List<UserResolutionInfo> userInfos = new List<UserResolutionInfo>();
            try
            {
                // The exceptions thrown in this method are caught below, so an empty or all-blank
                // input gives an empty list.
                if (userNames == null || userNames.Count() == 0)
                {
                    throw new ArgumentException("User names are not specified.", "userNames");
                }

                Logger.Instance.Verbose("Getting information for {0} users from AD", userNames.Count());
                // Resolve the users
                int numUsersResolved = 0;

                foreach (string userName in userNames)
                {
                    if (!String.IsNullOrWhiteSpace(userName))
                    {
                        numUsersResolved++;
                        ADAccountSearchCriteria searchCriteria = new ADAccountSearchCriteria
                        {
                            SearchText = userName,
                            SearchLimit = 1,
                            ResolveUsersOnly = true,
                            ExpandGroups = false,
                            NameSearchCriteria = nameSearchCriteria
                        };

                        var account = ResolveADAccount(searchCriteria);
                        if (account == null)
                        {
                            continue;
                        }

                        // A name matching more than one account is skipped, so only unambiguous
                        // names appear in the output.
                        if (account.MoreRecordsAvailable)
                        {
                            Logger.Instance.Verbose("Skipping user: {0}. Multiple users with the same name resolved.", userName);
                        }
                        else if (account.ADAccounts.Count == 1)
                        {
                            userInfos.Add(new UserResolutionInfo { SearchText = userName, UserInfo = account.ADAccounts[0] });
                        }
                    }
                }

                if (numUsersResolved == 0)
                {
                    throw new ArgumentException("User names are invalid.", "userNames");
                }

                Logger.Instance.Verbose("Fetched information for {0} users", userInfos.Count());
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ex, "Error while getting user information from AD.");
            }

            return userInfos;
        }

        /// <summary>
        /// Returns null for a blank name, and an empty user object when nothing resolves.
        /// </summary>
        public static Alvovio.AM.Business.UserInfo GetAssetOwnerDetails(string ownerName)
        {
            Logger.Instance.Verbose("Fetching Asset Owner Detail for {0}", ownerName);
            if (String.IsNullOrWhiteSpace(ownerName))
            {
                return null;
            }
            IEnumerable<string> userNames = new List<string>() { ownerName };

            IEnumerable<UserResolutionInfo> userResInfos = GetUserInfoInternal(userNames, ADHelper.NameSearchCriteria.SearchByDisplayNameAndThenName);

            Alvovio.AM.Business.UserInfo solrUserInfo = new Alvovio.AM.Business.UserInfo();

            // At most one entry is expected; if several came back, the last would win.
            foreach (UserResolutionInfo userRessInfo in userResInfos)
            {

                solrUserInfo.Name = userRessInfo.UserInfo.Name.Replace("\\", "\\\\"); // for sidsplitter class names are split using "\\" but name contains 'domain\i'
                solrUserInfo.SID = userRessInfo.UserInfo.SID;
                solrUserInfo.Email = (String.IsNullOrWhiteSpace(userRessInfo.UserInfo.Email) ? string.Empty : userRessInfo.UserInfo.Email);
                solrUserInfo.Comments = "NA";
                solrUserInfo.DisplayName = (String.IsNullOrWhiteSpace(userRessInfo.UserInfo.DisplayName) ? string.Empty : userRessInfo.UserInfo.DisplayName);
                solrUserInfo.Enabled = true;
                solrUserInfo.Path = (String.IsNullOrWhiteSpace(userRessInfo.UserInfo.ADsPath) ? string.Empty : userRessInfo.UserInfo.ADsPath);
                solrUserInfo.UserInfoType = UserInfoType.User;
                // Fixed level and type for owners resolved from the directory.
                solrUserInfo.UserLevel = 3;
            }

            return solrUserInfo;
        }

        /// <summary>
        /// A blank name counts as existing, which is the opposite of the SID check below.
        /// </summary>
        public static bool IsUserExists(string userName)
        {
            Logger.Instance.Verbose("Fetching User Detail for {0}", userName);
            if (String.IsNullOrWhiteSpace(userName))
            {
                return true;
            }
            IEnumerable<string> userNames = new List<string>() { userName };

            IEnumerable<UserResolutionInfo> userResInfos = GetUserInfoInternal(userNames, ADHelper.NameSearchCriteria.SearchByDisplayNameAndThenName);

            if (userResInfos.Count() > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the SID parses and translates to an account name; any failure is logged
        /// and gives false.
        /// </summary>
        public static bool IsUserExistsOnSID(string strUserSID)
        {
            if (String.IsNullOrWhiteSpace(strUserSID))
            {
                return false;
            }
           
            try
            {
                // .NET perfroms the following before deciding whether the SID is valid or not.
                // If the size of the binaryForm parameter is not zero, if binaryForm does not correspond to a valid revision number or subauthority count, or if the authority part of binaryForm does not refer to a well known SID authority.
                // In other words, you can create weird SIDs that will work but when you tried to translate them to NT account names, you'll get a failure
                SecurityIdentifier securityIdentifier = new SecurityIdentifier(strUserSID.Trim());
                // Translating is the real existence check, since a well formed SID can still
                // belong to no account.
                securityIdentifier.Translate(typeof(NTAccount));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex, "Error while validating user sid '{0}'", strUserSID);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Models the data structure for holding AD account search criteria.
    /// </summary>
    [DataContract]
    public class ADAccountSearchCriteria
    {
        /// <summary>
        /// Defaults: groups expanded, users and groups both resolved, up to 50 results.
        /// </summary>
        public ADAccountSearchCriteria()
        {
            ResolveUsersOnly = false;
            ExpandGroups = true;
            SearchLimit = 50;
            NameSearchCriteria = ADHelper.NameSearchCriteria.SearchByDisplayNameAndThenName;
        }

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        [DataMember(Name = "text")]
        public string SearchText { get; set; }

        /// <summary>
        /// Gets or sets a boolean value indicating whether to expand groups or not.
        /// </summary>
        [DataMember(Name = "expandGroups")]
        public bool ExpandGroups { get; set; }

        /// <summary>
        /// Gets or sets a boolean value indicating whether to resolve users only.
        /// </summary>
        [DataMember(Name = "resolveUsersOnly")]
        public bool ResolveUsersOnly { get; set; }

        /// <summary>
        /// Gets or sets how to search the name
        /// </summary>
        [DataMember(Name = "nameSearchCriteria")]
        public ADHelper.NameSearchCriteria NameSearchCriteria { get; set; }

        /// <summary>
        /// Gets or sets the search limit.
        /// If not specified, a value of 50 would be assumed.
        /// </summary>
        [DataMember(Name = "limit")]
        public int SearchLimit { get; set; }

        /// <summary>
        /// DomainName specifies the name of the domain to search.
        /// Pre-Windows 2000 name is used.
        /// If the search should be limited to the current domain, specify NULL.
        /// If a cross domain search needs to be performed, specify the domain name.
        /// </summary>
        public string DomainName { get; set; }
    }

    /// <summary>
    /// MoreRecordsAvailable is true when the search limit cut off further matches; ADAccounts is
    /// left null until set.
    /// </summary>
    public class ADAccountSearchResult
    {
        public ADAccountSearchResult()
        {
            this.MoreRecordsAvailable = false;
        }

        public bool MoreRecordsAvailable { get; set; }
        public List<ADAccount> ADAccounts { get; set; }
    }
}
