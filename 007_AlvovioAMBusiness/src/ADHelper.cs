/*
 * Queries Active Directory over LDAP for users and groups, and reads common attributes from the
 * results. Each public search binds at the domain's default naming context and fills one of the
 * static filter templates with an escaped name. It then streams the results through
 * SearchDirectory. These are iterator methods, so nothing is queried until the caller enumerates,
 * and the bound DirectoryEntry stays open until enumeration ends. A group found by a search can be
 * replaced by its members, which GetGroupMembers gathers through repeated memberOf queries while
 * tracking names it has already visited. The Get* accessors read the first value of an attribute,
 * so that attribute must be in the search's property list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using System.Security.Principal;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Holds only static members and shared constant strings, with no per-instance state.
    /// </summary>
    public class ADHelper
    {
        #region "Private Member Variables"

        /// <summary>
        /// ANR template: {0} goes through ambiguous name resolution across AD's ANR attribute set.
        /// Computers are excluded, as are objects whose userAccountControl has bit 2 set (disabled
        /// accounts), using the bitwise-AND matching rule.
        /// </summary>
        static readonly string _userGrpANRFilter = "(&(!(objectClass=computer)) (|(objectClass=user)(objectClass=group)) (!(userAccountControl:1.2.840.113556.1.4.803:=2)) (anr={0}) )";
        /// <summary>
        /// Exact-name template for users and groups. It matches displayName, or matches
        /// sAMAccountName only for objects with no displayName at all, so an object that has a
        /// display name is not found here by its account name.
        /// </summary>
        static readonly string _userGrpResolutionFilter = "(&(!(objectClass=computer)) (|(objectClass=user)(objectClass=group)) (!(userAccountControl:1.2.840.113556.1.4.803:=2)) (| (displayname={0}) (&(!(displayname=*))(sAMAccountName={0})) ))";
        /// <summary>
        /// Same displayName-then-account-name matching as the template above, but limited to user
        /// objects.
        /// </summary>
        static readonly string _userResolutionFilter = "(&(!(objectClass=computer)) (objectClass=user) (!(userAccountControl:1.2.840.113556.1.4.803:=2)) (| (displayname={0}) (&(!(displayname=*))(sAMAccountName={0})) ))";
        /// <summary>
        /// Users matched by sAMAccountName only, ignoring displayName.
        /// </summary>
        static readonly string _userResolutionbyNameFilter = "(&(!(objectClass=computer)) (objectClass=user) (!(userAccountControl:1.2.840.113556.1.4.803:=2)) (sAMAccountName={0}) )";
        /// <summary>
        /// Users matched by displayName only. Objects without a display name never match.
        /// </summary>
        static readonly string _userResolutionbyDisplayNameFilter = "(&(!(objectClass=computer)) (objectClass=user) (!(userAccountControl:1.2.840.113556.1.4.803:=2)) (displayname={0}) )";

        /// <summary>
        /// Direct-member template: memberOf={0} takes a group DN and returns only immediate
        /// members, so nested groups need further queries.
        /// </summary>
        static readonly string _grpMembersFilter = "(& (!(objectClass=computer)) (|(objectClass=user)(objectClass=group)) (!(userAccountControl:1.2.840.113556.1.4.803:=2)) (memberOf={0}) )";

        /// <summary>
        /// Attribute names used both in PropertiesToLoad lists and as keys into
        /// SearchResult.Properties. An accessor reading one of them needs that attribute to have
        /// been loaded.
        /// </summary>
        public static readonly string Prop_DistinguishedName = "distinguishedName";
        public static readonly string Prop_SAMAccountName = "sAMAccountName";
        public static readonly string Prop_ObjectSID = "objectSid";
        public static readonly string Prop_ObjectClass = "objectClass";
        public static readonly string Prop_Mail = "mail";
        public static readonly string Prop_DisplayName = "displayName";

        #endregion "Private Member Variables"

        /// <summary>
        /// Selects the user filter in ResolveUserAndGroup when resolveUsersOnly is true; it has no
        /// effect otherwise.
        /// </summary>
        public enum NameSearchCriteria
        {
            /// <summary>
            /// Default: displayName, falling back to sAMAccountName only for objects that lack a
            /// display name.
            /// </summary>
            SearchByDisplayNameAndThenName,
            SearchByDisplayName,
            SearchByName
        }

        #region "Public Methods"

        /// <summary>
        /// Runs one paged search and yields the results lazily. A non-zero pageSize turns on
        /// paging, so the total count is not capped by the server's per-page limit, and a sizeLimit
        /// of 0 sets no client cap. The searcher and the result collection are disposed only when
        /// enumeration finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<SearchResult> SearchDirectory(
            DirectoryEntry searchRoot,
            string ldapFilter,
            string[] propertiesToLoad,
            int sizeLimit = 0,
            int pageSize = 1000)
        {
            using (DirectorySearcher ds = new DirectorySearcher(searchRoot))
            {
                ds.PageSize = pageSize;
                ds.SizeLimit = sizeLimit;
                ds.Filter = ldapFilter;
                // Only these attributes come back. Accessors that index [0], such as
                // GetDistinguishedName, fail on a result that lacks the attribute.
                ds.PropertiesToLoad.AddRange(propertiesToLoad);

                using (SearchResultCollection workItemSearchResults = ds.FindAll())
                {
                    foreach (SearchResult result in workItemSearchResults)
                        yield return result;
                }
            }
        }

        /// <summary>
        /// Free-text lookup of users and groups through ANR. Matched groups are returned as they
        /// are, not expanded. A null domainName targets the current domain.
        /// </summary>
        public static IEnumerable<SearchResult> SearchUsersAndGroups(
            string searchText,
            string domainName,
            string[] propertiesToLoad,
            int sizeLimit = 0)
        {
            // Binding at the default naming context scopes the search to the whole domain
            // partition.
            string rootPath = "LDAP://" + GetDefaultNamingContent(domainName);

            using (DirectoryEntry searchRoot = new DirectoryEntry(rootPath))
            {
                string filter = String.Format(_userGrpANRFilter, LdapFilterHelper.EscapeLdapFilterValue(searchText));
                IEnumerable<SearchResult> searchResult = SearchDirectory(searchRoot, filter, propertiesToLoad, sizeLimit);
                // Yielding inside the using block keeps searchRoot bound until the caller stops
                // enumerating.
                foreach (SearchResult result in searchResult)
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Resolves a name by exact displayName or sAMAccountName and yields users, replacing each
        /// matched group with its members expanded recursively. Visited lists are fresh for each
        /// group, so a user reached through two matched groups, or matched directly as well, can
        /// appear more than once.
        /// </summary>
        public static IEnumerable<SearchResult> GetUsersFromGroup(string userOrGroupName, string domainName)
        {
            string filter = String.Format(_userGrpResolutionFilter, LdapFilterHelper.EscapeLdapFilterValue(userOrGroupName));
            string rootPath = "LDAP://" + GetDefaultNamingContent(domainName);

            using (DirectoryEntry searchRoot = new DirectoryEntry(rootPath))
            {
                // This fixed set covers every accessor in this class, so any of them can be used
                // on the yielded results.
                string[] propertiesToFetch = new string[] { 
                        Prop_DistinguishedName,
                        Prop_SAMAccountName,
                        Prop_DisplayName,
                        Prop_ObjectSID,
                        Prop_Mail,
                        Prop_ObjectClass
                    };

                IEnumerable<SearchResult> searchResults = SearchDirectory(searchRoot, filter, propertiesToFetch);

                foreach (SearchResult result in searchResults)
                {
                    if (IsGroup(result))
                    {
                        string groupDn = GetDistinguishedName(result);
                        // Member searches reuse the same root, so only members under this domain's
                        // naming context are returned.
                        foreach (SearchResult groupMember in GetGroupMembers(searchRoot, groupDn, true))
                        {
                            yield return groupMember;
                        }
                    }
                    else
                    {
                        yield return result;
                    }
                }
            }
        }
        
        /// <summary>
        /// Resolves an exact name to users, and optionally groups, with an optional cap. With
        /// resolveUsersOnly, userNameSearchCriteria picks a user-only filter and group expansion is
        /// turned off. Otherwise each group is yielded as is or expanded, depending on
        /// expandGroups. moreRecordsAvailable is invoked, with true, only when the cap is exceeded.
        /// </summary>
        public static IEnumerable<SearchResult> ResolveUserAndGroup(
            string userOrGroupName,
            string domainName,
            string[] propertiesToLoad,
            Action<bool> moreRecordsAvailable,
            int sizeLimit = 0,
            bool resolveUsersOnly = false,
            bool expandGroups = true,
            NameSearchCriteria userNameSearchCriteria = NameSearchCriteria.SearchByDisplayNameAndThenName)
        {
            string filter;
            if (resolveUsersOnly)
            {
                if (userNameSearchCriteria == NameSearchCriteria.SearchByName)
                {
                    filter = _userResolutionbyNameFilter;
                }
                else if (userNameSearchCriteria == NameSearchCriteria.SearchByDisplayName)
                {
                    filter = _userResolutionbyDisplayNameFilter;
                }
                else
                {
                    filter = _userResolutionFilter;
                }
                // The user templates require objectClass=user, so no groups are expected and
                // expansion is not needed.
                expandGroups = false;
            }
            else
            {
                filter = _userGrpResolutionFilter;
            }

            // Each template puts {0} wherever the name appears, so this one format call fills
            // every occurrence with the escaped value.
            filter = string.Format(filter, LdapFilterHelper.EscapeLdapFilterValue(userOrGroupName));

            string rootPath = "LDAP://" + GetDefaultNamingContent(domainName);

            using (DirectoryEntry searchRoot = new DirectoryEntry(rootPath))
            {
                Int32 recordsFound = 0;

                Int32 recordsToFetch = 0;

                // Fetching one record past the limit lets the loop detect that more exist without
                // a second query. Example: sizeLimit 10 asks for 11. When the 11th arrives,
                // recordsFound is already 10, so the callback fires and the loop stops. With
                // sizeLimit 0, recordsToFetch stays 0, meaning no cap.
                if (sizeLimit != 0)
                {
                    recordsToFetch = sizeLimit + 1;
                }

                IEnumerable<SearchResult> searchResults = SearchDirectory(
                        searchRoot,
                        filter,
                        propertiesToLoad,
                        recordsToFetch);

                // Breaking out of this loop disposes the inner searcher and its results, because
                // SearchDirectory is an iterator.
                foreach (SearchResult result in searchResults)
                {
                    //Inform the user if more records available
                    if (sizeLimit != 0 && recordsFound == sizeLimit)
                    {
                        moreRecordsAvailable(true);
                        break;
                    }

                    if (IsGroup(result))
                    {
                        //Skip the group if only users are wanted
                        if (resolveUsersOnly) { continue; }

                        if (!expandGroups)
                        {
                            yield return result;
                        }
                        else
                        {
                            string groupDn = GetDistinguishedName(result);
                            foreach (SearchResult groupMember in GetGroupMembers(searchRoot, groupDn, true))
                            {
                                yield return groupMember;
                            }
                        }
                    }
                    else
                    {
                        yield return result;
                    }

                    // Counts top-level results only: an expanded group counts as one, however many
                    // members it yielded.
                    recordsFound++;
                }
            }
        }

        /// <summary>
        /// Recursive mode starts empty visited lists for this call, follows nested groups and
        /// yields only users. Non-recursive mode runs one query and yields the direct members,
        /// groups included.
        /// </summary>
        public static IEnumerable<SearchResult> GetGroupMembers(DirectoryEntry searchRoot, string groupDn, bool recursive)
        {
            if (recursive)
            {
                List<string> searchedGroups = new List<string>();
                List<string> searchedUsers = new List<string>();
                return GetGroupMembers(searchRoot, groupDn, searchedGroups, searchedUsers);
            }
            return GetGroupMembers(searchRoot, groupDn);
        }

        /// <summary>
        /// Reads defaultNamingContext from RootDSE, which is the domain's distinguished name and
        /// serves as the search base. With no domainName it binds serverless to the current domain;
        /// otherwise it queries the named domain or server.
        /// </summary>
        public static string GetDefaultNamingContent(string domainName = null)
        {
            string rootDSEPath = domainName == null ? "LDAP://RootDSE" : String.Format("LDAP://{0}/RootDSE", domainName);

            using (DirectoryEntry rootDSE = new DirectoryEntry(rootDSEPath))
            {
                string defaultNamingContent = rootDSE.Properties["defaultNamingContext"][0].ToString();
                return defaultNamingContent;
            }
        }

        /// <summary>
        /// Scans the children of the Partitions container in the Configuration partition for the
        /// entry whose nCName equals the domain DN, comparing case-insensitively. It returns that
        /// entry's NetBIOSName, or null when none matches.
        /// </summary>
        public static string GetDomainNetBiosName(string domainName)
        {
            string netBiosName = null;
            string ldapDomainName = GetDefaultNamingContent(domainName);
            string partitionStoreRootPath = "LDAP://CN=Partitions,CN=Configuration," + ldapDomainName;

            using (DirectoryEntry partitionStore = new DirectoryEntry(partitionStoreRootPath))
            {
                foreach (DirectoryEntry domain in partitionStore.Children)
                {
                    if (domain.Properties["nCName"][0].ToString().Equals(ldapDomainName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        netBiosName = (string)domain.Properties["NetBIOSName"][0];
                        break;
                    }
                }
            }

            return netBiosName;
        }

        /// <summary>
        /// Indexes the first value directly, so distinguishedName must have been loaded for this
        /// result.
        /// </summary>
        public static string GetDistinguishedName(SearchResult searchResult)
        {
            validateSearchResult(searchResult);
            return searchResult.Properties[Prop_DistinguishedName][0].ToString();
        }

        /// <summary>
        /// This function gets the name to display to an user.
        /// If the object does not have a displayName, we use SAMAccountName.
        /// </summary>
        /// <param name="searchResult"></param>
        /// <returns></returns>
        public static string GetDisplayName(SearchResult searchResult)
        {
            validateSearchResult(searchResult);
            
            string displayname = null;

            // A missing displayName is tolerated here, but the fallback then requires
            // sAMAccountName to have been loaded.
            ResultPropertyValueCollection properties = searchResult.Properties[Prop_DisplayName];

            if (properties != null && properties.Count > 0)
            {
                displayname = properties[0].ToString();
            }
            else
            {
                displayname = GetSAMAccountName(searchResult);
            }

            return displayname;
        }

        public static string GetSAMAccountName(SearchResult searchResult)
        {
            validateSearchResult(searchResult);
            return searchResult.Properties[Prop_SAMAccountName][0].ToString();
        }

        public static SecurityIdentifier GetSID(SearchResult searchResult)
        {
            validateSearchResult(searchResult);
            // objectSid arrives as a byte array in binary SID form and is parsed from offset 0.
            return new SecurityIdentifier(searchResult.Properties[Prop_ObjectSID][0] as Byte[], 0);
        }

        /// <summary>
        /// Returns null, rather than failing, when mail is absent or was not loaded.
        /// </summary>
        public static string GetEmail(SearchResult searchResult)
        {
            validateSearchResult(searchResult);

            string email = null;

            ResultPropertyValueCollection properties = searchResult.Properties[Prop_Mail];

            if (properties != null && properties.Count > 0)
            {
                email = properties[0].ToString();
            }

            return email;
        }

        /// <summary>
        /// objectClass is multi-valued (for example top and group), so the code tests whether
        /// "group" is among the values rather than comparing for equality.
        /// </summary>
        public static Boolean IsGroup(SearchResult searchResult)
        {
            validateSearchResult(searchResult);

            if (!searchResult.Properties[Prop_ObjectClass].Contains("group"))
            {
                return false;
            }

            return true;
        }
        #endregion "Public Methods"
        
        #region "Private Methods"

        /// <summary>
        /// Shared null guard for the accessors: it logs the message, then throws a plain Exception.
        /// </summary>
        private static void validateSearchResult(SearchResult searchResult)
        {
            if (searchResult == null)
            {
                string errMsg = "Parameter received is null";
                Logger.Instance.Error(errMsg);
                throw new Exception(errMsg);
            }
        }

        private static IEnumerable<SearchResult> GetGroupMembers(DirectoryEntry searchRoot, string groupDn)
        {
            // The DN is escaped before insertion because distinguished names can contain
            // backslashes or parentheses.
            string filter = string.Format(_grpMembersFilter, LdapFilterHelper.EscapeLdapFilterValue(groupDn));
            string[] propertiesToFetch = new string[] { 
                        Prop_DistinguishedName,
                        Prop_SAMAccountName,
                        Prop_DisplayName,
                        Prop_ObjectSID,
                        Prop_ObjectClass,
                        Prop_Mail
                    };

            return SearchDirectory(searchRoot, filter, propertiesToFetch);
        }

        /// <summary>
        /// Expands groups depth-first, keyed by upper-cased sAMAccountName so that case variants
        /// count once. searchedGroups ends recursion when groups contain each other, and
        /// searchedUsers keeps a user reached through two subgroups from being yielded twice. Both
        /// lists are shared across the whole recursion, and Contains scans them linearly.
        /// </summary>
        private static IEnumerable<SearchResult> GetGroupMembers(
                    DirectoryEntry searchRoot,
                    string groupDn,
                    List<string> searchedGroups,
                    List<string> searchedUsers)
        {
            foreach (SearchResult member in GetGroupMembers(searchRoot, groupDn))
            {
                // Every member needs sAMAccountName. The member query loads it.
                string memberName = GetSAMAccountName(member).ToUpperInvariant();

                if (IsGroup(member))
                {
                    if (!searchedGroups.Contains(memberName))
                    {
                        searchedGroups.Add(memberName);

                        string subGroupDn = GetDistinguishedName(member);
                        foreach (SearchResult subGroupMember in GetGroupMembers(searchRoot, subGroupDn, searchedGroups, searchedUsers))
                        {
                            yield return subGroupMember;
                        }
                    }
                }
                else if (!searchedUsers.Contains(memberName))
                {
                    searchedUsers.Add(memberName);
                    yield return member;
                }
            }
        }
        #endregion "Private Methods"
    }
}
