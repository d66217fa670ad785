/*
 * Configures the installed service in three external-program runs and then, when SSL is enabled
 * for the web site, requires SSL on two web applications. Every input comes from the shared
 * property bag: the support directory that holds both executables, the service port, the install
 * directory, the database server and name, the email settings and the SSL flags. Each step starts
 * after the previous call returns. The first exception, including one from a null support
 * directory or a bad boolean, skips the remaining steps and fails the activity.
 */
using System;
using System.Windows.Forms;
using CSI.Core;
using Win32.Msi;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using AM.Utilities;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Web.Administration;
using System.Management;
using Alvovio.CSM.Web.MWA;
using Alvovio.CSM.Web.ADSI;
using System.Diagnostics;
using CSI.Core.Activities;
using System.DirectoryServices;


namespace AM.Activities
{
    /// <summary>
    /// Activity to call the certificate utility to create the certificate for the service port,
	/// call the updateconfig utility to update the service config files and
	/// require SSL for the web applications when SSL is enabled for the site
    /// </summary>
    public class UpdateServiceConfig : ActivityInstance
    {
        #region Run
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            Log.Verbose("Running UpdateServiceConfig");
            try
            {
                string supportDir = PropertyBag.Instance.Properties["AM.Expanded.SupportDir"];
                string certificateUtilityPath = Path.Combine(supportDir, "CertificateUtility.exe");
                string updateconfigPath = Path.Combine(supportDir, "updateconfig.exe");

                // The port is appended unquoted and unescaped; a port of 8443 gives the arguments
                // "0 8443".
                string certificateUtilityArgs = "0 " + PropertyBag.Instance.Properties["CSM.AM.Service.Port"];

                Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", new Object[] { certificateUtilityPath, certificateUtilityArgs });
                ExeActivity.LaunchExecutable(certificateUtilityPath, certificateUtilityArgs,
                    supportDir, String.Empty);

                // Doubled quotes in the verbatim string become single quotes in the result; with
                // install dir C:\App and port 8443 the arguments are
                // "RAMIntegrationServicesConfig.xml" "C:\App" "8443".
                string updateConfigArgs = @"""RAMIntegrationServicesConfig.xml"" ""{0}"" ""{1}""";
                updateConfigArgs = string.Format(updateConfigArgs, EscapeQuotes(PropertyBag.Instance.Properties["CSI.Server.InstallDir"]), EscapeQuotes(PropertyBag.Instance.Properties["CSM.AM.Service.Port"]));
                Log.Verbose("Executing the {0} with cmdline parameters Cmd: '{1}'", new Object[] { updateconfigPath, updateConfigArgs });
                ExeActivity.LaunchExecutable(updateconfigPath, updateConfigArgs,
                    supportDir, String.Empty);



                // A missing or empty email port falls back to "80"; any other value is passed
                // unquoted, exactly as given.
                string emailPort = PropertyBag.Instance.Properties["AM_Email_Port"];
                if (string.IsNullOrEmpty(emailPort))
                    emailPort = "80";

                // The arguments are, in order: config file, install dir, database server, database
                // name, the literal True, email profile, exchange profile, email port, the
                // database UseSSL flag and the site SSL flag. Only the quoted values go through
                // EscapeQuotes.
                string arguments = "RAMServer.exe.config \"" +
                    EscapeQuotes(PropertyBag.Instance.Properties["CSI.Server.InstallDir"]) + "\" \"" +
                    EscapeQuotes(PropertyBag.Instance.Properties["CSI.AM.DBParams.Server"]) + "\" \"" +
                    EscapeQuotes(PropertyBag.Instance.Properties["CSI.AM.DBParams.DatabaseName"]) +
         			"\" True \"" +
                    EscapeQuotes(PropertyBag.Instance.Properties["AM_Email_Profile"]) + "\" \"" +
                    EscapeQuotes(PropertyBag.Instance.Properties["AM_Email_ExchangeProfile"]) + "\" " +
                        emailPort + " " +
                    PropertyBag.Instance.Properties["CSI.AM.DBParams.UseSSL"] + " " +
                    PropertyBag.Instance.Properties["AM.WebPortal.IsSSLEnabledForSite"];
                Log.Verbose("cmdline: " + arguments);
                Log.Verbose("New Executing the {0} with cmdline parameters Cmd: '{1}'", new Object[] { updateconfigPath, arguments });
                ExeActivity.LaunchExecutable(updateconfigPath, arguments,
                    supportDir, String.Empty);


                // Boolean.Parse accepts only True or False, ignoring case and surrounding white
                // space; a null or any other value throws and fails the activity after all three
                // programs have already run.
                if (Boolean.Parse(PropertyBag.Instance.Properties["AM.WebPortal.IsSSLEnabledForSite"]))
                {

                    String siteName = PropertyBag.Instance.Properties["CSI.AM.Site"];
                        Log.Verbose("SSL is confiruged for site '{0}'. Setting Require SSL true for application : {1}", new object[] { siteName, PropertyBag.Instance.Properties["CSI.AM.VirtualDirectoryName"] });
                    // Require SSL is set first on the application named by
                    // CSI.AM.VirtualDirectoryName and then on the one named by
                    // CSI.AM.Admin.VirtualDirectoryName, both in the same site.
                    IISConfiguration.ForceSSL(siteName, PropertyBag.Instance.Properties["CSI.AM.VirtualDirectoryName"]);
                        Log.Verbose("SSL is confiruged for site '{0}'. Setting Require SSL true for application : {1}", new object[] { siteName, PropertyBag.Instance.Properties["CSI.AM.Admin.VirtualDirectoryName"] });
                          IISConfiguration.ForceSSL(siteName, PropertyBag.Instance.Properties["CSI.AM.Admin.VirtualDirectoryName"]);


                }

            }
            catch (System.Exception ex)
            {
                Log.Error("Exception occurred in UpdateServiceConfig.");
                Log.Error(ex);
                // Any exception from the steps above fails the activity.
                result = ActivityResult.Failure;
            }
            Log.Message("Leaving UpdateServiceConfig activity");
            return result;
        }
        #endregion

        /// <summary>
        /// Escapes double quotes so that a value stays inside its quoted command line argument
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            // Puts a backslash before each double quote, so a"b becomes a\"b; null is returned as
            // null, and both string concatenation and string.Format turn null into an empty
            // argument between the quotes.
            return value == null ? null : value.Replace("\"", "\\\"");
        }
    }
}
