/*
 * Drives DBSelectControl on a shown form the way the wizard does, then follows the connection
 * string and the InputsValidated events as the server, database, login and SSL choices change.
 * Each event's value is appended to a list, and the last entry shows whether the page currently
 * accepts its inputs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AM.Activities;
using AM.UI.Controls;
using CSI.Core;
using Xunit;

namespace RAM.Tests
{
    /// <summary>The database page driven as a wizard page drives it, with a user typing into it (needs a display).</summary>
    public class DatabasePageTests
    {
        [Fact]
        public void TheLoginChoiceAndSslBuildTheConnectionStrings()
        {
            var page = new DBSelectControl
            {
                Context = new ActivityExecutionContext(new PropertyCollection()),
                DatabaseParameters = new DatabaseParameters(DatabaseType.AMDatabse),
                DatabaseType = DatabaseType.AMDatabse
            };
            var validated = new List<bool>();
            page.InputsValidated += (source, valid) => validated.Add(valid);
            var window = new Form();
            window.Controls.Add(page);
            window.Show();

            page.Server = "SQLBOX";
            page.Database = "RAM";
            page.UseSSL = false;
            Assert.Equal("Data Source=SQLBOX;Initial Catalog=RAM;Integrated Security=True;Encrypt=False", page.ConnectionString);
            Assert.True(validated.Last());

            // Switching to SQL Server login without a user or password makes the inputs invalid
            // until both boxes are filled.
            page.SelectAuthentication(Authentication.SqlServerAuthentication);
            Assert.False(validated.Last());
            page.Controls.Find("textBox_UserAccount", true).Single().Text = "ram";
            page.Controls.Find("textBox_Password", true).Single().Text = "s3cret";
            page.UseSSL = true;
            Assert.True(validated.Last());
            Assert.Equal("Data Source=SQLBOX;Initial Catalog=RAM;User ID=ram;Password=s3cret;Encrypt=True", page.ConnectionString);
            // The displayed form of the connection string must not show the password.
            Assert.DoesNotContain("s3cret", page.ConnectionStringToDisplay);

            // A database name made only of a space is treated as missing.
            page.Database = " ";
            Assert.False(validated.Last());
            window.Close();
        }
    }
}
