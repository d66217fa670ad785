/*
 * Builds service managers and validators and returns them as interface types, with each call
 * creating a new instance. Validators receive business objects the caller already holds, so
 * validators made for one request share the same user and storage connections. Composite
 * validators are wired here: the invitation request validator gets a SAM account validator and a
 * questionnaire validator built from the passed objects.
 */
using RAM.IntegrationServices.Buisness;
using RAM.IntegrationServices.Interfaces.Interfaces;

namespace RAM.IntegrationServices.Common
{
    /// <summary>
    /// This class is a factory class that return objects for concerned buisness object classes.
    /// </summary>
    internal class RAMObjectFactory
    {
        public static IUserServiceManager GetUserManager()
        {
            return new UserServiceManager();
        }

        public static IInvitationServiceManager GetInvitationManager()
        {
            return new InvitationServiceManager();
        }

        public static IWebURIProviderServiceManager GetWebURIProviderManager()
        {
            return new WebURIProviderServiceManager();
        }

        public static IQuestionnaireServiceManager GetQuestionnaireManager()
        {
            return new QuestionnaireServiceManager();
        }

        public static ISAMAccountValidater GetSAMAccountValidater(RAMUserBizObject userBizObj)
        {
            return new SAMAccountValidater(userBizObj);
        }

        public static IQuestionnaireValidater GetQuestionnaireValidater(RAMStorageQuestionnaireBizObject storageQObj)
        {
            return new QuestionnaireValidater(storageQObj);
        }

        public static IEmailValidater GetEmailValidater(RAMUserBizObject userBizObj)
        {
            return new EmailValidater(userBizObj);
        }

        public static IInvitationRequestValidater GetInvitationRequestValidater(RAMUserBizObject userBizObject, RAMStorageQuestionnaireBizObject storageQBizObj, RAMStorageInvitationBizObject storageInvObj)
        {
            ISAMAccountValidater samValidater = GetSAMAccountValidater(userBizObject);
            IQuestionnaireValidater qValidater = GetQuestionnaireValidater(storageQBizObj);

            return new InvitationRequestValidater(qValidater, samValidater, storageInvObj);
        }

        public static IInvitationProgressValidater GetInvitationProgressValidater(RAMStorageInvitationBizObject storageBizObject)
        {
            return new InvitationProgressValidater(storageBizObject);
        }

        /// <summary>
        /// Adds SAM account checks to the progress validator; the one-argument overload passes only
        /// the storage object.
        /// </summary>
        public static IInvitationProgressValidater GetInvitationProgressValidater(RAMStorageInvitationBizObject storageBizObject, RAMUserBizObject userBizObject)
        {
            ISAMAccountValidater samValidater = GetSAMAccountValidater(userBizObject);
            return new InvitationProgressValidater(storageBizObject, samValidater);
        }
    }
}
