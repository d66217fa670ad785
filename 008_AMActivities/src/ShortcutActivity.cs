/*
 * Creates or removes an Internet shortcut (.url file) in the common Start Menu that points to the
 * admin web console. The install mode in the shared PropertyBag decides which. For fresh install,
 * repair and maintenance, Run looks up the console and base URLs with retries, records the base
 * URL in the database, publishes the console URL in the PropertyBag and writes the shortcut. For
 * the two uninstall modes it deletes the shortcut and any folders left empty. Undo performs the
 * opposite file action for the same modes, and both methods report errors as Failure instead of
 * throwing.
 */
using System;
using CSI.Core;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;
using Alvovio.CSM.Web.ADSI;
using Microsoft.Web.Administration;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Management;
using Alvovio.AM.Util;
using Alvovio.CCS.Common;
using System.Data.SqlClient;
using System.Data;
using Alvovio.CCS.Common.Security;
using System.Security.Principal;

namespace AM.Activities
{
    public class ShortcutActivity : ActivityInstance
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult activityResult = ActivityResult.Success;
            using (new ScopeLogger("ShortcutActivity: Setting property AM_AdminWebConsoleURL"))
            {
                try
                {
                    string webConsoleURI = string.Empty;
                    string shortcutFile = string.Empty;
                    string setupMode = string.Empty;
                    string adminBaseUrl = string.Empty;
                    // CommonStartMenu is the all-users Start Menu, so the shortcut is shared by
                    // every user of the machine.
                    string commomProgramPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartMenu);

                    // The shortcut sits two folder levels below Programs. DeleteShortcut later
                    // climbs these levels, removing each one that is left empty.
                    shortcutFile = System.IO.Path.Combine(commomProgramPath, @"Programs\Alvovio Corporation\CCS Assessment Manager", "CCS Assessment Manager Admin Web Client.url");


                    PropertyBag.Instance.Properties.TryGetValue("CSI.InstallMode", out setupMode);

                    Log.Verbose("CSI.InstallMode: " + setupMode);
                    Log.Verbose("ShortcutPath: " + shortcutFile);


                    // A missing or unrecognised mode, including null, falls to the default case,
                    // which only logs.
                    switch (setupMode)
                    {
                        case "FreshInstall":
                        case "Repair":
                        case "Maintenance":

                            //GetWebPortalURI, Sometime fails after migration with IIS error expecting HTTP 200 response get some other response 
                            //This error randomly occurs when we use the COM object to BT IIS from managed code. BT .Net version higher than 2.0  
                            for (int intRetryCount = 1; intRetryCount <= 20; intRetryCount++)
                            {
                                // Up to 20 attempts are made, with a 500 ms pause after each of
                                // the first 19 failures. That is at most about 9.5 seconds of
                                // waiting before the 20th failure is rethrown to the outer catch.
                                try
                                {
                                    // A new WebPortalLinks is built on each attempt. Both URLs
                                    // must be fetched in the same attempt before break leaves the
                                    // loop.
                                    WebPortalLinks webportals = new WebPortalLinks();
                                    webConsoleURI = webportals.GetAdminWebPortalURI();
                                    adminBaseUrl = webportals.GetAdminBaseUrl();
                                    break;                                   
                                }
                                catch (Exception e)
                                {
                                    if (intRetryCount == 20)
                                        throw e;
                                    else
                                        Thread.Sleep(500);
                                }
                            }
                            // Database failures are logged inside AddUrlToDatabase and do not stop
                            // the steps below.
                            AddUrlToDatabase(adminBaseUrl, context);   
                            // The console URL is stored under AM.AdminWebConsoleURL in the shared
                            // PropertyBag, where other steps reading that key see it.
                            PropertyBag.Instance.Properties["AM.AdminWebConsoleURL"] = webConsoleURI;
                            Log.Verbose("Shortcuts for AM Admin web (Name:Value): AM.AdminWebConsoleURL: " + PropertyBag.Instance.Properties["AM.AdminWebConsoleURL"]);
                            // The file is rewritten on every run, so repair and maintenance
                            // refresh the URL it holds.
                            CreateShortcut(shortcutFile, webConsoleURI);
                            break;
                        case "Uninstall":
                        case "UninstallFeature":
                            // The uninstall modes only remove the shortcut; no URL lookup or
                            // database call happens.
                            DeleteShortcut(shortcutFile);
                            break;
                        default:
                            Log.Verbose("ShortcutActivity: Default case for CSI.InstallMode not applicable");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including the final rethrown lookup failure, is logged and
                    // turned into Failure.
                    Log.Error("Exception in ShortcutActivity: " + ex);
                    activityResult = ActivityResult.Failure;
                }
                return activityResult;
            }
        }

        /// <summary>
        /// Writes a minimal .url file with an [InternetShortcut] section and one URL line. The
        /// parent folder is created first because StreamWriter does not create directories, and
        /// StreamWriter(path) replaces an existing file rather than appending.
        /// </summary>
        private void CreateShortcut(string path, string linkurl)
        {
            DirectoryInfo dirInfo = Directory.GetParent(path);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }
            Log.Verbose("CreateShortcut: " + linkurl);
            using (StreamWriter streamWriter = new StreamWriter(path))
            {
                streamWriter.WriteLine("[InternetShortcut]");
                streamWriter.WriteLine("URL=" + linkurl);
                streamWriter.Flush();
            }
        }

        /// <summary>
        /// A shortcut that is already gone is skipped, but its parent folders are still checked for
        /// emptiness.
        /// </summary>
        private void DeleteShortcut(string path)
        {
            Log.Verbose("DeleteShortcut: " + path);
            if (File.Exists(path))
                File.Delete(path);


            DirectoryInfo dirInfo = Directory.GetParent(path);
            DeleteDirIfEmpty(dirInfo);
        }

        /// <summary>
        /// Deletes a folder only when it holds no files and no subfolders, then repeats on its
        /// parent, stopping at the first non-empty ancestor. For example, removing the shortcut
        /// empties its folder, so that folder is deleted. If the folder above then holds nothing
        /// else it goes too, and Programs, which still has entries, ends the climb.
        /// </summary>
        private void DeleteDirIfEmpty(DirectoryInfo dirInfo)
        {
            Log.Verbose("DeleteDirIfEmpty: " + dirInfo.FullName);
            if (dirInfo.GetFiles().Length == 0 && dirInfo.GetDirectories().Length == 0)
            {
                dirInfo.Delete();
                DeleteDirIfEmpty(dirInfo.Parent);
            }
        }

        /// <summary>
        /// Calls the RAM.AddConfiguration stored procedure with the base URL, a fresh GUID and the
        /// current UTC time on each call. Any failure, including opening the connection, is logged
        /// and swallowed so the caller continues.
        /// </summary>
        private void AddUrlToDatabase(string Url, IActivityExecutionContext context)
        {
            try
            {
                //Retrieve database connection string
                String strconn = DatabaseParameters.GetDBParamsInfo(DatabaseType.AMDatabse, context).ConnectionString;
                using (SqlConnection Connection = new SqlConnection(strconn))
                {
                    Connection.Open();
                    // As the client will always provide a new URL, its okay to put it as current.
                    SqlCommand updateAdminBaseURL = new SqlCommand("RAM.AddConfiguration", Connection);
                    updateAdminBaseURL.CommandType = CommandType.StoredProcedure;
                    updateAdminBaseURL.Parameters.Add(new SqlParameter("@ConfigGUID", Guid.NewGuid()));
                    updateAdminBaseURL.Parameters.Add(new SqlParameter("@Name", "AdminBaseUrl"));
                    updateAdminBaseURL.Parameters.Add(new SqlParameter("@Value", Url));
                    updateAdminBaseURL.Parameters.Add(new SqlParameter("@Description", "Admin base URL used for accessing evidence in CCS"));
                    updateAdminBaseURL.Parameters.Add(new SqlParameter("@DataType", "System.String"));
                    updateAdminBaseURL.Parameters.Add(new SqlParameter("@ModifiedBy", "Alvovio"));
                    updateAdminBaseURL.Parameters.Add(new SqlParameter("@ModifiedDate", DateTime.UtcNow));
                    updateAdminBaseURL.ExecuteNonQuery();
                    Connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred while adding admin base URL to the database\n" + ex);
            }

        }
        /// <summary>
        /// Reverses Run's file action. The install modes delete the shortcut, while the uninstall
        /// modes recreate it with the current console URL. The database record written by Run is
        /// not touched here.
        /// </summary>
        public override IActivityResult Undo(IActivityExecutionContext context)
        {
            IActivityResult activityResult = ActivityResult.Success;           
            using (new ScopeLogger("ShortcutActivity: [Undo]"))
            {
                try
                {
                    string webConsoleURI = string.Empty;
                    string shortcutFile = string.Empty;
                    string setupMode = string.Empty;
                    // Unlike Run, the lookup is a single attempt with no retry, made before the
                    // mode is checked. If it throws, no shortcut action is taken and Undo returns
                    // Failure whatever the mode.
                    WebPortalLinks webportals = new WebPortalLinks();
                    webConsoleURI = webportals.GetAdminWebPortalURI();
                    // The console URL is put back in the PropertyBag for every mode, not only the
                    // uninstall ones.
                    PropertyBag.Instance.Properties["AM.AdminWebConsoleURL"] = webConsoleURI;
                    Log.Verbose("Shortcuts for AM Admin web (Name:Value): AM.AdminWebConsoleURL: " + PropertyBag.Instance.Properties["AM.AdminWebConsoleURL"]);
                    string commomProgramPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonStartMenu);
                    shortcutFile = System.IO.Path.Combine(commomProgramPath, @"Programs\Alvovio Corporation\CCS Assessment Manager", "CCS Assessment Manager Admin Web Client.url");
                    PropertyBag.Instance.Properties.TryGetValue("CSI.InstallMode", out setupMode);
                    Log.Verbose("CSI.InstallMode: " + setupMode);
                    Log.Verbose("ShortcutPath: " + shortcutFile);

                    switch (setupMode)
                    {
                        case "FreshInstall":
                        case "Repair":
                        case "Maintenance":                                               
                            // Removes the shortcut written by Run and prunes folders left empty.
                            DeleteShortcut(shortcutFile);
                            break;
                        case "Uninstall":
                        case "UninstallFeature":
                            // this undo activity is added to retain the URL files and add the webConsoleURL in property bag to facilitate theating functionality.
                            CreateShortcut(shortcutFile, webConsoleURI);
                            break;
                        default:
                            Log.Verbose("ShortcutActivity [Undo]: Default case for CSI.InstallMode not applicable");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in ShortcutActivity: " + ex);
                    activityResult = ActivityResult.Failure;
                }
                return activityResult;
            }
          
        }
       
    }
}
