/*
 * Shared setting keys for invitation defaults, plus the page size of 10 that
 * SetInvitationCreationRequestDefaultValues applies when the request gives zero.
 */
namespace RAM.IntegrationServices.Common
{
    internal class Constants
    {
        public const string NUMBER_OF_CHANCES_DEFAULT = "NumOfChancesDefault";
        public const string PASSING_PERCENT_DEFAULT = "PassingDefault";
        public const string THRESHOLD_PERCENT_DEFAULT = "ThreshholdPercent";
        public const string EXPIRATION_DATE_DEFAULT = "ExpirationDate";

        /// <summary>
        /// Default NUMBER_OF_QUESTIONS_PER_PAGE is 10
        /// </summary>
        public const int NUMBER_OF_QUESTIONS_PER_PAGE = 10;
    }
}
