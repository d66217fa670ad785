/*
 * Serializable bundle of account, profile, logs and two invitation pages, returned by the storage
 * service's GetMyDashboardInfo.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]   
    public struct MainPageInfo
    {
        public UserAccountType UserAccount;
        public ProfileType Profile;
        public LogType[] Logs;
        public XMLRPageType NewInvitations;
        public XMLRPageType OpenedInvitations;
    }
}
