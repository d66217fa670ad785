/*
 * Static helpers shared by the install, rollback and uninstall activities. Each runs msiexec or
 * touches the file system or registry using values from the property bag. Exceptions inside a
 * helper are logged and turned into a false result. Install needs AM.SymHelp.MSI and
 * AM.SymHelp.InstallParams, uninstall needs AM.SymHelp.MSI.ProductCode, and content deletion needs
 * AM.SymHelp.ContentDir.CCS, all set before the call.
 */
using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using CSI.Core;
using CSI.Core.Activities;

namespace AM.Activities
{
    public class SymHelpUtils
    {
        #region Public Methods
        public static bool InstallSymHelp()
        {
            using (new ScopeLogger("Installing Alvovio Help"))
            {
                bool bStatus = true;

                try
                {
                    // Install and uninstall write their verbose msiexec logs into the folder from
                    // CSI.LogsFolderPath.
                    string logFile = Path.Combine(PropertyBag.Instance.Properties["CSI.LogsFolderPath"]
                            , "AlvovioHelpInstall.log");

                    string msiPath = PropertyBag.Instance.Properties["AM.SymHelp.MSI"];

                    string installParameters = PropertyBag.Instance.Properties["AM.SymHelp.InstallParams"];

                    // Example: /quiet /l*v "C:\Logs\AlvovioHelpInstall.log" /i
                    // "C:\Media\help.msi" REINSTALLMODE=vomus REINSTALL=ALL. The parameters come
                    // from the detection step, so it must run first.
                    string cmdline = string.Format("/quiet /l*v \"{0}\" /i \"{1}\" {2}",
                        logFile, msiPath, installParameters);

                    Log.Verbose("Command line: " + cmdline);

                    // The bool returned by LaunchExecutable becomes this method's result.
                    bStatus = ExeActivityWithResult.LaunchExecutable("msiexec.exe",
                        cmdline,
                        string.Empty,
                        string.Empty,
                        "0");

                    Log.Verbose("Alvovio Help installation successful.");
                }
                catch (Exception e)
                {
                    bStatus = false;
                    Log.Error("Error while installing the Alvovio Help.");
                    Log.Error(e);
                }

                return bStatus;
            }
        }

        public static bool UninstallSymHelp()
        {
            using (new ScopeLogger("Uninstalling Alvovio Help"))
            {
                bool bStatus = true;

                try
                {
                    string logFile = Path.Combine(PropertyBag.Instance.Properties["CSI.LogsFolderPath"]
                            , "AlvovioHelpUninstall.log");
                    string productCode = PropertyBag.Instance.Properties["AM.SymHelp.MSI.ProductCode"];

                    // /x removes the product by product code, giving for example /quiet /l*v
                    // "C:\Logs\AlvovioHelpUninstall.log" /x "<product code>".
                    string cmdline = string.Format("/quiet /l*v \"{0}\" /x \"{1}\"", logFile, productCode);

                    Log.Verbose("Command line: " + cmdline);

                    bStatus = ExeActivityWithResult.LaunchExecutable("msiexec.exe",
                        cmdline,
                        string.Empty,
                        string.Empty,
                        "0");

                    Log.Verbose("Alvovio Help uninstallation successful.");
                }
                catch (Exception e)
                {
                    bStatus = false;
                    Log.Error("Error while uninstalling the Alvovio Help.");
                    Log.Error(e);
                }

                return bStatus;
            }
        }

        public static bool DeleteSymHelpContent()
        {
            using (new ScopeLogger("Deleting the content of the Alvovio Help"))
            {
                bool bStatus = true;

                try
                {
                    string symHelpContentDirPath = PropertyBag.Instance.Properties["AM.SymHelp.ContentDir.CCS"];
                    Log.Verbose("Alvovio Help Content Folder:" + symHelpContentDirPath);

                    // A missing folder is not an error: bStatus stays true and nothing is deleted.
                    if (Directory.Exists(symHelpContentDirPath))
                    {
                        // Delete operation
                        bStatus = CSIUtil.DeleteDirectory(symHelpContentDirPath);
                    }
                }
                catch (Exception e)
                {
                    bStatus = false;
                    Log.Error("Error while deleting the content of the Alvovio Help.");
                    Log.Error(e);
                }

                return bStatus;
            }
        }

        public static bool UnregisterFromSymHelp()
        {
            using (new ScopeLogger("Unregistering Asessment Manager with the Alvovio Help"))
            {
                bool bStatus = true;

                try
                {
                    // Opened writable so the value can be deleted; a missing key counts as already
                    // unregistered and returns true.
                    using (RegistryKey symhelpRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Alvovio\Symhelp", true))
                    {
                        if (null != symhelpRegKey)
                        {
                            // Passing false makes an absent CCS_AM value a no-op, so unregistering
                            // twice still succeeds.
                            symhelpRegKey.DeleteValue("CCS_AM", false);
                            symhelpRegKey.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    bStatus = false;
                    Log.Error("Error while unregistering CCS with the Alvovio Help.");
                    Log.Error(e);
                }

                return bStatus;
            }
        }
        #endregion Public Methods
    }
}
