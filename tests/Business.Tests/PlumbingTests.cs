/*
 * Checks the XML helpers that build procedure arguments, and how several business objects pass
 * through the data portal with no database: where a call reaches the database, the test expects a
 * SqlException to show it got that far. Both classes share the "database" collection, so xUnit
 * does not run them in parallel with each other. The last class reads the default host and port of
 * the data-portal client proxy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Alvovio.AM.Business;
using Alvovio.AM.Business.DTO;
using Alvovio.AM.Business.Utils;
using Csla.Data;
using Xunit;

namespace RAM.Tests
{
    /// <summary>The XML helpers that build procedure arguments.</summary>
    [Collection("database")]
    public class PlumbingTests
    {
        [Fact]
        public void IdListsBecomeXml()
        {
            Guid id = Guid.NewGuid();
            // Each item becomes an ID element inside one IDs root, with a Guid in its default
            // string form; an empty list gives an empty string, not an empty root.
            Assert.Equal("<IDs><ID>a</ID><ID>b</ID></IDs>", Helper.GenerateXMLOfIDList(new List<string> { "a", "b" }));
            Assert.Equal("<IDs><ID>" + id + "</ID></IDs>", Helper.GenerateXMLOfIDList(new List<Guid> { id }));
            Assert.Equal("", Helper.GenerateXMLOfIDList(new List<string>()));
            // IsGuid is used as a regex pattern, and it accepts a Guid wrapped in braces.
            Assert.Matches(Helper.IsGuid, "{" + id + "}");
            Assert.DoesNotMatch(Helper.IsGuid, "not-a-guid");
        }

        [Fact]
        public void ObjectsGoToAndFromXmlAndXPathReadsTheFirstMatch()
        {
            Assert.Contains("<Type>RunOnce</Type>", Helper.SerializeToXML(new ScheduleInfo { Type = ScheduleType.RunOnce }));
            Assert.Equal(ScheduleType.RunOnce, Helper.DeserializeFromXML<ScheduleInfo>("<ScheduleInfo><Type>RunOnce</Type></ScheduleInfo>").Type);

            // Both b nodes match, but only the first one's text is returned; no match gives an
            // empty string.
            Assert.Equal("1", Helper.GetValueOfNodeFromXMLForXPATH("<a><b>1</b><b>2</b></a>", "/a/b"));
            Assert.Equal("", Helper.GetValueOfNodeFromXMLForXPATH("<a/>", "/a/b"));
        }
    }

    /// <summary>How 007's business objects go through the data portal, without a database.</summary>
    [Collection("database")]
    public class DataPortalTests
    {
        [Fact]
        public void AChildFetchedFromAReaderIsOld()
        {
            var table = new DataTable();
            table.Columns.Add("LanguageName");
            table.Columns.Add("LanguageCode");
            table.Rows.Add("English", DBNull.Value);
            // Read must be called first so the reader sits on the row; SafeDataReader turns the
            // DBNull code into null.
            var reader = new SafeDataReader(table.CreateDataReader());
            reader.Read();

            Languages language = Languages.GetLanguages(reader);

            // An object loaded from a reader is marked as not new, so CSLA treats it as an
            // existing row.
            Assert.False(language.IsNew);
            Assert.Equal("English", language.LanguageName);
            Assert.Null(language.LanguageCode);
        }

        [Fact]
        public void SavingAListRunsItsUpdateAgainstTheDatabase()
        {
            UserDetailList list = UserDetailList.NewUserDetailList();
            list.AddNew().Detail = "phone";

            // Saving a list that holds a new child reaches its database update, which fails here
            // with SqlException.
            Assert.Throws<SqlException>(() => list.Save());
        }

        [Fact]
        public void AnInvitationForAChosenRecipientLooksThatUserUpInsteadOfMakingABlankOne()
        {
            invitations invitation = invitations.Newinvitations();
            invitation.UserGUID = Guid.NewGuid();

            // With UserGUID set, reading User looks the user up in the database, which fails here,
            // instead of building a blank user.
            Assert.Throws<SqlException>(() => invitation.User);
        }
    }
}

namespace RAM.Tests
{
    public class DataPortalServerTests
    {
        [Fact]
        public void WithoutHostnameAndPortTheDataPortalServerIsThisMachineOnPort1977()
        {
            var proxy = new RAMServices.Client.RAMCSLAWcfProxy();
            // With no hostname or port configured, the proxy falls back to this machine's name and
            // port 1977.
            Assert.Equal(System.Environment.MachineName, proxy.GetAppServerName());
            Assert.Equal("1977", proxy.GetAppServerPort());
        }
    }
}
