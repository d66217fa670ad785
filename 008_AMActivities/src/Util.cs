using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CSI.Core;
using RAMInstallCommon;

namespace AM.Utilities
{
    /// <summary>The two forms of a Windows account name: DOMAIN\user and user@suffix.</summary>
    public enum UserAccountFormat
    {
        DomainUser,
        UPN
    }

    /// <summary>
    /// The product version row of the RAM configuration table: the same key, type and author as
    /// the AdminBaseUrl row ShortcutActivity writes. DefaultSuiteVersion and
    /// ProductVersionDescription appear nowhere else in the code.
    /// </summary>
    public static class Constants
    {
        public const string DefaultSuiteVersion = "0.0.0.0";
        public const string ProductVersion = "ProductVersion";
        public const string ProductVersionDescription = "Product version";
        public const string ProductVersionDateType = "System.String";
        public const string ProductVersionModifiedBy = "Alvovio";
    }

    /// <summary>
    /// Helpers of the installer activities and controls. The account check and the retrying SQL
    /// open are the installer checks' own (RAMInstallCommon).
    /// </summary>
    public static class Util
    {
        /// <summary>Opens a connection to the connection string, retrying as the installer checks do.</summary>
        public static SqlConnection OpenConnection(string connectionString, int numberOfRetries, int totalSecondsToSpendWaitingForRetries)
        {
            return SQLHelper.OpenSQLConnection(new SqlConnection(connectionString), numberOfRetries, totalSecondsToSpendWaitingForRetries);
        }

        /// <summary>Splits DOMAIN\user or user@suffix into its parts; false for any other form.</summary>
        public static bool ValidateUserAccountFormat(string userAccount, out string userPart, out string domainPart, out UserAccountFormat format)
        {
            InstallerValidations.UserAccountFormat installerFormat;
            bool valid = InstallerValidations.ValidateUserAccountFormat(userAccount, out userPart, out domainPart, out installerFormat);
            format = installerFormat == InstallerValidations.UserAccountFormat.UPN ? UserAccountFormat.UPN : UserAccountFormat.DomainUser;
            return valid;
        }

        /// <summary>The registered activity of that name, or null.</summary>
        public static IActivityManifest GetActivityFromRegistry(string activityName)
        {
            IActivityManifest manifest;
            return ActivityRegistry.Instance.Activities.TryGetValue(activityName, out manifest) ? manifest : null;
        }

        public static bool CheckProcessRunning(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }

        /// <summary>Finds an assembly the activities need in the folder the activities were loaded from.</summary>
        public static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Util).Assembly.Location), new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }

        public static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            Log.Verbose("Loaded assembly {0}", args.LoadedAssembly.FullName);
        }

        /// <summary>Lets only digits and control keys (such as backspace) through a text box.</summary>
        public static void DigitMask(KeyPressEventArgs e)
        {
            e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
        }
    }
}
