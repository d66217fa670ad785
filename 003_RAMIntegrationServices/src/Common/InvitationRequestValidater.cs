/*
 * Checks an invitation creation request before it is sent and throws on the first problem found.
 * Null checks run first, then the request is compared with limits fetched from storage and with
 * fixed ranges. Next the questionnaire ID is checked for presence and existence, and finally each
 * user ID must name a valid account. Questionnaire and account lookups therefore run only for
 * requests that passed the local checks.
 */
using System;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.Interfaces;
using RAM.IntegrationServices.Buisness;
using RAMServices.Definitions;

namespace RAM.IntegrationServices.Common
{
    /// <summary>
    /// This class is used to validate a request.
    /// It checks whether the request is in valid state and throws exceptions accordingly.
    /// </summary>
    internal class InvitationRequestValidater : IInvitationRequestValidater
    {
        private IQuestionnaireValidater _questionnaireValidater;
        private ISAMAccountValidater _samAccountValidater;
        private RAMStorageInvitationBizObject _storageInvObj;

        /// <summary>
        /// Built by RAMObjectFactory.GetInvitationRequestValidater from the business objects its
        /// caller already holds.
        /// </summary>
        public InvitationRequestValidater(IQuestionnaireValidater qValidater, ISAMAccountValidater accValidater, RAMStorageInvitationBizObject storageInvObj)
        {
            _questionnaireValidater = qValidater;
            _samAccountValidater = accValidater;
            _storageInvObj = storageInvObj;
        }

        public void ValidateInvitationRequestValid(InvitationCreationRequest request)
        {
            //Performing null checks for input arguments
            if (request == null)
            {
                throw new ArgumentNullException(Resource.InvitationCreationRequestArgument, Resource.EmptyInvitationCreationRequest);
            }
            if (request.UserData == null)
            {
                throw new ArgumentNullException(Resource.UserDataArgument, Resource.EmptyAccountName);
            }
            if (string.IsNullOrEmpty(request.InvitationName))
            {
                throw new ArgumentNullException(Resource.InvitationNameArgument, Resource.EmptyInvitationName);
            }

            // Limits are fetched from storage on each validation rather than held in Constants.
            InvitationRequestDefaults defaults = _storageInvObj.GetInvitationDefaults();
            if (request.InvitationName.Length > defaults.MaxInvitationName)
            {
                throw new ArgumentNullException(Resource.InvitationNameArgument, Resource.InvalidInvitationName);
            }

            if (request.NumOfChances > defaults.MaxNoOfAllowedChances)
            {
                throw new ArgumentNullException(Resource.NumOfChancesArgument, Resource.InvitationMaxAllowedChancesError);
            }

            // Expiry is checked only when enabled, and a date already past by local time is
            // rejected.
            if (request.EnableExpiration && request.ExpiryDate < DateTime.Now)
            {
                throw new ArgumentException(Resource.InvalidExpiryDate, Resource.ExpiritationDateArgument);
            }

            // Zero is rejected here, so SetInvitationCreationRequestDefaultValues must run first
            // for a zero to become 10.
            if ((request.NumberOfQuestionPerPage <= 0) || (request.NumberOfQuestionPerPage > defaults.MaxNoOfQuestionsPerPage))
            {
                throw new ArgumentException(Resource.InvitationQuestionsPerPageError, Resource.NumberOfQuestionPerPageArgument);
            }

            // Together with the earlier maximum check, NumOfChances must lie between 0 and the
            // storage limit, inclusive.
            if (request.NumOfChances < 0)
            {
                throw new ArgumentException(Resource.NumberLessThanZeroError, Resource.NumOfChancesArgument);
            }

            if (request.PassingPercent < 0 || request.PassingPercent > 100)
            {
                throw new ArgumentException(Resource.PercentValueInvalid, Resource.PassingPercentArgument);
            }

            _questionnaireValidater.ValidateQuestionnaire(request.QuestionnaireID);
            _questionnaireValidater.ValidateQuestionnaireExists(request.QuestionnaireID);

            // Each UserID must be non-empty and GUID text; new Guid throws FormatException
            // otherwise. The GUID overload then rejects Guid.Empty, resolves the username and
            // requires a SID for it.
            foreach (UserData userData in request.UserData)
            {
                // Validating SAM name
                if (String.IsNullOrEmpty(userData.UserID))
                {
                    throw new ArgumentNullException(Resource.EmptyAccountName, Resource.InvalidInvitationUserGUID);
                }

                _samAccountValidater.ValidateSAMAccount(new Guid(userData.UserID));
            }

            Logger.Instance.Verbose(string.Format("InvitationRequestValidater - ValidateInvitationRequestValid: Request is successfully validated."));
        }
    }
}
