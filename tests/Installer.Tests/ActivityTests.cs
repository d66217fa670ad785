/*
 * Runs each installer activity as its own InstallerHost.exe process, then checks the lines it
 * prints and what it did on disk. Each test writes an activity.xml whose root names the activity
 * class and whose body holds manifest, bag, context, registered-activity and XML properties. The
 * test then searches the output for "Result:", "Status:" and "Changed:" lines. Helpers build a
 * file-based Mono registry and a fake msiexec inside the test's folder, and both reach the child
 * process only through the environment dictionary passed to Activity.
 */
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
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets a fresh folder and
        /// no files are shared between tests.
        /// </summary>
        readonly string _dir = Run.TempDir();

        /// <summary>Runs the activity with the properties (the inside of the activity element) in a folder of its own.</summary>
        Run Activity(string activityClass, string properties, IDictionary<string, string> env = null, string supportDir = null)
        {
            // Every call overwrites the same activity.xml, so a test that runs two activities
            // reuses the file with new contents.
            string file = Path.Combine(_dir, "activity.xml");
            // Nothing is escaped here, so properties must already be a well-formed XML fragment
            // that fits inside the activity element.
            File.WriteAllText(file, "<activity name='" + activityClass + "'>" + properties + "</activity>");
            // The class name and the file path are passed as two arguments, and the child starts
            // in _dir with the extra environment if one is given.
            return Run.Start("InstallerHost.exe", _dir, env, activityClass, file);
        }

        string Path_(params string[] parts)
        {
            // Every path is rooted at the test's folder; for example, Path_("app", "web.config")
            // gives _dir/app/web.config.
            var all = new List<string> { _dir };
            all.AddRange(parts);
            return Path.Combine(all.ToArray());
        }

        static string Bag(string name, string value)
        {
            // The attributes use single quotes, so a value containing an apostrophe would end the
            // attribute early.
            return "<property name='" + name + "' value='" + value + "'/>";
        }

        /// <summary>Writes string values into a key under HKLM\SOFTWARE of the test's own Mono registry; returns that registry's environment.</summary>
        Dictionary<string, string> Registry(string key, params string[] nameValues)
        {
            // Each key is a folder under registry/LocalMachine/software holding a values.xml, and
            // slashes in key nest further folders.
            string dir = Path.Combine(Path_("registry", "LocalMachine", "software"), key);
            Directory.CreateDirectory(dir);
            string values = "";
            // nameValues alternates names and values, so its length must be even;
            // ("CacheDirectory", "/srv/cache") gives one string value element.
            for (int i = 0; i < nameValues.Length; i += 2)
                values += "<value name=\"" + nameValues[i] + "\"\ntype=\"string\">" + nameValues[i + 1] + "</value>\n";
            // This replaces any values written earlier for the same key, while other keys stay
            // untouched.
            File.WriteAllText(Path.Combine(dir, "values.xml"), "<values>\n" + values + "</values>\n");
            // The dictionary only points at the registry root, so several calls build one shared
            // registry and any of the returned dictionaries reaches all the keys.
            return new Dictionary<string, string> { { "MONO_REGISTRY_PATH", Path_("registry") } };
        }

        /// <summary>A msiexec first on the PATH that writes its arguments, one a line, to bin/args.txt and exits with 0.</summary>
        Dictionary<string, string> Msiexec()
        {
            // The file is named msiexec.exe but is a shell script, so chmod is needed before the
            // shell can run it by that name.
            Directory.CreateDirectory(Path_("bin"));
            // printf '%s\n' "$@" writes each argument on its own line, so an argument containing
            // spaces stays one line in args.txt; the script's exit status is printf's.
            File.WriteAllText(Path_("bin", "msiexec.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
            Run.Launch("chmod", _dir, null, "+x", Path_("bin", "msiexec.exe"));
            // Putting bin first on the PATH makes this msiexec the one found; the PATH entries are
            // joined with ':' as on Unix.
            return new Dictionary<string, string> { { "PATH", Path_("bin") + ":" + Environment.GetEnvironmentVariable("PATH") } };
        }

        [Fact]
        public void BackupFilesCopiesEachFileIntoItsFolder()
        {
            Directory.CreateDirectory(Path_("app"));
            File.WriteAllText(Path_("app", "web.config"), "settings");

            // The second entry names a file that does not exist, yet the expected result is still
            // Success, so a missing source does not fail the run.
            var run = Activity("AM.Activities.BackupFiles", "<xml name='CSI.CSM.BackupFiles'>" +
                "<BackupFile FilePath='" + Path_("app", "web.config") + "' BackupFolder='" + Path_("backup") + "'/>" +
                "<BackupFile FilePath='" + Path_("app", "missing.config") + "' BackupFolder='" + Path_("backup") + "'/></xml>");

            Assert.Contains("Result: Success", run.Output);
            Assert.Equal("settings", File.ReadAllText(Path_("backup", "web.config")));
            // The backup folder is asked for beneath an existing file, so it cannot be created and
            // the activity must report Failure.
            var blocked = Activity("AM.Activities.BackupFiles", "<xml name='CSI.CSM.BackupFiles'>" +
                "<BackupFile FilePath='" + Path_("app", "web.config") + "' BackupFolder='" + Path_("app", "web.config", "sub") + "'/></xml>");
            Assert.Contains("Result: Failure", blocked.Output);
        }

        [Fact]
        public void RestoreFilesMovesEachFileBackEvenWhenReadOnly()
        {
            Directory.CreateDirectory(Path_("backup"));
            File.WriteAllText(Path_("backup", "web.config"), "saved");
            // The source is made read-only so the test shows the move still succeeds; afterwards
            // the source is gone and its text is in app.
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
            // The Documentation value lists patterns separated by '|', then ';' and the target
            // folder; ${CSI.MediaPath} is expanded from the bag, and setup.exe matches neither
            // pattern.
            string documentation = "<manifest>" + Bag("Documentation", "${CSI.MediaPath}/*.pdf|${CSI.MediaPath}/*.txt;" + Path_("docs")) + "</manifest>";

            Assert.Contains("Result: Success", Activity("AM.Activities.CopyDocumentation", documentation + "<bag>" + Bag("CSI.MediaPath", Path_("media")) + "</bag>").Output);
            // Directory.GetFiles promises no order, so the names are sorted ordinally before they
            // are compared.
            Assert.Equal(new[] { "guide.pdf", "notes.txt" }, Array.ConvertAll(Directory.GetFiles(Path_("docs")), f => Path.GetFileName(f)).OrderBy());

            // With CSI.InstallMode set to Uninstall, the same properties remove the whole docs
            // folder, not just the copied files.
            Assert.Contains("Result: Success", Activity("AM.Activities.CopyDocumentation", documentation + "<bag>" + Bag("CSI.MediaPath", Path_("media")) + Bag("CSI.InstallMode", "Uninstall") + "</bag>").Output);
            Assert.False(Directory.Exists(Path_("docs")));
        }

        [Fact]
        public void SetDatabaseParametersPropertiesStoresTheControlFileValuesOnce()
        {
            // Each DBParams attribute is expected to become a bag property named CSI.AM.DBParams
            // plus the attribute name.
            const string parameters = "<xml name='CSI.CSM.AM.DBParams'><DBParams Server='SQLBOX' DatabaseName='RAM' AuthenticationType='WindowsAuthentication' UseSSL='False'/></xml>";
            var run = Activity("AM.Activities.SetDatabaseParametersProperties", parameters);
            Assert.Contains("Result: Success", run.Output);
            Assert.Contains("Changed: bag CSI.AM.DBParams.DatabaseName: RAM", run.Output);

            // Once CSI.AM.DBParams.Server is already in the bag, a second run is a fatal error
            // rather than an overwrite.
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

            // The versions are compared part by part as numbers, not as text: 11.0.1 is older than
            // 11.1, and 11.10.0 is newer because 10 > 1 in the second part.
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
            // Succeeds because no console process is running on the test machine.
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
            // With no ExecSQLScripts XML there is nothing to run, and the activity still reports
            // Complete.
            var run = Activity("AM.Activities.ExecuteSQLScriptActivity", "");
            Assert.Contains("Result: Success", run.Output);
            Assert.Contains("StatusText: Complete", run.Output);

            // The script file does not exist, and each of the three script activities must report
            // Failure for that entry.
            string missing = "<xml name='CSI.CSM.ExecSQLScripts'><SQLScript Script='" + Path_("missing.sql") + "' ConnectionString='Data Source=127.0.0.1,1'/></xml>";
            Assert.Contains("Result: Failure", Activity("AM.Content.Activities.ExecuteQuestionaireSQLScript", missing).Output);
            Assert.Contains("Result: Failure", Activity("AM.Content.Activities.ExecuteQuestionaireSQLScriptNoTrans", missing).Output);
            Assert.Contains("Result: Failure", Activity("AM.Activities.ExecuteSQLScriptActivity", "<bag>" + Bag("AM.Server.Expanded.SupportDir", _dir) + "</bag>" + missing).Output);

            // The script itself is valid, and the one-second connect timeout makes the run fail at
            // the connection instead of waiting.
            File.WriteAllText(Path_("q.sql"), "SELECT 1\nGO\n");
            var unreachable = Activity("AM.Content.Activities.ExecuteQuestionaireSQLScript", "<xml name='CSI.CSM.ExecSQLScripts'><SQLScript Script='" + Path_("q.sql") + "' ConnectionString='Data Source=127.0.0.1,1;User ID=a;Password=b;Connect Timeout=1'/></xml>");
            Assert.Contains("Result: Failure", unreachable.Output);
            // The failure must carry a message: the text after "FailureMessage: " must be more
            // than a bare newline.
            Assert.DoesNotContain("FailureMessage: \n", unreachable.Output);
        }

        [Fact]
        public void ImportContentFailsOnAMissingFile()
        {
            var run = Activity("AM.Activities.ImportContent", "<xml name='CSI.AM.ImportContent'><Content File='" + Path_("missing.xmlq") + "' ConnectionString='Data Source=127.0.0.1,1'/></xml>");
            Assert.Contains("Result: Failure", run.Output);
        }

        [Fact]
        public void CheckCCSAMAdminRoleRefusesAUserOutsideTheGroup()
        {
            // Depends on the account running the tests being outside the RAM_Administrators group.
            var run = Activity("AM.Activities.CheckCCSAMAdminRole", "");
            Assert.Contains("Result: Failure", run.Output);
            Assert.Contains("You must be a member of the RAM_Administrators group", run.Output);
        }

        [Fact]
        public void MappingMSIToCABRecordsThePresentFeaturesAndTheirContent()
        {
            // The content folder holds one top-level file and two files in a subfolder, so the
            // test can show which file names become features.
            string content = Path_("install", "Application Server", "PlatformContent", "ESM", "windows");
            Directory.CreateDirectory(Path.Combine(content, "sub"));
            File.WriteAllText(Path.Combine(content, "Policy.xml"), "");
            File.WriteAllText(Path.Combine(content, "sub", "Audit.xml"), "");
            File.WriteAllText(Path.Combine(content, "sub", "TargetTypes.xml"), "");
            string setup = "<context>" + Bag("CSI.InstalledVersion", "11.1") + Bag("CSI.InstallDir", Path_("install")) + "</context>" +
                "<bag>" + Bag("CSI.CabPackageStatesManifest", Path_("states", "CabPackageStates.xml")) + "</bag>" +
                "<registered name='AM.Install' state='Succeeded'><registered name='ServerFeature' state='PresentAndGood'/>" +
                "<registered name='Docs' state='NotPresent'><registered name='ESMPlatformContentFeature' state='PresentAndGood'/></registered></registered>";

            // The features under AM.Install are recorded in CabPackageStates.xml under CabPackage
            // Server, taken from CacheDir, and carry the version from CSI.InstalledVersion.
            Assert.Contains("Result: Success", Activity("AM.Activities.MappingMSIToCAB", setup + "<xml name='CSI.CSM.MapMSIToCAB'><MapMSIToCAB MSIActivityName='AM.Install' CacheDir='Server'/></xml>").Output);
            var states = new XmlDocument();
            states.Load(Path_("states", "CabPackageStates.xml"));
            var features = new List<string>();
            foreach (XmlAttribute name in states.SelectNodes("CabPackageStates/CabPackage[@Name='Server']/Feature[@Version='11.1']/@Name"))
                features.Add(name.Value);
            // Expected order: ServerFeature, then ESMPlatformContentFeature as Unix and Windows
            // entries, then Policy and Audit from the file names. TargetTypes and the NotPresent
            // Docs are left out, though Docs' present child is kept.
            Assert.Equal(new[] { "ServerFeature", "ESMPlatformContentFeatureForUnix", "ESMPlatformContentFeatureForWindows", "Policy", "Audit" }, features);

            // Without a MapMSIToCAB element the XML is rejected and the activity fails.
            var malformed = Activity("AM.Activities.MappingMSIToCAB", setup + "<xml name='CSI.CSM.MapMSIToCAB'><Mapping/></xml>");
            Assert.Contains("Result: Failure", malformed.Output);
        }

        [Fact]
        public void ContentMaintenanceSetsTheCabActivitiesOfTheCachedManifestAndTheirChildren()
        {
            Directory.CreateDirectory(Path_("cache", "Content"));
            // Only Cab packages are acted on; as the assertions show, Policies.cab matches
            // AM.Policies.CABActivity, while Other.cab has no registered activity to change.
            File.WriteAllText(Path_("cache", "Content", "Content.Setup.Manifest.xml"), "<Packages><Package Type='Cab' File='Policies.cab'/><Package Type='Msi' File='Server.msi'/><Package Type='Cab' File='Other.cab'/></Packages>");

            var run = Activity("AM.Activities.ContentMaintenance", "<manifest>" + Bag("EnableFeatures", "false") + Bag("VisibleFeatures", "true") + "</manifest>" +
                "<bag>" + Bag("CSI.CachePath", Path_("cache")) + "</bag><registered name='AM.Policies.CABActivity'><registered name='PolicyFeature'/></registered><registered name='AM.Server.CABActivity'/>");

            Assert.Contains("Result: Success", run.Output);
            // The manifest's EnableFeatures and VisibleFeatures values are applied to the matched
            // activity and to each registered child under it.
            Assert.Contains("Changed: activity AM.Policies.CABActivity: Enabled=False Visible=True", run.Output);
            Assert.Contains("Changed: activity PolicyFeature: Enabled=False Visible=True", run.Output);
            // Server.msi is an Msi package, so AM.Server.CABActivity must not appear in any
            // Changed line.
            Assert.DoesNotContain("AM.Server.CABActivity:", run.Output);
        }

        [Fact]
        public void InitContentTakesTheInstalledServersFoldersOrFails()
        {
            string product = Bag("AM.Core.ProductName", "RAM Server");
            // With no registry keys present, the activity cannot find the installed server and
            // fails.
            Assert.Contains("Result: Failure", Activity("AM.Activities.InitContent", "<bag>" + product + "</bag>").Output);

            // The uninstall key is named after AM.Core.ProductName in lower case and supplies
            // CacheDirectory; the other key supplies InstallDirectory.
            Registry(@"microsoft/windows/currentversion/uninstall/ram server", "CacheDirectory", "/srv/cache");
            var run = Activity("AM.Activities.InitContent", "<bag>" + product + "</bag>", Registry("alvovio/responseassessmentserver", "InstallDirectory", "/srv/ram"));
            Assert.Contains("Result: Success", run.Output);
            Assert.Contains("Changed: bag CSI.InstallDir: /srv/ram", run.Output);
            Assert.Contains("Changed: bag CSI.CachePath: /srv/cache", run.Output);
            Assert.Contains("Changed: bag CSI.CopyCache: False", run.Output);
        }

        [Fact]
        public void UpdateLicenseVersionForContentRaisesTheListedFeaturesLicences()
        {
            string licenses = "<license feature='Policies' version='10.0' prompt='10.0'/><license feature='Other' version='10.0' prompt='10.0'/>";
            // "Missing" has no license element, and listing it must not fail the run; Other is not
            // listed, so it stays at 10.0.
            var run = Activity("AM.Activities.UpdateLicenseVersionForContent", "<manifest>" + Bag("AM_FeatureList", "Policies;Missing") + "</manifest>" +
                "<bag>" + Bag("CSI.InstalledVersion", "11.10.10000.1000") + "</bag>" + licenses);
            // For installed version 11.10.10000.1000, the expected values are LicenseVersion 11.0
            // and PromptLicenseVersion 11.1.
            Assert.Contains("Changed: license Policies[0]: LicenseVersion=11.0 PromptLicenseVersion=11.1", run.Output);
            Assert.DoesNotContain("license Other", run.Output);

            var older = Activity("AM.Activities.UpdateLicenseVersionForContent", "<manifest>" + Bag("AM_FeatureList", "Policies") + "</manifest>" +
                "<bag>" + Bag("CSI.InstalledVersion", "11.2") + "</bag>" + licenses);
            // For installed version 11.2, LicenseVersion still becomes 11.0, but
            // PromptLicenseVersion is expected to stay at 10.0.
            Assert.Contains("Changed: license Policies[0]: LicenseVersion=11.0 PromptLicenseVersion=10.0", older.Output);
        }

        [Fact]
        public void DeleteContentUninstallkeyRemovesTheContentVersionOnly()
        {
            // Two values share one key so the test can show that only ContentVersion is removed.
            var env = Registry(@"microsoft/windows/currentversion/uninstall/ram server", "ContentVersion", "11.1", "CacheDirectory", "/srv/cache");
            Assert.Contains("Result: Success", Activity("AM.Activities.DeleteContentUninstallkey", "<bag>" + Bag("AM.Core.ProductName", "RAM Server") + "</bag>", env).Output);
            string values = File.ReadAllText(Path.Combine(Path_("registry", "LocalMachine", "software"), @"microsoft/windows/currentversion/uninstall/ram server", "values.xml"));
            Assert.DoesNotContain("ContentVersion", values);
            Assert.Contains("CacheDirectory", values);
        }

        [Fact]
        public void BackupRestoreActivityKeepsTheLegacyRepositoryOnTheMediaAndRestoresIt()
        {
            Directory.CreateDirectory(Path_("legacy", "Repository", "evidence"));
            File.WriteAllText(Path_("legacy", "Repository", "evidence", "a.txt"), "kept");
            string media = Bag("CSI.MediaPath", Path_("media"));

            // Backup copies the legacy Repository tree into BackupDir on the media path; Restore
            // then copies it from there into the new install folder, so both runs must share the
            // same media path.
            Assert.Contains("Result: Success", Activity("AM.Activities.BackupRestoreActivity", "<manifest>" + Bag("BackupRestore", "Backup") + "</manifest><bag>" + media + Bag("CSI.Lagecy.Server.InstallDir", Path_("legacy")) + "</bag>").Output);
            Assert.Equal("kept", File.ReadAllText(Path_("media", "BackupDir", "Repository", "evidence", "a.txt")));
            Assert.Contains("Result: Success", Activity("AM.Activities.BackupRestoreActivity", "<manifest>" + Bag("BackupRestore", "Restore") + "</manifest><bag>" + media + Bag("CSI.Server.InstallDir", Path_("new")) + "</bag>").Output);
            Assert.Equal("kept", File.ReadAllText(Path_("new", "Repository", "evidence", "a.txt")));
        }

        [Fact]
        public void DetectInstallSourceLocationTakesTheCachePath()
        {
            // The bag's CSI.CachePath value becomes CSI.SourcePath unchanged.
            Assert.Contains("Changed: bag CSI.SourcePath: /srv/cache", Activity("AM.Activities.DetectInstallSourceLocation", "<bag>" + Bag("CSI.CachePath", "/srv/cache") + "</bag>").Output);
        }

        [Fact]
        public void EnableSymHelpUninstallActivityEnablesTheRegisteredUninstall()
        {
            var run = Activity("AM.Activities.EnableSymHelpUninstallActivity", "<registered name='CSI.CSM.SymHelp.UnInstall' enabled='false'/>");
            // The registered uninstall activity starts disabled, and the run must switch it to
            // Enabled=True.
            Assert.Contains("Changed: activity CSI.CSM.SymHelp.UnInstall: Enabled=True", run.Output);
        }

        [Fact]
        public void ShowWarningMessageOnAddFeaturePageActivityWarnsOnlyWhenContentIsSelected()
        {
            // The registered entries differ in state, install and visible flags; in both runs
            // every name except Content.Install is in the sequence.
            string registered = "<registered name='AM.Install' state='NotInstalled' install='true'/><registered name='Hidden.Install' state='NotInstalled' install='true' visible='false'/>" +
                "<registered name='Done.Install' state='Succeeded' install='true'/><registered name='Other' state='NotInstalled'/><registered name='Content.Install' state='NotInstalled' install='true'/>";
            string sequence = "<activity name='AM.Install'/><activity name='Hidden.Install'/><activity name='Done.Install'/><activity name='Other'/>";

            // The first run has no Content.Install in the sequence, so no warning may be printed.
            var none = Activity("AM.Activities.ShowWarningMessageOnAddFeaturePageActivity", registered + "<sequence name='CSI.Anchor.CSIExecuteSequence'>" + sequence + "</sequence>");
            Assert.Contains("Result: Success", none.Output);
            Assert.DoesNotContain("Content is selected", none.Output);
            // With content selected it shows the warning box (no display here to show it on).
            var content = Activity("AM.Activities.ShowWarningMessageOnAddFeaturePageActivity", registered + "<sequence name='CSI.Anchor.CSIExecuteSequence'>" + sequence + "<activity name='Content.Install'/></sequence>");
            Assert.Contains("Content is selected : Content.Install", content.Output);
        }

        [Fact]
        public void InstallSymHelpHandsMsiexecTheDetectedParametersExpanded()
        {
            // The install parameters reference ${AM.SymHelp.InstallDir}, which must be expanded
            // before msiexec is called; the quotes around it do not reach msiexec.
            var run = Activity("AM.Activities.InstallSymHelp", "<bag>" + Bag("CSI.LogsFolderPath", Path_("logs")) + Bag("AM.SymHelp.MSI", Path_("media", "Help.msi")) +
                Bag("AM.SymHelp.InstallParams", "INSTALLDIR=\"${AM.SymHelp.InstallDir}\"") + Bag("AM.SymHelp.InstallDir", "/opt/help") + "</bag>", Msiexec());
            Assert.Contains("Result: Success", run.Output);
            // Expected argument order: quiet mode, a verbose log in the logs folder, /i with the
            // package, then the expanded parameters.
            Assert.Equal(new[] { "/quiet", "/l*v", Path_("logs", "AlvovioHelpInstall.log"), "/i", Path_("media", "Help.msi"), "INSTALLDIR=/opt/help" }, File.ReadAllLines(Path_("bin", "args.txt")));
        }

        [Fact]
        public void UninstallSymHelpDeletesTheContentUnregistersAndUninstalls()
        {
            Directory.CreateDirectory(Path_("help", "CCS_AM", "en"));
            // The key holds two values, so the test can show that only the CCS_AM registration is
            // removed.
            var env = Registry("alvovio/symhelp", "CCS_AM", "registered", "Other", "kept");
            // Activity takes a single environment dictionary, so the PATH from the fake msiexec is
            // merged into the registry environment.
            foreach (var path in Msiexec()) env.Add(path.Key, path.Value);

            var run = Activity("AM.Activities.UninstallSymHelp", "<bag>" + Bag("CSI.LogsFolderPath", Path_("logs")) + Bag("AM.SymHelp.ContentDir.CCS", Path_("help", "CCS_AM")) +
                Bag("AM.SymHelp.MSI.ProductCode", "{11111111-2222-3333-4444-555555555555}") + "</bag>", env);
            Assert.Contains("Result: Success", run.Output);
            Assert.False(Directory.Exists(Path_("help", "CCS_AM")));
            string values = File.ReadAllText(Path_("registry", "LocalMachine", "software", "alvovio", "symhelp", "values.xml"));
            Assert.DoesNotContain("CCS_AM", values);
            Assert.Contains("kept", values);
            // Uninstalling passes /x with the product code instead of a package path, and logs to
            // its own uninstall log.
            Assert.Equal(new[] { "/quiet", "/l*v", Path_("logs", "AlvovioHelpUninstall.log"), "/x", "{11111111-2222-3333-4444-555555555555}" }, File.ReadAllLines(Path_("bin", "args.txt")));
        }

        [Fact]
        public void DatabaseActivitiesRenamesTheFirstScriptThenStartsCreateDb()
        {
            Directory.CreateDirectory(Path_("support"));
            // ReplaceDBName.exe is copied from the build output into the support folder, where the
            // activity runs it.
            File.Copy(Run.Exe("ReplaceDBName.exe"), Path_("support", "ReplaceDBName.exe"));
            // The default name RAM_DB in the first script must be replaced by the chosen database
            // name, as the assertion below checks.
            File.WriteAllText(Path_("support", "webcore_9.sql"), "USE RAM_DB\n");

            var run = Activity("AM.Activities.DatabaseActivities", "<bag>" + Bag("AM.Server.Expanded.SupportDir", Path_("support")) + Bag("CSI.LogsFolderPath", Path_("logs")) +
                Bag("CSI.Defaults.DBParams.AM.DatabaseName", "RAM_DB") + Bag("CSI.AM.DBParams.DatabaseName", "MyDb") + Bag("CSI.AM.DBParams.Server", "SQLBOX") + "</bag>");
            Assert.Equal("USE MyDb\n", File.ReadAllText(Path_("support", "webcore_9.sql")));
            // CreateDb.exe isn't in this repository: the activity stops where it starts it.
            Assert.Contains("Launching " + Path_("support", "CreateDb.exe") + " server=\"SQLBOX\" dbname=\"MyDb\" scriptsdir=\"" + Path_("support") + "\" specfile=\"db_specs.xml\" logfile=\"" + Path_("logs", "AMInstallLog_9.log") + "\" dbcreation=True", run.Output);
            Assert.Contains("Result: Failure", run.Output);
        }
    }

    static class Sorting
    {
        /// <summary>
        /// Sorts in place with ordinal comparison and returns the same array, so the call can sit
        /// inside an Assert.Equal expression.
        /// </summary>
        public static string[] OrderBy(this string[] values)
        {
            Array.Sort(values, StringComparer.Ordinal);
            return values;
        }
    }
}
