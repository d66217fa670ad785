using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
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
        /// <summary>The SID of the user or group of that name, as text; null when none is found.</summary>
        public string GetSid(string accountName)
        {
            string domain, sam;
            Split(accountName, out domain, out sam);
            SearchResult account = BusinessADHelper.ResolveUserAndGroup(sam, domain, new[] { BusinessADHelper.Prop_ObjectSID }, more => { }, 1, false, false).FirstOrDefault();
            return account == null ? null : BusinessADHelper.GetSID(account).Value;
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
