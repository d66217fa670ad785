/*
 * Rejects account names or GUIDs that are empty or do not resolve, throwing ArgumentNullException,
 * ArgumentException or InvalidSAMAccountException. The ADAccountInfo and GUID overloads reduce to
 * the string overload, which requires a non-empty name for which the user object finds a SID.
 * ValidateSAMAccountExists instead asks the user service whether the account is registered.
 */
using System;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.Interfaces;
using RAM.IntegrationServices.Buisness;
using RAM.IntegrationServices.Interfaces.Exceptions;

namespace RAM.IntegrationServices.Common
{
    internal class SAMAccountValidater : ISAMAccountValidater
    {
        private RAMUserBizObject _userBizObject;

        public SAMAccountValidater(RAMUserBizObject userObj)
        {
            _userBizObject = userObj;
        }

        public void ValidateSAMAccount(string samAccountName)
        {
            ValidateSAMAccountParameter(samAccountName);
            if (!_userBizObject.IsSAMAccountValid(samAccountName))
            {
                Logger.Instance.Error(string.Format("SAMAccountValidater - ValidateSAMAccount: Error - {0}", Resource.InvalidSAMAccount));
                throw new InvalidSAMAccountException(Resource.InvalidSAMAccount, Resource.SAMAccountNameArgument);
            }
        }

        public void ValidateSAMAccountParameter(string samAccountName)
        {
            if (string.IsNullOrEmpty(samAccountName))
            {
                Logger.Instance.Error(string.Format("SAMAccountValidater - ValidateSAMAccountParameter: Error - {0}", Resource.EmptyAccountName));
                throw new ArgumentNullException(Resource.SAMAccountNameArgument, Resource.EmptyAccountName);
            }
        }

        public void ValidateSAMAccount(ADAccountInfo accountInfo)
        {
            if (accountInfo == null)
            {
                Logger.Instance.Error(string.Format("SAMAccountValidater - ValidateSAMAccount: Error - {0}", Resource.EmptyAccountName));
                throw new ArgumentNullException(Resource.SAMAccountNameArgument, Resource.EmptyAccountName);
            }

            ValidateSAMAccount(accountInfo.SAMAccountName);
        }

        /// <summary>
        /// Guid.Empty is rejected before any lookup. Otherwise the stored username, possibly with a
        /// display suffix, is fetched and checked for a SID.
        /// </summary>
        public void ValidateSAMAccount(Guid samAccountGUID)
        {
            Guid invalidGUID = Guid.Empty;
            if(invalidGUID.Equals(samAccountGUID))
            {
                throw new ArgumentException(Resource.InvalidSAMAccount, Resource.SAMAccountGUIDArgument);
            }

            string samAccountName = _userBizObject.GetUserName(samAccountGUID);
            ValidateSAMAccountParameter(samAccountName);
            ValidateSAMAccount(samAccountName);
        }

        /// <summary>
        /// Checks registration in the user service, not a directory SID; IsUserExists tries the
        /// given, prefix and display name forms.
        /// </summary>
        public void ValidateSAMAccountExists(string samAccountName)
        {
            ValidateSAMAccountParameter(samAccountName);
            if (!_userBizObject.IsUserExists(samAccountName))
            {
                throw new InvalidSAMAccountException(Resource.InvalidSAMAccount, Resource.SAMAccountNameArgument);
            }
        }
    }
}
