/*
 * Defines the manifest and IIS property key names and the activity that creates the web portal
 * application. CreateVirtualDirActivity reads the site, pool identity settings, pool name, virtual
 * directory name, physical path and memory recycle limits from the manifest, and turns the path
 * into an absolute one. It hands everything to IISManagement when the IIS major version is below
 * 7, and to CCSWebPortal otherwise. Only the pre-7 path receives the identity split into domain
 * and user. Any failure fills FailureMessage and sets Status to Failed.
 */
using System;

using Alvovio.CSM.Web.ADSI;
using Alvovio.CSM.Web.MWA;

using CSI.Core;

namespace AM.Activities
{
    /// <summary>
    /// Key names looked up in the activity manifest by both the delete and the create activities in
    /// this namespace.
    /// </summary>
    internal class ManifestProperties
    {
        #region Manifest Properties
        public const string WebSiteName = "WebSiteName";
        public const string ApplicationPoolIdentityType = "ApplicationPoolIdentityType";
        public const string ApplicationPoolIdentity = "ApplicationPoolIdentity";
        public const string ApplicationPoolPassword = "ApplicationPoolPassword";
        public const string ApplicationPoolName = "ApplicationPoolName";
        public const string PeriodicRestartMemory = "PeriodicRestartMemory";
        public const string PeriodicRestartPrivateMemory = "PeriodicRestartPrivateMemory";
        public const string PhysicalPath = "PhysicalPath";
        public const string VirtualDirectoryName = "VirtualDirectoryName";
        public const string CSM_AppServer_PortNum = "CSM_AppServer_PortNum";
        /// <summary>
        /// The default port is stored as the string "1431", not as a number.
        /// </summary>
        public const string AppSever_Default_PortNum = "1431";
        #endregion
        #region IIS PROPERTIES
        public const string CSI_WebPortal_IISMajorVersion = "CSI.WebPortal.IISMajorVersion";
        public const string CSI_WebPortal_IISMinorVersion = "CSI.WebPortal.IISMinorVersion";
        public const string CSI_WebPortal_IISVersion7AndAbove = "AM.WebPortal.IISVersion7AndAbove";
        public const string CSI_WebPortal_AspNetPathv4 = "CSI.WebPortal.AspNetPathv4.0.30319";
        public const string CSI_WebPortal_IsWebPortal90Installed = "CSI.WebPortal.IsWebPortal90Installed";
        public const string CSI_WebPortal_CCS90CachedMSIPath = "CSI.WebPortal.CCS90CachedMSIPath";
        public const string CSI_WebPortal_CCS90BackupMSIPath = "CSI.WebPortal.CCS90BackupMSIPath";
        #endregion

    }

    public class CreateVirtualDirActivity : ActivityInstance
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            // Declared outside the try block so the catch can name the virtual directory; it is
            // still empty if the failure happens before the name is read.
            string virtualDirectoryName = string.Empty;
            try
            {
                using (new ScopeLogger("Executing CreateVirtualDirActivity"))
                {
                    string websiteName;
                    Manifest.Properties.TryGetValue(ManifestProperties.WebSiteName, out websiteName);
                    Log.Verbose("websiteName: " + websiteName);

                    string appPoolIdentityType;
                    Manifest.Properties.TryGetValue(ManifestProperties.ApplicationPoolIdentityType, out appPoolIdentityType);
                    Log.Verbose("appPoolIdentityType: " + appPoolIdentityType);

                    string appPoolIdentity;
                    Manifest.Properties.TryGetValue(ManifestProperties.ApplicationPoolIdentity, out appPoolIdentity);
                    Log.Verbose("appPoolIdentity: " + appPoolIdentity);

                    string appPoolPassword;
                    Manifest.Properties.TryGetValue(ManifestProperties.ApplicationPoolPassword, out appPoolPassword);

                    string domainName = string.Empty;
                    string userName = string.Empty;

                    // Only the SpecificUser identity type, matched without regard to case, is
                    // split; for any other type the domain and user stay empty.
                    if (string.Equals(appPoolIdentityType, "SpecificUser", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Throws for a missing or malformed identity, which sends control to the
                        // catch and marks the activity Failed.
                        SplitUserAccount(appPoolIdentity, out domainName, out userName);
                    }

                    string appPoolName = string.Empty;
                    Manifest.Properties.TryGetValue(ManifestProperties.ApplicationPoolName, out appPoolName);
                    Log.Verbose("appPoolName: " + appPoolName);

                    Manifest.Properties.TryGetValue(ManifestProperties.VirtualDirectoryName, out virtualDirectoryName);
                    Log.Verbose("virtualDirectoryName: " + virtualDirectoryName);

                    string physicalPath;
                    Manifest.Properties.TryGetValue(ManifestProperties.PhysicalPath, out physicalPath);
                    Log.Verbose("physicalPath: " + physicalPath);

                    // A relative manifest path is resolved against the process's current
                    // directory; a null path throws and takes the failure path.
                    physicalPath = System.IO.Path.GetFullPath(physicalPath);
                    Log.Verbose("Absolute physical path : {0}", physicalPath);

                    //Setting default values.
                    string periodicRestartMemory = string.Empty;
                    Manifest.Properties.TryGetValue(ManifestProperties.PeriodicRestartMemory, out periodicRestartMemory);
                    long PeriodicRestartMemory = 0;
                    // An unparsable or missing value leaves the limit at 0: "512000" gives 512000,
                    // while "abc" gives 0.
                    long.TryParse(periodicRestartMemory, out PeriodicRestartMemory);
                    long PeriodicRestartPrivateMemory = 0;
                    // This limit is read by indexer but follows the same parse rule, becoming 0
                    // when it cannot be parsed.
                    long.TryParse(Manifest.Properties[ManifestProperties.PeriodicRestartPrivateMemory], out PeriodicRestartPrivateMemory);

                    Log.Verbose("Web Portal Install Directory : {0}", physicalPath);

                    if (Alvovio.CSM.Web.MWA.IISConfiguration.Instance.IISMajorVersion < 7)
                    {
                        IISManagement.CreateVirtualDirectory(websiteName, physicalPath, domainName, userName, appPoolPassword, appPoolIdentityType, appPoolName, virtualDirectoryName, PeriodicRestartMemory, PeriodicRestartPrivateMemory);
                    }
                    else
                    {
                        CCSWebPortal CWP = new CCSWebPortal();
                        // This path receives the whole identity string and the identity type, not
                        // the split domain and user.
                        CWP.CreateApplication(websiteName, appPoolIdentityType, appPoolIdentity, appPoolPassword, appPoolName, virtualDirectoryName, physicalPath, PeriodicRestartMemory, PeriodicRestartPrivateMemory);
                    }
                    Status.Status = CSI.Core.Status.Passed;
                }
            }
            catch (Exception ex)
            {
                string msg = String.Format("An error occurred while creating virtual directory '{0}'.", virtualDirectoryName);
                Log.Error(msg);
                Log.Error(ex);

                // The user-facing message combines the resource text for the directory name, a
                // newline, and the exception message.
                FailureMessage = string.Format(Resources.FailureMessage_ErrorCreatingVDir, virtualDirectoryName);
                FailureMessage += System.Environment.NewLine;
                FailureMessage += ex.Message;

                Status.StatusText = msg;
                Status.Status = CSI.Core.Status.Failed;
            }
            // Status is Passed only when the create call returned without throwing.
            return Status.Status == CSI.Core.Status.Passed ? ActivityResult.Success : ActivityResult.Failure;
        }

        private void SplitUserAccount(string appPoolIdentity, out string domainName, out string userName)
        {
            domainName = string.Empty;
            userName = string.Empty;

            if (string.IsNullOrEmpty(appPoolIdentity))
            {
                string msg = string.Format("Could not retrieve APS user account from activity context properties using '{0}'.", ContextProperties.CCSUserAccount);
                throw new ApplicationException(msg);
            }

            Log.Verbose("AM User Account : {0}", appPoolIdentity);

            string[] appPoolIdentityArray = appPoolIdentity.Split('\\');

            // Exactly one backslash with text on both sides is required; anything else is
            // rejected.
            if (appPoolIdentityArray.Length != 2 || string.IsNullOrEmpty(appPoolIdentityArray[0]) || string.IsNullOrEmpty(appPoolIdentityArray[1]))
            {
                string msg = string.Format("The Assessment Manager User Account is not of the format <DomainName>\\<UserName>");
                throw new ApplicationException(msg);
            }

            domainName = appPoolIdentityArray[0];
            userName = appPoolIdentityArray[1];
        }
    }
}
