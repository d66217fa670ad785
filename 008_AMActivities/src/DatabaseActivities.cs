/*
 * Builds the product database by running two support executables through five fixed stages:
 * version 9, 9 sp, 9 sp2, 10 and 11. In each stage, ReplaceDBName.exe first rewrites one webcore
 * SQL script from the default database name to the target name. CreateDb.exe then runs with that
 * stage's spec file and writes that stage's log file. Paths come from the support directory and
 * logs folder in the shared PropertyBag. Only the first CreateDb run passes dbcreation=True. Any
 * exception stops the remaining stages and makes the activity return Failure.
 */
using System;
using System.IO;

using CSI.Core;
using CSI.Core.Activities;

namespace AM.Activities
{
    public class DatabaseActivities : ActivityInstance
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            Log.Verbose("Running DatabaseActivities");
            try
            {
                // Both folders are read by indexer from the shared PropertyBag; every executable,
                // script and log path below is built from them.
                string mediaPath = PropertyBag.Instance.Properties[ContextProperties.SupportDirectory];
                string logPath = PropertyBag.Instance.Properties[ContextProperties.LogsFolder];

                string ReplaceDBName = Path.Combine(mediaPath, "ReplaceDBName.exe");
                string CreateDb = Path.Combine(mediaPath, "CreateDb.exe");

                // Argument template for ReplaceDBName: the quoted default database name, the
                // quoted target database name, then the quoted script path filled in per stage
                // through {0}. For the first stage the third argument becomes the full path of
                // webcore_9.sql inside the support directory.
                string replace_exe = "\"" + PropertyBag.Instance.Properties[ContextProperties.DefaultDatabaseName] + "\" \"" + PropertyBag.Instance.Properties[ContextProperties.DatabaseName] + "\" \"{0}\" ";

                string webcore_9 = Path.Combine(mediaPath, "webcore_9.sql");
                string webcore_9_SP = Path.Combine(mediaPath, "webcore_9_sp.sql");
                string webcore_9_SP2 = Path.Combine(mediaPath, "webcore_9_sp2.sql");
                string webcore_10 = Path.Combine(mediaPath, "webcore_10.sql");
                string webcore_11 = Path.Combine(mediaPath, "webcore_11.sql");

                // Argument template for CreateDb: the server and database name are fixed once, and
                // each stage fills {0} with its spec file, {1} with its log file and {2} with the
                // scripts directory. The spec file names below are bare names, not combined with
                // any folder.
                string createdb_exe90 = "server=\"" + PropertyBag.Instance.Properties[ContextProperties.ExpandedDbParamsServer] + "\" dbname=\"" + PropertyBag.Instance.Properties[ContextProperties.DatabaseName] + "\" scriptsdir=\"{2}\" specfile=\"{0}\" logfile=\"{1}\"";

                string db_specs = "db_specs.xml";
                string db_specs_sp = "db_specs_sp.xml";
                string db_specs_sp2 = "db_specs_sp2.xml";
                string db_specs_10 = "db_specs_10.xml";
                string db_specs_11 = "db_specs_11.xml";

                // Each stage writes its own log file in the logs folder, so the output of one
                // stage is not mixed with the next.
                string logfile = Path.Combine(logPath, "AMInstallLog_9.log");
                string logfile_sp = Path.Combine(logPath, "AMInstallLog_9_sp.log");
                string logfile_sp2 = Path.Combine(logPath, "AMInstallLog_9_sp2.log");
                string logfile_10 = Path.Combine(logPath, "AMInstallLog_10.log");
                string logfile_11 = Path.Combine(logPath, "AMInstallLog_11.log");

                {
                    // Stage 9: the name replacement runs on webcore_9.sql before CreateDb is run
                    // with db_specs.xml.
                    string parameters = string.Format(replace_exe, webcore_9);

                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", ReplaceDBName, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(ReplaceDBName, parameters, mediaPath, "");
                }

                {
                    string parameters = string.Format(createdb_exe90, db_specs, logfile, mediaPath);
                    // Only this first CreateDb call gets dbcreation=True; the later stages run
                    // against the database this call produced.
                    parameters = parameters + " dbcreation=True";

                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", CreateDb, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(CreateDb, parameters, mediaPath, "");
                }

                {
                    // Stage 9 sp follows the same replace-then-create order, reusing one
                    // parameters variable for both calls.
                    string parameters = string.Format(replace_exe, webcore_9_SP);
                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", ReplaceDBName, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(ReplaceDBName, parameters, mediaPath, "");

                    parameters = string.Format(createdb_exe90, db_specs_sp, logfile_sp, mediaPath);
                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", CreateDb, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(CreateDb, parameters, mediaPath, "");
                }

                {
                    // Stage 9 sp2 runs only after stage 9 sp has returned, keeping the versions in
                    // ascending order.
                    string parameters = string.Format(replace_exe, webcore_9_SP2);
                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", ReplaceDBName, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(ReplaceDBName, parameters, mediaPath, "");

                    parameters = string.Format(createdb_exe90, db_specs_sp2, logfile_sp2, mediaPath);
                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", CreateDb, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(CreateDb, parameters, mediaPath, "");
                }

                {
                    // Stage 10 uses webcore_10.sql, db_specs_10.xml and AMInstallLog_10.log.
                    string parameters = string.Format(replace_exe, webcore_10);
                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", ReplaceDBName, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(ReplaceDBName, parameters, mediaPath, "");

                    parameters = string.Format(createdb_exe90, db_specs_10, logfile_10, mediaPath);
                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", CreateDb, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(CreateDb, parameters, mediaPath, "");
                }

                {
                    // Stage 11 is the last stage; nothing runs after it except the leaving log
                    // line.
                    string parameters = string.Format(replace_exe, webcore_11);
                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", ReplaceDBName, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(ReplaceDBName, parameters, mediaPath, "");

                    parameters = string.Format(createdb_exe90, db_specs_11, logfile_11, mediaPath);
                    Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", CreateDb, parameters);
                    CSI.Core.Activities.ExeActivity.LaunchExecutable(CreateDb, parameters, mediaPath, "");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in DatabaseActivities.");
                Log.Error(ex);
                // A failure in any stage skips every later stage, and the earlier stages are not
                // undone.
                result = ActivityResult.Failure;
            }
            Log.Message("Leaving DatabaseActivities activity");

            return result;
        }
    }
}
