// Stand-in for the RAM application server's in-process service classes (RAMServices: users,
// storage, RAMConfiguration, BaseService); the RAM server is a host, not in this repository. It
// grants every token request; holds the user accounts (GUID, name, e-mail address, group or not)
// of the XML file named by the environment variable RAM_ACCOUNTS_FILE (<accounts><account guid
// name email group/></accounts>; no file: no accounts), with those it is handed, and keeps the
// invitations it is handed in memory, for the life of the process; lists the questionnaires
// (XMLQ documents, *.xml) of the folder named by the environment variable RAM_XMLQ_FOLDER
// (default: Questionnaires beside the program), each with the GUID and name of its
// assessment.module root's guid and text attributes; and answers configuration values from the
// program's appSettings. The contract members that the integration services never call throw
// NotSupportedException.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Xml.Linq;
using RAMServices.Definitions;

namespace RAMServices
{
    public abstract class BaseService : IBaseService
    {
        public SecureRAMServiceToken Token { get; set; }
        public WindowsIdentity Identity { get; set; }
        public SettingsType Settings { get; set; }

        public WindowsPrincipal User
        {
            get { return new WindowsPrincipal(Identity ?? WindowsIdentity.GetCurrent()); }
        }

        /// <summary>Grants a token for the calling identity.</summary>
        public SecureRAMServiceToken RequestToken(string OptionalIPAddress)
        {
            WindowsIdentity identity = Identity ?? WindowsIdentity.GetCurrent();
            return new SecureRAMServiceToken(true, string.Empty)
            {
                UserName = identity.Name,
                IPAddress = string.IsNullOrEmpty(OptionalIPAddress) ? "localhost" : OptionalIPAddress
            };
        }

        public bool IsServiceWorking()
        {
            return true;
        }

        public void Dispose()
        {
        }

        protected static NotSupportedException Unsupported()
        {
            return new NotSupportedException("Not part of the RAM server stand-in.");
        }

        bool IBaseService.AppendLog(string Category, string LogEvent, string Comments) { throw Unsupported(); }
        bool IBaseService.IsUserAuthenicated() { throw Unsupported(); }
        bool IBaseService.IsCurrentUserExpired() { throw Unsupported(); }
        string[] IBaseService.GetEffectiveMembers(string DomainGroupName) { throw Unsupported(); }
    }

    /// <summary>The user accounts, by GUID: those of the accounts file, then those created.</summary>
    public class users : BaseService, IUserService
    {
        public const string AccountsFileVariable = "RAM_ACCOUNTS_FILE";
        private static readonly List<UserAccountType> Accounts = ReadAccounts();

        /// <summary>The accounts file's account elements (guid, name, email, group); none without the file.</summary>
        private static List<UserAccountType> ReadAccounts()
        {
            string file = Environment.GetEnvironmentVariable(AccountsFileVariable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return new List<UserAccountType>();
            return XDocument.Load(file).Root.Elements("account").Select(a => new UserAccountType
            {
                UserGUID = new Guid((string)a.Attribute("guid")),
                Username = (string)a.Attribute("name"),
                EmailAddress = (string)a.Attribute("email"),
                IsGroup = (bool?)a.Attribute("group") ?? false
            }).ToList();
        }

        private static UserAccountType Find(Func<UserAccountType, bool> match)
        {
            lock (Accounts)
            {
                return Accounts.FirstOrDefault(match);
            }
        }

        public bool[] UsersExists(string[] Usernames)
        {
            return Usernames.Select(name => Find(a => string.Equals(a.Username, name, StringComparison.OrdinalIgnoreCase)).Username != null).ToArray();
        }

        public UserAccountType GetUserAccountByUserName(string UserName)
        {
            return Find(a => string.Equals(a.Username, UserName, StringComparison.OrdinalIgnoreCase));
        }

        public UserAccountType GetUserAccount(Guid UserGUID)
        {
            return Find(a => a.UserGUID == UserGUID);
        }

        public ReturnType CreateUserAccount2(UserAccountType User, ProfileType Profile)
        {
            lock (Accounts)
            {
                if (Accounts.Any(a => string.Equals(a.Username, User.Username, StringComparison.OrdinalIgnoreCase)))
                    return new ReturnType(false, "users", "The account " + User.Username + " exists.");
                User.UserGUID = Guid.NewGuid();
                Accounts.Add(User);
            }
            return new ReturnType(true);
        }

        public ReturnType UpdateUserAccount(UserAccountType UpdateInfo)
        {
            lock (Accounts)
            {
                int index = Accounts.FindIndex(a => a.UserGUID == UpdateInfo.UserGUID);
                if (index < 0)
                    return new ReturnType(false, "users", "No such account.");
                Accounts[index] = UpdateInfo;
            }
            return new ReturnType(true);
        }

        /// <summary>The length of the users table's e-mail column.</summary>
        public int GetEmailAddressMaxLength()
        {
            return 255;
        }

        ReturnType IUserService.CreateUserAccounts(UserAccountType[] Users, ProfileType Profile) { throw Unsupported(); }
        ReturnType IUserService.CreateUserAccount(string UserName, string Password, int UserLevel, string EmailAddress, string Comments, ProfileType Profile, bool SendEmailInvite, string UserID, string LoginURL) { throw Unsupported(); }
        ReturnType IUserService.DeleteUserAccount(Guid UserGUID) { throw Unsupported(); }
        UserAccountType IUserService.GetUserAccountByEmail(string EmailAddress) { throw Unsupported(); }
        ProfileType IUserService.GetUserProfile(Guid UserGUID) { throw Unsupported(); }
        ReturnType IUserService.UpdateUserProfile(ProfileType UpdateProfile) { throw Unsupported(); }
        ReturnType IUserService.StoreUserProfile(Guid UserGUID, ProfileType Profile) { throw Unsupported(); }
        UserAccountPageType IUserService.ListUserAccountsByPage(int RowsPerPage, int PageNumber, string OptionalFilter) { throw Unsupported(); }
        UserAccountType[] IUserService.ListUserAccounts() { throw Unsupported(); }
    }

    /// <summary>The questionnaires (XMLQ) and the invitations sent, with their progress.</summary>
    public class storage : BaseService, IStorageService
    {
        public const string QuestionnaireFolderVariable = "RAM_XMLQ_FOLDER";
        private static readonly List<NewInvitationType> Invitations = new List<NewInvitationType>();
        private readonly Lazy<Dictionary<Guid, KeyValuePair<XMLQType, string>>> _questionnaires = new Lazy<Dictionary<Guid, KeyValuePair<XMLQType, string>>>(ReadQuestionnaires);

        /// <summary>The questionnaires of the folder, each record with its document; read once by each storage service, which serves one call.</summary>
        private static Dictionary<Guid, KeyValuePair<XMLQType, string>> ReadQuestionnaires()
        {
            string folder = Environment.GetEnvironmentVariable(QuestionnaireFolderVariable);
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Questionnaires");
            var questionnaires = new Dictionary<Guid, KeyValuePair<XMLQType, string>>();
            if (!Directory.Exists(folder))
                return questionnaires;
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                string xml = File.ReadAllText(file);
                XElement module = XDocument.Parse(xml).Root;
                var record = new XMLQType { QuestionnaireGUID = new Guid((string)module.Attribute("guid")), QuestionnaireName = (string)module.Attribute("text") };
                questionnaires[record.QuestionnaireGUID] = new KeyValuePair<XMLQType, string>(record, xml);
            }
            return questionnaires;
        }

        public XMLQType[] ListXMLQs()
        {
            return _questionnaires.Value.Values.Select(q => q.Key).ToArray();
        }

        public string GetXMLQ(Guid QuestionnaireGUID)
        {
            KeyValuePair<XMLQType, string> questionnaire;
            return _questionnaires.Value.TryGetValue(QuestionnaireGUID, out questionnaire) ? questionnaire.Value : null;
        }

        public bool XMLQExists(Guid QuestionnaireGUID)
        {
            return _questionnaires.Value.ContainsKey(QuestionnaireGUID);
        }

        /// <summary>Keeps each invitation, with a new invitation GUID and the template and group given.</summary>
        public ReturnType[] CreateNewInvitations(Guid OptionalInvitationTemplateGUID, NewInvitationType[] Invites, string MailPriority)
        {
            Guid group = Guid.NewGuid();
            lock (Invitations)
            {
                return Invites.Select(invite =>
                {
                    invite.InvitationGUID = Guid.NewGuid();
                    invite.InvitationTemplateGUID = OptionalInvitationTemplateGUID;
                    invite.InvitationGroupGUID = invite.InvitationGroupGUID == Guid.Empty ? group : invite.InvitationGroupGUID;
                    Invitations.Add(invite);
                    return new ReturnType(true);
                }).ToArray();
            }
        }

        private static IEnumerable<NewInvitationType> Select(Func<NewInvitationType, bool> match)
        {
            lock (Invitations)
            {
                return Invitations.Where(match).ToList();
            }
        }

        private static XMLRType Progress(NewInvitationType invite)
        {
            return new XMLRType
            {
                InvititationGUID = invite.InvitationGUID,
                QuestionnaireGUID = invite.QuestionnaireGUID,
                UserGUID = new users().GetUserAccountByUserName(invite.Username).UserGUID,
                QuestionCount = invite.QuestionCount,
                PassingPercent = invite.PassingPercent,
                UserScore = invite.UserScore,
                NumOfChancesLeft = invite.NumOfChancesLeft,
                CreatedDate = invite.StartDate,
                ModifiedDate = invite.LastAccessedDate
            };
        }

        public InvitationReturnInfo[] GetInvitationInfoByInvitationTemplateGUID(Guid InvitationTemplateGUID)
        {
            return Select(i => i.InvitationTemplateGUID == InvitationTemplateGUID).Select(i => new InvitationReturnInfo
            {
                InvititationGUID = i.InvitationGUID,
                InvitationGroupGUID = i.InvitationGroupGUID,
                UserGUID = Progress(i).UserGUID
            }).ToArray();
        }

        public XMLRType GetXMLRInfo(Guid InvitationGUID)
        {
            return Select(i => i.InvitationGUID == InvitationGUID).Select(Progress).FirstOrDefault();
        }

        public XMLRType GetXMLRInfoForInvitationGroupUser(Guid InvitationGroupGUID, Guid UserGUID)
        {
            return Select(i => i.InvitationGroupGUID == InvitationGroupGUID).Select(Progress).FirstOrDefault(p => p.UserGUID == UserGUID);
        }

        public InvitationDetails GetInvitationDetailsByInvitationGUID(Guid InvitationGUID)
        {
            return Select(i => i.InvitationGUID == InvitationGUID).Select(i => new InvitationDetails { XMLRInfo = Progress(i), UserName = i.Username }).FirstOrDefault();
        }

        public InvitationDetails[] GetInvitationDetailsByInvitationGroupGUID(Guid InvitationGroupGUID)
        {
            return Select(i => i.InvitationGroupGUID == InvitationGroupGUID).Select(i => new InvitationDetails { XMLRInfo = Progress(i), UserName = i.Username }).ToArray();
        }

        /// <summary>The server's limits for an invitation request: name length, chances and questions per page.</summary>
        public InvitationRequestDefaults GetInvitationCreationRequestDefaults()
        {
            return new InvitationRequestDefaults { MaxInvitationName = 255, MaxNoOfAllowedChances = 99, MaxNoOfQuestionsPerPage = 100 };
        }

        ReturnType[] IStorageService.CreateMyGroupInvitations() { throw Unsupported(); }
        ReturnType IStorageService.CreateNewInvitation(NewInvitationType Invite, string MailPriority) { throw Unsupported(); }
        ReturnType IStorageService.DeleteAttachment(Guid AttachmentGUID) { throw Unsupported(); }
        ReturnType IStorageService.DeleteInvitationTemplate(Guid InvitationTemplateGUID) { throw Unsupported(); }
        ReturnType IStorageService.DeleteXMLQ(Guid QuestionnaireGUID) { throw Unsupported(); }
        ReturnType IStorageService.DeleteXMLR(Guid InvitationGUID) { throw Unsupported(); }
        byte[] IStorageService.GetAttachmentBytes(Guid QuestionnaireGUID, Guid AttachmentGUID) { throw Unsupported(); }
        AttachmentType IStorageService.GetAttachmentInfo(Guid AttachmentGUID) { throw Unsupported(); }
        CertificationType IStorageService.GetCertification(Guid QuestionnaireGUID, Guid AttachmentGUID, Guid UserGUID) { throw Unsupported(); }
        InvitationTemplateType IStorageService.GetInvitationTemplate(Guid InvitationTemplateGUID) { throw Unsupported(); }
        LogPageType IStorageService.GetLogsByPage(Guid UserGUID, int RowsPerPage, int PageNumber) { throw Unsupported(); }
        MainPageInfo IStorageService.GetMyDashboardInfo(MainPageInfoRequest MainPageRequest) { throw Unsupported(); }
        QuestionnaireType IStorageService.GetQuestionnaireInfo(Guid QuestionnaireGUID, Guid InvitationGUID) { throw Unsupported(); }
        List<string> IStorageService.GetAllEmailTemplates() { throw Unsupported(); }
        LogType[] IStorageService.GetTopLogs(Guid UserGUID, int MaxCount) { throw Unsupported(); }
        XMLQType IStorageService.GetXMLQInfo(Guid QuestionnaireGUID) { throw Unsupported(); }
        string IStorageService.GetXMLR(Guid InvitationGUID) { throw Unsupported(); }
        RAMServicesDataType[] IStorageService.GetXMLRs(RAMServicesDataType[] Parameters) { throw Unsupported(); }
        int IStorageService.GetInvitationNameMaxLength() { throw Unsupported(); }
        bool IStorageService.IsCurrentUserCertified(Guid QuestionnaireGUID) { throw Unsupported(); }
        bool IStorageService.IsUserCertified(Guid UserGUID, Guid QuestionnaireGUID) { throw Unsupported(); }
        AttachmentType[] IStorageService.ListAttachments(Guid OptionalParentQuestionnaireGUID) { throw Unsupported(); }
        InvitationTemplateType[] IStorageService.ListInvitationTemplates() { throw Unsupported(); }
        XMLRType[] IStorageService.ListOpenInvitations() { throw Unsupported(); }
        XMLRType[] IStorageService.ListXMLRByInvitationGroupGUID(Guid InvitationGroupGUID) { throw Unsupported(); }
        XMLRType[] IStorageService.ListXMLRByInvitationTemplateGUID(Guid InvitationTemplateGUID) { throw Unsupported(); }
        XMLRType[] IStorageService.ListXMLRs(Guid OptionalQuestionnaireGUID, Guid OptionalUserGUID, ResponseSessionState OptionalState, System.DateTime OptionalExpires) { throw Unsupported(); }
        XMLRPageType IStorageService.ListXMLRsByPage(Guid OptionalQuestionnaireGUID, Guid OptionalUserGUID, ResponseSessionState OptionalState, System.DateTime OptionalExpires, int RowsPerPage, int PageNumber, bool HideSubmitted) { throw Unsupported(); }
        XMLRType[] IStorageService.ListXMLRsIncludingGroups(Guid OptionalQuestionnaireGUID, Guid OptionalUserGUID, ResponseSessionState OptionalState, System.DateTime OptionalExpires) { throw Unsupported(); }
        bool IStorageService.ISServerDateTimeGreaterThanExpireDate(DateTime ExpirationDate) { throw Unsupported(); }
        ReturnType IStorageService.SendEmails(Guid InvitationGUID, EmailTemplateType type, string MailPriority) { throw Unsupported(); }
        ReturnType IStorageService.SetCertfication(Guid QuestionnaireGUID, Guid AttachmentGUID, Guid UserGUID, CertificationState State) { throw Unsupported(); }
        ReturnType IStorageService.StoreAttachment(AttachmentType AttachmentInfo, byte[] b) { throw Unsupported(); }
        ReturnType IStorageService.StoreInvitationTemplate(InvitationTemplateType Template) { throw Unsupported(); }
        object IStorageService.SubmitEvidenceData(Guid InvitationGUID) { throw Unsupported(); }
        ReturnType IStorageService.StoreXMLQ(string XMLString, object orginalGuidObject, object newGuidObject) { throw Unsupported(); }
        ReturnType IStorageService.StoreXMLR(string ResponseXMLString, NewInvitationType Invite, bool AppendLog, bool SubmitEvidence) { throw Unsupported(); }
        ReturnType IStorageService.StoreXMLRSingle(string ResponseXMLString, NewInvitationType Invite, bool AppendLog, Guid QuestionGUID) { throw Unsupported(); }
        ReturnType IStorageService.UpdateAttachmentInfo(AttachmentType AttachmentInfo) { throw Unsupported(); }
        ReturnType IStorageService.UpdateQuestionnaireInfo(XMLQType XMLQInfo) { throw Unsupported(); }
        ReturnType IStorageService.UpdateInvitationInfo(XMLRType invite) { throw Unsupported(); }
        ReturnType IStorageService.UpdateInvitationStartDate(Guid InvitationGUID, DateTime startDate) { throw Unsupported(); }
        ReturnType IStorageService.UpdateInvitationLastAccessedDate(Guid InvitationGUID, DateTime lastAccessedDate) { throw Unsupported(); }
        ReturnType IStorageService.UpdateUrlInAssetEvidence(string oldUrl, string newUrl) { throw Unsupported(); }
        OcilDocumentType[] IStorageService.ListOcilDocuments() { throw Unsupported(); }
        bool IStorageService.OcilDocumentExists(Guid ocilId) { throw Unsupported(); }
        OcilDocumentType IStorageService.GetOcilDocumentInfo(Guid ocilId) { throw Unsupported(); }
        List<Guid> IStorageService.GetArtifactFilesToDelete(string artifactfileList) { throw Unsupported(); }
    }

    /// <summary>The server's configuration values, by key: the program's appSettings.</summary>
    public class RAMConfiguration : BaseService
    {
        public string GetString(string Key)
        {
            return ConfigurationManager.AppSettings[Key];
        }
    }
}
