/*
 * Removes an older installation. It finds the product's entry under the Windows Uninstall registry
 * key named by the manifest's UninstallKey, silently runs the uninstaller from its
 * UninstallString, and then force-deletes the manifest's LegacyFolder. A missing registry key
 * fails the activity, while a key without UninstallString succeeds without doing anything.
 */
using System;
using System.IO;

using Microsoft.Win32;

using CSI.Core;
using CSI.Core.Activities;

using Win32.Msi;

namespace AM.Activities
{
    public class UninstallLegacyVersion : ActivityInstance 
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult iResult = ActivityResult.Success;

            string uninstallString = string.Empty;
            string uninstallDir = string.Empty;
            try
            {
                // for example "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{5B7BFE7A-B2D8-1014-AF30-8E5FBDB701EE}";
                string uninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + Manifest.Properties["UninstallKey"];

                // legacy uninstaller exe key depends on the silentmsiCode which is dynamic.
                // it is found through the uninstallKey
                Log.Verbose("Querying uninstall key:" + uninstallKey);
                using (RegistryKey uninstallRegKey = Registry.LocalMachine.OpenSubKey(uninstallKey))
                {
                    if (null != uninstallRegKey)
                    {
                        if (uninstallRegKey.GetValue("UninstallString") != null)
                        {
                            uninstallString = (string)uninstallRegKey.GetValue("UninstallString");
                            uninstallDir = Path.GetDirectoryName(uninstallString);

                            Log.Verbose("Uninstall installer exe Key:" + uninstallString);
                            //create and launch the process with required command line.
                            //SILENTMODE
                            ExeActivity.LaunchExecutable(uninstallString,
                                "/s MODIFY=FALSE REMOVE=TRUE UNINSTALL=YES",
                                uninstallDir, "");

                            // Folder removal has its own catch: a failure there is only logged and
                            // keeps the Success result, since the uninstaller has already run.
                            try
                            {
                                Log.Verbose("If exists Removing legacy Folder:" + Manifest.Properties["LegacyFolder"]);
                                if (Directory.Exists(Manifest.Properties["LegacyFolder"]))
                                {
									Log.Verbose("Removing legacy folder");
                                    DirectoryInfo LegacyDir = new DirectoryInfo(Manifest.Properties["LegacyFolder"]);
                                    DeleteFolder.RecursiveForceDeleteFolder(LegacyDir);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error(e);
                            }
                        }
                    }
                    else
                    {
                        // Without the uninstall key the legacy product cannot be located, so this
                        // counts as a failure rather than a no-op.
                        Log.Error("Error in uninstalling the legacy version. Failed to read the uninstall key: " + uninstallKey);
                        iResult = ActivityResult.Failure;
                    }
                }
            }
            catch (Exception e)
            {
                // The resource format receives the exception text, and FailureMessage holds the
                // formatted result alongside the Failure result.
                string failureMsg = String.Format(Resources.UninstallLegacyVersionActivity_Exception, e.Message);
                FailureMessage = failureMsg;
                Log.Error("Error in uninstalling the legacy version. Failure Msg logged: " + failureMsg);
                Log.Error(e);
                iResult = ActivityResult.Failure;
            }

            return iResult;
        }
    }
}
