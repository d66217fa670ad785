using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace RAM.Tests
{
    /// <summary>
    /// Each activity that runs here, started by the installer host example as the installer
    /// framework starts it: its manifest, context, setup and XML properties come from a file.
    /// </summary>
    public class ActivityTests
    {
        readonly string _dir = Run.TempDir();

        /// <summary>Runs the activity with the properties (the inside of the activity element) in a folder of its own.</summary>
        Run Activity(string activityClass, string properties, IDictionary<string, string> env = null, string supportDir = null)
        {
            string file = Path.Combine(_dir, "activity.xml");
            File.WriteAllText(file, "<activity name='" + activityClass + "'>" + properties + "</activity>");
            return Run.Start("InstallerHost.exe", _dir, env, activityClass, file);
        }

        string Path_(params string[] parts)
        {
            var all = new List<string> { _dir };
            all.AddRange(parts);
            return Path.Combine(all.ToArray());
        }

        static string Bag(string name, string value)
        {
            return "<property name='" + name + "' value='" + value + "'/>";
        }

        [Fact]
        public void BackupFilesCopiesEachFileIntoItsFolder()
        {
            Directory.CreateDirectory(Path_("app"));
            File.WriteAllText(Path_("app", "web.config"), "settings");

            var run = Activity("AM.Activities.BackupFiles", "<xml name='CSI.CSM.BackupFiles'>" +
                "<BackupFile FilePath='" + Path_("app", "web.config") + "' BackupFolder='" + Path_("backup") + "'/>" +
                "<BackupFile FilePath='" + Path_("app", "missing.config") + "' BackupFolder='" + Path_("backup") + "'/></xml>");

            Assert.Contains("Result: Success", run.Output);
            Assert.Equal("settings", File.ReadAllText(Path_("backup", "web.config")));
            var blocked = Activity("AM.Activities.BackupFiles", "<xml name='CSI.CSM.BackupFiles'>" +
                "<BackupFile FilePath='" + Path_("app", "web.config") + "' BackupFolder='" + Path_("app", "web.config", "sub") + "'/></xml>");
            Assert.Contains("Result: Failure", blocked.Output);
        }

        [Fact]
        public void RestoreFilesMovesEachFileBackEvenWhenReadOnly()
        {
            Directory.CreateDirectory(Path_("backup"));
            File.WriteAllText(Path_("backup", "web.config"), "saved");
            File.SetAttributes(Path_("backup", "web.config"), FileAttributes.ReadOnly);

            var run = Activity("AM.Activities.RestoreFiles", "<xml name='CSI.CSM.RestoreFiles'>" +
                "<RestoreFile FilePath='" + Path_("backup", "web.config") + "' RestoreFolder='" + Path_("app") + "'/></xml>");

            Assert.Contains("Result: Success", run.Output);
            Assert.Equal("saved", File.ReadAllText(Path_("app", "web.config")));
            Assert.False(File.Exists(Path_("backup", "web.config")));
        }

        [Fact]
        public void CopyDocumentationCopiesTheMatchesAndUninstallRemovesThem()
        {
            Directory.CreateDirectory(Path_("media"));
            File.WriteAllText(Path_("media", "guide.pdf"), "pdf");
            File.WriteAllText(Path_("media", "notes.txt"), "txt");
            File.WriteAllText(Path_("media", "setup.exe"), "exe");
            string documentation = "<manifest>" + Bag("Documentation", "${CSI.MediaPath}/*.pdf|${CSI.MediaPath}/*.txt;" + Path_("docs")) + "</manifest>";

            Assert.Contains("Result: Success", Activity("AM.Activities.CopyDocumentation", documentation + "<bag>" + Bag("CSI.MediaPath", Path_("media")) + "</bag>").Output);
            Assert.Equal(new[] { "guide.pdf", "notes.txt" }, Array.ConvertAll(Directory.GetFiles(Path_("docs")), f => Path.GetFileName(f)).OrderBy());

            Assert.Contains("Result: Success", Activity("AM.Activities.CopyDocumentation", documentation + "<bag>" + Bag("CSI.MediaPath", Path_("media")) + Bag("CSI.InstallMode", "Uninstall") + "</bag>").Output);
            Assert.False(Directory.Exists(Path_("docs")));
        }

        [Fact]
        public void SetDatabaseParametersPropertiesRefusesASetupThatHasThemAlready()
        {
            const string parameters = "<xml name='CSI.CSM.AM.DBParams'><DBParams Server='SQLBOX' DatabaseName='RAM' AuthenticationType='WindowsAuthentication' UseSSL='False'/></xml>";
            var run = Activity("AM.Activities.SetDatabaseParametersProperties", parameters);
            Assert.Contains("Result: Success", run.Output);
            Assert.Contains("DatabaseName: RAM", run.Output);

            var again = Activity("AM.Activities.SetDatabaseParametersProperties", parameters + "<bag>" + Bag("CSI.AM.DBParams.Server", "SQLBOX") + "</bag>");
            Assert.Contains("Result: Failure", again.Output);
            Assert.Contains("Status: FatalError", again.Output);
        }

        [Fact]
        public void TheInstalledSuiteMustReachTheMinimumVersion()
        {
            string key = Path_("registry", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", "suite");
            Directory.CreateDirectory(key);
            var env = new Dictionary<string, string> { { "MONO_REGISTRY_PATH", Path_("registry") } };
            string properties = "<bag>" + Bag("CSI.CCSProduct", "Suite") + "</bag><context>" + Bag("CSI.MinCCSSuiteVersion", "11.1") + "</context>";

            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"SuiteVersion\"\ntype=\"string\">11.0.1</value>\n</values>\n");
            var older = Activity("AM.Activities.ValidateMinCCSVersion", properties, env);
            Assert.Contains("Result: Failure", older.Output);
            Assert.Contains("The installed suite is older than the required version 11.1.", older.Output);

            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"SuiteVersion\"\ntype=\"string\">11.10.0</value>\n</values>\n");
            Assert.Contains("Result: Success", Activity("AM.Activities.ValidateMinCCSVersion", properties, env).Output);
        }

        [Fact]
        public void CheckRunningConsolePassesWhenTheConsoleIsNotRunning()
        {
            Assert.Contains("Result: Success", Activity("AM.Activities.CheckRunningConsole", "").Output);
        }

        [Fact]
        public void ContentStartUpActivitySucceeds()
        {
            Assert.Contains("Result: Success", Activity("AM.Content.Activities.ContentStartUpActivity", "").Output);
        }

        [Fact]
        public void SqlScriptActivitiesCompleteWithNothingToRunAndFailOnABadEntry()
        {
            var run = Activity("AM.Activities.ExecuteSQLScriptActivity", "");
            Assert.Contains("Result: Success", run.Output);
            Assert.Contains("StatusText: Complete", run.Output);

            var content = Activity("AM.Content.Activities.ExecuteQuestionaireSQLScript", "<xml name='CSI.CSM.ExecSQLScripts'><SQLScript Script='" + Path_("missing.sql") + "' ConnectionString='Data Source=127.0.0.1,1'/></xml>");
            Assert.Contains("Result: Success", content.Output);

            File.WriteAllText(Path_("q.sql"), "SELECT 1\nGO\n");
            var unreachable = Activity("AM.Content.Activities.ExecuteQuestionaireSQLScript", "<xml name='CSI.CSM.ExecSQLScripts'><SQLScript Script='" + Path_("q.sql") + "' ConnectionString='Data Source=127.0.0.1,1;User ID=a;Password=b;Connect Timeout=1'/></xml>");
            Assert.Contains("Result: Failure", unreachable.Output);
            Assert.DoesNotContain("FailureMessage: \n", unreachable.Output);
        }

        [Fact]
        public void ImportContentSkipsAMissingFile()
        {
            var run = Activity("AM.Activities.ImportContent", "<xml name='CSI.AM.ImportContent'><Content File='" + Path_("missing.xmlq") + "' ConnectionString='Data Source=127.0.0.1,1'/></xml>");
            Assert.Contains("Result: Success", run.Output);
        }
    }

    static class Sorting
    {
        public static string[] OrderBy(this string[] values)
        {
            Array.Sort(values, StringComparer.Ordinal);
            return values;
        }
    }
}
