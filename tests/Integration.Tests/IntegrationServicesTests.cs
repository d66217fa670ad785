/*
 * Calls the four service contracts of one shared PowerUserHost, so every test in the first class
 * talks to the same process and the same files. Each contract property builds a new client from
 * the host's Channel method on every access. Most tests pair a call that succeeds, checked against
 * the questionnaires, accounts, registry values and IIS sites the fixture wrote, with bad input
 * whose InvalidArgument fault is unpacked by InvalidArgumentOf. DeniedCallerTests starts a second
 * host whose user is not a power user and checks that protected calls are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Xml;
using RAM.IntegrationServices.Interfaces;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.FaultContracts;
using Xunit;

namespace RAM.Tests
{
    /// <summary>
    /// Each operation called through a client of the started host, as a RAM power user. Those
    /// that reach only the RAM server stand-in, the registry or the IIS stand-in complete; bad
    /// input gets the typed fault of its validator.
    /// </summary>
    public class IntegrationServicesTests : IClassFixture<PowerUserHost>
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture; xUnit creates it once and
        /// disposes it after the last test.
        /// </summary>
        readonly PowerUserHost _host;

        public IntegrationServicesTests(PowerUserHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Each access builds a new channel, so separate calls in one test may use separate
        /// clients.
        /// </summary>
        IRAMQuestionnaireService Questionnaires { get { return _host.Channel<IRAMQuestionnaireService>("QuestionnaireService"); } }
        IRAMInvitationService Invitations { get { return _host.Channel<IRAMInvitationService>("InvitationService"); } }
        IRAMUserService Users { get { return _host.Channel<IRAMUserService>("UserService"); } }
        IWebURIProviderService WebUri { get { return _host.Channel<IWebURIProviderService>("WebURIProviderService"); } }

        /// <summary>
        /// Requires a fault of exactly FaultException&lt;InvalidArgument&gt; and returns its
        /// ArgumentName; any other outcome fails inside Assert.Throws.
        /// </summary>
        static string InvalidArgumentOf(Action call)
        {
            return Assert.Throws<FaultException<InvalidArgument>>(call).Detail.ArgumentName;
        }

        static string[] Names(QuestionnaireInfo[] found)
        {
            // Keeps the service's order, so Assert.Equal on the result also checks the order.
            return Array.ConvertAll(found, q => q.Name);
        }

        [Fact]
        public void FindQuestionnairesByName()
        {
            // "PASSWORD" finds "Password policy" though the case and the length differ, so the
            // name search is case-insensitive and not an exact match.
            QuestionnaireInfo[] found = Questionnaires.FindQuestionnairesByName("PASSWORD");
            Assert.Equal(new[] { "Password policy" }, Names(found));
            Assert.Equal(IntegrationHost.PasswordPolicy.ToString(), found[0].ID);
            // An empty name is refused, and the fault names the argument by this description text.
            Assert.Equal("The Questionnaire name.", InvalidArgumentOf(() => Questionnaires.FindQuestionnairesByName("")));
        }

        [Fact]
        public void FindQuestionnairesByProperty()
        {
            // Both the property name and the value match regardless of case, yet "Facil" finds
            // nothing, so the value must match whole.
            Assert.Equal(new[] { "Physical security" }, Names(Questionnaires.FindQuestionnairesByProperty("owner", "facilities")));
            Assert.Empty(Questionnaires.FindQuestionnairesByProperty("Owner", "Facil"));
            Assert.Equal("The Questionnaire property name.", InvalidArgumentOf(() => Questionnaires.FindQuestionnairesByProperty("", "IT")));
            // A null value is refused in the same way as an empty property name.
            Assert.Equal("The Questionnaire property value.", InvalidArgumentOf(() => Questionnaires.FindQuestionnairesByProperty("Owner", null)));
        }

        [Fact]
        public void InvitationProgressNeedsItsGuids()
        {
            // Guid.Empty counts as a missing GUID; in GetInvitationProgress it is the first
            // argument that is checked, as the group GUID.
            Assert.Equal("The invitation GUID.", InvalidArgumentOf(() => Invitations.GetUserInvitationProgress(Guid.Empty)));
            Assert.Equal("The invitation group GUID.", InvalidArgumentOf(() => Invitations.GetInvitationProgress(Guid.Empty, Guid.NewGuid())));
        }

        /// <summary>
        /// Builds a request that meets every limit but names a random questionnaire; each case
        /// below changes one field from this baseline.
        /// </summary>
        static InvitationCreationRequest Request()
        {
            return new InvitationCreationRequest
            {
                InvitationName = "Quarterly review",
                QuestionnaireID = Guid.NewGuid().ToString(),
                UserData = new UserData[0],
                NumOfChances = 1,
                PassingPercent = 50,
                EnableExpiration = true,
                ExpiryDate = DateTime.Now.AddDays(7)
            };
        }

        [Fact]
        public void CreateInvitationsChecksTheRequestAgainstTheServerLimits()
        {
            Assert.Equal("The invitation creation request.", InvalidArgumentOf(() => Invitations.CreateInvitations(null)));
            var longName = Request(); longName.InvitationName = new string('n', 256);
            // A 256-character name is refused with a fault whose Message, not ArgumentName, starts
            // with the shown text.
            Assert.StartsWith("Invalid invitation name.", Assert.Throws<FaultException<InvalidArgument>>(() => Invitations.CreateInvitations(longName)).Detail.Message);
            var chances = Request(); chances.NumOfChances = 100;
            Assert.Equal("The invitation name is empty (null or empty string).", InvalidArgumentOf(() => Invitations.CreateInvitations(chances)));
            var expired = Request(); expired.ExpiryDate = DateTime.Now.AddDays(-1);
            // An expiry in the past is refused while EnableExpiration is true.
            Assert.Equal("The expiration date.", InvalidArgumentOf(() => Invitations.CreateInvitations(expired)));
            var percent = Request(); percent.PassingPercent = 101;
            Assert.Equal("The number of passing percent.", InvalidArgumentOf(() => Invitations.CreateInvitations(percent)));
            // Both 101 values are over the limit, and each field reports its own argument name.
            var perPage = Request(); perPage.NumberOfQuestionPerPage = 101;
            Assert.Equal("The number of questions per page.", InvalidArgumentOf(() => Invitations.CreateInvitations(perPage)));
            // With every limit met, the random questionnaire ID is what fails, and the message
            // names the Questionnaire.
            Assert.Contains("Questionnaire", Assert.Throws<FaultException<InvalidArgument>>(() => Invitations.CreateInvitations(Request())).Detail.Message);
        }

        [Fact]
        public void CreateInvitationsForAHeldQuestionnaireChecksEachUser()
        {
            // Points at a questionnaire the server holds, so validation passes that look-up and
            // goes on to each user.
            var request = Request();
            request.QuestionnaireID = IntegrationHost.PasswordPolicy.ToString();
            request.UserData = new[] { new UserData { UserID = Guid.NewGuid().ToString() } };
            // An unknown user ID is refused under the SAM account name argument.
            Assert.Equal("The SAM account name.", InvalidArgumentOf(() => Invitations.CreateInvitations(request)));
            // A held account passes the server's look-up; its SID is then looked up in Active
            // Directory, which isn't here.
            request.UserData = new[] { new UserData { UserID = IntegrationHost.JDoe.ToString() }, new UserData { UserID = IntegrationHost.ASmith.ToString() } };
            // Requiring UnhandledException here, and not InvalidArgument, together with GetSid in
            // its trace, shows both accounts passed the server's look-up.
            Assert.Contains("ADMembership.GetSid", Assert.Throws<FaultException<UnhandledException>>(() => Invitations.CreateInvitations(request)).Detail.StackTrace);
        }

        [Fact]
        public void DoesUserExistAndGetUserIDAndAddUser()
        {
            // The lower-case domain and the upper-case name still match, so account names are
            // compared regardless of case.
            Assert.True(Users.DoesUserExist("example\\JDOE"));
            // Returns the guid stored for the account in accounts.xml.
            Assert.Equal(IntegrationHost.ASmith, Users.GetUserID("EXAMPLE\\asmith"));
            Assert.Equal("The SAM account name.", InvalidArgumentOf(() => Users.DoesUserExist("")));
            Assert.Equal("The SAM account name.", InvalidArgumentOf(() => Users.GetUserID(null)));
            // All three operations report the same argument name for an empty or null SAM account
            // name.
            Assert.Equal("The SAM account name.", InvalidArgumentOf(() => Users.AddUser(new ADAccountInfo { SAMAccountName = "" })));
        }

        [Fact]
        public void WebPortalAddressesComeFromTheRegistryAndIIS()
        {
            // The addresses join the https binding's host and port (am.example.test:8443) with the
            // portal and admin names in the registry; the admin portal address is the admin base
            // plus /admin.
            Assert.Equal("https://am.example.test:8443/RA_portal", WebUri.GetCCSAMEndUserWebPortalURI());
            Assert.Equal("https://am.example.test:8443/AM_admin/admin", WebUri.GetCCSAMAdminWebPortalURI());
            Assert.Equal("https://am.example.test:8443/AM_admin", WebUri.GetCCSAMAdminBaseUrl());
        }

        [Fact]
        public void GetHostInfo()
        {
            HostInfo info = WebUri.GetHostInfo();
            // Name is this machine's name, and HostHeaders holds the single header from the site's
            // https binding.
            Assert.Equal(Environment.MachineName, info.Name);
            Assert.Equal(new List<string> { "am.example.test" }, info.HostHeaders);
        }

        [Fact]
        public void RegisterTrustedHostAddsThenUpdatesTheHostInTheWebPortalConfig()
        {
            // The second call changes the name and the case of the FQDN and sends no headers; one
            // entry is left afterwards, named web-01, with the first call's alias, so FQDNs match
            // regardless of case and an update keeps aliases it isn't given.
            WebUri.RegisterTrustedHost(new HostInfo { Name = "web01", FQDN = "web01.example.test", HostHeaders = new List<string> { "portal.example.test" } });
            WebUri.RegisterTrustedHost(new HostInfo { Name = "web-01", FQDN = "WEB01.example.test" });

            var config = new XmlDocument();
            config.Load(_host.WebConfig);
            XmlNodeList hosts = config.SelectNodes("configuration/trustedHosts/hosts/add");
            Assert.Equal(1, hosts.Count);
            Assert.Equal("web-01", hosts[0].Attributes["name"].Value);
            Assert.Equal("portal.example.test", hosts[0].SelectSingleNode("aliases/add/@value").Value);
            // Writing trusted hosts keeps unrelated appSettings in place.
            Assert.Equal("kept", config.SelectSingleNode("configuration/appSettings/add[@key='Other']/@value").Value);

            // An FQDN of only whitespace is refused, with the argument named "trustedHost".
            Assert.Equal("trustedHost", InvalidArgumentOf(() => WebUri.RegisterTrustedHost(new HostInfo { Name = "x", FQDN = " " })));
        }
    }
}

namespace RAM.Tests
{
    /// <summary>A caller who is neither a RAM administrator nor a power user.</summary>
    public class DeniedCallerTests : IClassFixture<DeniedCallerTests.PlainUserHost>
    {
        /// <summary>
        /// Needs its own fixture type because fixtures are per class; this host gets no
        /// RAM_PowerUsers line.
        /// </summary>
        public sealed class PlainUserHost : IntegrationHost
        {
            public PlainUserHost() : base(false) { }
        }

        readonly PlainUserHost _host;

        public DeniedCallerTests(PlainUserHost host)
        {
            _host = host;
        }

        [Fact]
        public void ProtectedOperationsAreRefused()
        {
            // AccessDenied is declared on no operation, so the client gets an untyped fault.
            var denied = Assert.ThrowsAny<FaultException>(() => _host.Channel<IRAMQuestionnaireService>("QuestionnaireService").FindQuestionnairesByName("Password policy"));
            // Ruling out the validator's fault shows the refusal came before the arguments were
            // checked.
            Assert.IsNotType<FaultException<InvalidArgument>>(denied);
            var web = _host.Channel<IWebURIProviderService>("WebURIProviderService");
            // On the web URI service the refusal arrives as a typed fault carrying
            // UnauthorizedAccessException.
            Assert.Throws<FaultException<UnauthorizedAccessException>>(() => web.RegisterTrustedHost(new HostInfo { Name = "web01", FQDN = "web01.example.test" }));
        }
    }
}
