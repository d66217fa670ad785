/*
 * Wraps a user service connection and a directory search to check, create and resolve user
 * accounts. Account names may be stored bare, as domain\name, or with a display suffix, as
 * "domain\name (first last)". For that reason, existence and GUID lookups try the name as given,
 * then the text before "(", then the name with a suffix built from the directory. The constructor
 * opens and authorizes the service, and Dispose releases it. SIDs come from a membership helper
 * given the name up to its first space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Common;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using RAMServices.Definitions;
using Alvovio.AM.Util;
using System.DirectoryServices;

namespace RAM.IntegrationServices.Buisness
{
    public class RAMUserBizObject
    {
        private IUserService _userObj;

        public RAMUserBizObject()
        {
            _userObj = GetUserService();
        }

        /// <summary>
        /// Requests a token, passing an empty string. On failure it logs the reason and throws
        /// FaultException&lt;AccessDenied&gt; carrying the resource message. Every exception is
        /// logged and rethrown. Because this method is public, it can also hand out new authorized
        /// connections separate from _userObj.
        /// </summary>
        public IUserService GetUserService()
        {
            try
            {
                RAMServices.users userService = new RAMServices.users();

                // This will throw an exception if the requestor is not allowed.
                SecureRAMServiceToken serviceToken = userService.RequestToken(String.Empty);
                if (!serviceToken.IsSuccessful)
                {
                    Logger.Instance.Verbose(string.Format("GetUserService: userService: Access is denied because: {0}", serviceToken.ErrorMessage));
                    throw new FaultException<AccessDenied>(new AccessDenied() { Message = Resource.AccessDenied }, Resource.AccessDenied);
                }

                return userService;
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMUserBizObject - GetUserService: Exception - {0}", exp));
                throw;
            }
        }

        /// <summary>
        /// Errors while releasing the connection are logged and swallowed, so Dispose does not
        /// throw.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Closing User object
                if (_userObj != null)
                {
                    _userObj.Dispose();
                }
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMUserBizObject - Dispose: Exception - {0}", exp));
            }
        }

        private string GetSAMAccountWithDisplay( string SAMName)
        {
            string SAMNameWithDisplay = SAMName;
            if (!SAMName.Contains("("))
            {
                string[] domainAndSAM = SAMName.Split('\\');
                if (domainAndSAM.Length == 2)
                {
                    DirectoryEntry entry = new DirectoryEntry();
                    DirectorySearcher mySearcher = new DirectorySearcher();
                    mySearcher.SearchRoot = entry;
                    mySearcher.Filter = "sAMAccountName=" + LdapFilterHelper.EscapeLdapFilterValue(domainAndSAM[1]);
                    mySearcher.PropertiesToLoad.Add("givenName");
                    mySearcher.PropertiesToLoad.Add("SN");
                    SearchResult result = mySearcher.FindOne();
                    if (result != null)
                    {
                        String displayName = "";
                        string firstName = "";
                        // Indexing a missing attribute throws; the empty catch leaves that part as
                        // "", so one absent name still lets the other form the display.
                        try
                        {
                            firstName = result.Properties["givenName"][0].ToString().ToLower();
                        }
                        catch (Exception)
                        {
                        }
                        string lastname = "";
                        try
                        {
                            lastname = result.Properties["SN"][0].ToString().ToLower();
                        }
                        catch (Exception)
                        {
                        }

                        // Both parts are lowercased; when one is empty only the other is used, so
                        // no stray space appears.
                        if (firstName == "")
                        {
                            displayName = lastname;
                        }
                        else if (lastname == "")
                        {
                            displayName = firstName;
                        }
                        else
                        {
                            displayName = firstName + " " + lastname;
                        }

                        if (displayName != "")
                        {
                            SAMNameWithDisplay = SAMNameWithDisplay + " (" + displayName + ")";
                        }
                        else
                        {
                            SAMNameWithDisplay = SAMName;
                        }
                    }
                }
            }
            return SAMNameWithDisplay;
        }

        public bool IsUserExists(string SAMAccountName)
        {
            bool isuserexists = false;
            try
            {
                bool[] usersExist = _userObj.UsersExists(new string[] { SAMAccountName });

                if (usersExist.Length > 0)
                {
                    isuserexists = usersExist[0];
                }
                if (!isuserexists && SAMAccountName.Contains("("))
                {
                    String[] split = SAMAccountName.Split('(');
                    if (split.Length == 2)
                    {
                        usersExist = _userObj.UsersExists(new string[] { split[0] });
                        if (usersExist.Length > 0)
                        {
                            isuserexists = usersExist[0];
                        }
                        else
                        {
                            Logger.Instance.Verbose(string.Format("RAMUserBizObject - IsUserExists: Access may be denied."));
                        }
                    }
                }

                // For a bare domain\name this form carries the directory display suffix, matching
                // the usernames AddUSer stores.
                if (!isuserexists)
                {
                    String newSAMAccountName = GetSAMAccountWithDisplay(SAMAccountName);
                    usersExist = _userObj.UsersExists(new string[] { newSAMAccountName });
                    if (usersExist.Length > 0)
                    {
                        isuserexists = usersExist[0];
                    }
                    else
                    {
                        Logger.Instance.Verbose(string.Format("RAMUserBizObject - IsUserExists: Access may be denied."));
                    }
                }
                
                Logger.Instance.Verbose(string.Format("RAMUserBizObject - IsUserExists: {0}", isuserexists.ToString()));
                return isuserexists;
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMUserBizObject - IsUserExists: Exception - {0}", exp));
                throw;
            }
        }

        public string GetUSerSID(string samAccountName)
        {
            try
            {
                string[] samAccountNameArray = samAccountName.Split(' ');  // the format of samAccName is Name (Display Name).
                string name = samAccountNameArray[0]; //trimming the display name.
                RAM.ADHelper.ADMembership adMembership = new RAM.ADHelper.ADMembership();
                return adMembership.GetSid(name);
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMUserBizObject - GetUSerSID: Exception - {0}", exp));
                throw;
            }
        }

        /// <summary>
        /// Null or empty names return false without a lookup. Otherwise the name is valid when the
        /// helper returns a non-empty SID. Lookup exceptions are rethrown, not turned into false.
        /// </summary>
        public bool IsSAMAccountValid(string samAccountName)
        {
            bool isSamValid = false;
            try
            {
                if (!String.IsNullOrEmpty(samAccountName))
                {
                    string sid = GetUSerSID(samAccountName);

                    isSamValid = !string.IsNullOrEmpty(sid);
                }

                return isSamValid;
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMUserBizObject - IsSAMAccountValid: Exception - {0}", exp));
                throw;
            }
        }

        public void UpdateUserAccountWithDisplayName(ADAccountInfo accountInfo)
        {
            // Get UserAccount with SAM AccName
            UserAccountType userAccount = _userObj.GetUserAccountByUserName(accountInfo.SAMAccountName);

            // Update User Name with Display in UserAccount
            if (userAccount.Username != null)
            {
                // The display form is rebuilt from accountInfo.SAMAccountName, not from the stored
                // username; a name that already contains "(" is written back unchanged.
                userAccount.Username = GetSAMAccountWithDisplay(accountInfo.SAMAccountName);
                _userObj.UpdateUserAccount(userAccount);
                Guid userGuid = GetExistingUserGUID(userAccount.Username);
            }
        }
        /// <summary>
        /// A new account gets the display-form username, a SID resolved from the bare name,
        /// end-user level and an empty profile. The GUID is then looked up by the bare name, and
        /// GetExistingUserGUID falls back to the display form used at creation. Exceptions are
        /// logged and rethrown.
        /// </summary>
        public Guid AddUSer(ADAccountInfo accountInfo)
        {
            try
            {
                UserAccountType userAccount = new UserAccountType();
                String SAMNameWithDisplay = GetSAMAccountWithDisplay(accountInfo.SAMAccountName);
                userAccount.Username = SAMNameWithDisplay;
                userAccount.IsGroup = accountInfo.IsGroup;
                userAccount.EmailAddress = accountInfo.EmailAddress;
                userAccount.UserSID = GetUSerSID(accountInfo.SAMAccountName);
                userAccount.UserLevel = UserPermissions.End;
                ProfileType profile = new ProfileType();
                _userObj.CreateUserAccount2(userAccount, profile);
                Guid userGuid = GetExistingUserGUID(accountInfo.SAMAccountName);
                return userGuid;
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMUserBizObject - AddUSer: Exception - {0}", exp));
                throw;
            }
        }

        /// <summary>
        /// Expands a group through the membership helper and adds each member with AddUSer. A
        /// failing member is logged and skipped, so later members are still tried. Outer failures
        /// are also only logged, so this method does not throw.
        /// </summary>
        public void AddGroupUsers(string groupAccountName)
        {
            try
            {
                List<UserAccountType> groupUsers = new List<UserAccountType>();
                ADHelper.ADGroupMembership adGroupMembership = new ADHelper.ADGroupMembership();
                adGroupMembership.GetGroupUsers(groupAccountName, groupUsers);

                foreach (UserAccountType accountType in groupUsers)
                {
                    try
                    {
                        ADAccountInfo accountInfo = new ADAccountInfo();
                        accountInfo.SAMAccountName = accountType.Username;
                        accountInfo.IsGroup = accountType.IsGroup;
                        accountInfo.EmailAddress = accountType.EmailAddress;
                        this.AddUSer(accountInfo);
                    }
                    catch (Exception exp)
                    {
                        Logger.Instance.Error(string.Format("RAMUserBizObject - AddGroupUsers: Exception in adding group user {0} - {1}", accountType.Username, exp));
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMUserBizObject - AddGroupUsers: Exception - {0}", exp));
            }
        }

        /// <summary>
        /// Tries the given name, then the text before a single "(", then the display form. It stops
        /// at the first account whose UserGUID is not Guid.Empty and returns the UserGUID from the
        /// last lookup made. Exceptions are logged and rethrown.
        /// </summary>
        public Guid GetExistingUserGUID(string samAccountName)
        {
            UserAccountType accountType = new UserAccountType();
            try
            {
                accountType.UserGUID = System.Guid.Empty;
                accountType = _userObj.GetUserAccountByUserName(samAccountName);
                if (accountType.UserGUID == System.Guid.Empty && samAccountName.Contains("("))
                {
                    String[] split = samAccountName.Split('(');
                    if (split.Length == 2)
                    {
                        accountType = _userObj.GetUserAccountByUserName(split[0]);
                    }
                }

                if (accountType.UserGUID == System.Guid.Empty)
                {
                    String newSAMAccountName = GetSAMAccountWithDisplay(samAccountName);
                    accountType = _userObj.GetUserAccountByUserName(newSAMAccountName);
                }

                return accountType.UserGUID;
            }
            catch (Exception exp)
            {
                Logger.Instance.Error(string.Format("RAMUserBizObject - GetExistingUserGUID: Exception - {0}", exp));
                throw;
            }
        }

        public UserAccountType GetUserAccount(Guid userGUID)
        {
            return _userObj.GetUserAccount(userGUID);
        }

        /// <summary>
        /// The returned username may carry a display suffix; SAMAccountValidater passes it on to
        /// GetUSerSID, which trims at the first space.
        /// </summary>
        public string GetUserName(Guid userGUID)
        {
            return GetUserAccount(userGUID).Username;
        }

        public int GetEmailAddressMaxLength()
        {
            int maxEmailLength = _userObj.GetEmailAddressMaxLength();
            Logger.Instance.Verbose(string.Format("RAMUserBizObject - GetEmailAddressMaxLength: maxEmailLength - {0}", maxEmailLength));

            return maxEmailLength;
        }
    }
}
