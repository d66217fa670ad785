using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Alvovio.AM.Util;
using RAMServices.Definitions;
using BusinessADHelper = Alvovio.AM.Business.ADHelper;

namespace RAM.ADHelper
{
    /// <summary>
    /// Active Directory look-ups of the integration services, made through the business layer's
    /// ADHelper. An account name is "DOMAIN\sam" or a bare SAM account name (the current domain).
    /// </summary>
    public class ADMembership
    {
        private const string SamAccountFilter = "(&(!(objectClass=computer))(|(objectClass=user)(objectClass=group))(sAMAccountName={0}))";

        /// <summary>The SID of the user or group whose SAM account name that is, as text; null when none is found.</summary>
        public string GetSid(string accountName)
        {
            string domain, sam;
            Split(accountName, out domain, out sam);
            using (DirectoryEntry searchRoot = new DirectoryEntry("LDAP://" + BusinessADHelper.GetDefaultNamingContent(domain)))
            {
                string filter = string.Format(SamAccountFilter, LdapFilterHelper.EscapeLdapFilterValue(sam));
                SearchResult account = BusinessADHelper.SearchDirectory(searchRoot, filter, new[] { BusinessADHelper.Prop_ObjectSID }, 1).FirstOrDefault();
                return account == null ? null : BusinessADHelper.GetSID(account).Value;
            }
        }

        internal static void Split(string accountName, out string domain, out string sam)
        {
            int slash = accountName.IndexOf('\\');
            domain = slash < 0 ? null : accountName.Substring(0, slash);
            sam = accountName.Substring(slash + 1);
        }
    }

    public class ADGroupMembership
    {
        /// <summary>Adds the users of the group, its members found recursively, to the list; a user name gives that user.</summary>
        public void GetGroupUsers(string groupName, List<UserAccountType> users)
        {
            string domain, sam;
            ADMembership.Split(groupName, out domain, out sam);
            foreach (SearchResult member in BusinessADHelper.GetUsersFromGroup(sam, domain))
            {
                users.Add(new UserAccountType
                {
                    Username = (domain == null ? string.Empty : domain + "\\") + BusinessADHelper.GetSAMAccountName(member),
                    IsGroup = BusinessADHelper.IsGroup(member),
                    EmailAddress = BusinessADHelper.GetEmail(member),
                    UserSID = BusinessADHelper.GetSID(member).Value
                });
            }
        }
    }
}
