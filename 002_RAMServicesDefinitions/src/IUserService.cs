/*
 * Extends the base service contract with user account and profile operations: bulk existence
 * checks, creating one or many accounts, reading an account by Guid, email address or user name,
 * updating, deleting, paging and listing, and reading and storing profiles. Accounts and profiles
 * are separate records linked by the user Guid that ProfileType carries.
 */
using System;
using System.ServiceModel;

namespace RAMServices.Definitions
{
    [ServiceContract()]
    public interface IUserService : RAMServices.Definitions.IBaseService
    {
        /// <summary>
        /// Takes and returns arrays, so many usernames are checked in one round trip.
        /// </summary>
        [OperationContract()]
        bool[] UsersExists(string[] Usernames);

        [OperationContract()]
        ReturnType UpdateUserAccount(UserAccountType UpdateInfo);

        [OperationContract()]
        ReturnType CreateUserAccounts(UserAccountType[] Users, ProfileType Profile);

        [OperationContract()]
        ReturnType CreateUserAccount2(UserAccountType User, ProfileType Profile);

        /// <summary>
        /// Takes each account field as its own parameter, with UserLevel as an int and UserID as a
        /// string. CreateUserAccount2 takes a UserAccountType instead.
        /// </summary>
        [OperationContract()]
        ReturnType CreateUserAccount(string UserName, string Password, int UserLevel, string EmailAddress, string Comments, ProfileType Profile, bool SendEmailInvite, string UserID, string LoginURL);

        [OperationContract()]
        ReturnType DeleteUserAccount(Guid UserGUID);

        [OperationContract()]
        UserAccountType GetUserAccountByEmail(string EmailAddress);

        [OperationContract()]
        UserAccountType GetUserAccountByUserName(string UserName);

        [OperationContract()]
        UserAccountType GetUserAccount(Guid UserGUID);

        [OperationContract()]
        ProfileType GetUserProfile(Guid UserGUID);

        [OperationContract()]
        int GetEmailAddressMaxLength();

        /// <summary>
        /// Takes only the profile, which carries its own UserGUID. StoreUserProfile passes the user
        /// Guid as a separate argument.
        /// </summary>
        [OperationContract()]
        ReturnType UpdateUserProfile(ProfileType UpdateProfile);

        [OperationContract()]
        ReturnType StoreUserProfile(Guid UserGUID, ProfileType Profile);

        /// <summary>
        /// OptionalFilter has no default, so callers must always supply it.
        /// </summary>
        [OperationContract()]
        UserAccountPageType ListUserAccountsByPage(int RowsPerPage, int PageNumber, string OptionalFilter);

        [OperationContract()]
        UserAccountType[] ListUserAccounts();
    }
}
