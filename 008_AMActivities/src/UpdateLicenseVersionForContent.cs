/*
 * Sets license version fields on the licensed activities named in the manifest. Run splits the
 * AM_FeatureList manifest property on ';' and passes the names to UpdateLicenseVersion. That
 * method first makes sure CSI.InstalledVersion is known, falling back to the SuiteVersion value
 * under the product's uninstall registry key and storing it back in the property bag. For every
 * license of every listed feature, it sets LicenseVersion to 11.0. When the installed version is
 * at least 11.10.10000.1000, it also sets PromptLicenseVersion to 11.1. Errors end the run as
 * Failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CSI.Core;
using CSI.Core.Activities;
using Microsoft.Win32;

namespace AM.Activities
{
    /// <summary>
    /// This class is used to update the license version in license file
    /// </summary>
    public class UpdateLicenseVersionForContent : ActivityInstance
    {
        /// <summary>
        /// Updates the license version if the installed product version is 11.1 and above
        /// </summary>
        /// <param name="context">Activity execution context.</param>
        /// <returns>Returns the activity result.</returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            try
            {
                using (ScopeLogger logger = new ScopeLogger("Update License Version for Content"))
                {
                    string enableActivities = string.Empty;
                    List<string> licenseFeatures = null;
                    // Without AM_FeatureList the list stays null: the installed version is still
                    // resolved, but no license changes.
                    if (Manifest.Properties.TryGetValue("AM_FeatureList", out enableActivities))
                    {
                        licenseFeatures = enableActivities.Split(';').ToList();
                    }
                    UpdateLicenseVersion(licenseFeatures);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error UpdateLicenseVersionForContent");
                Log.Error(ex);
                result = ActivityResult.Failure;
            }
            return result;
        }

        /// <summary>
        /// Updates the license version
        /// </summary>
        /// <param name="featureNames">License features</param>
        private void UpdateLicenseVersion(List<string> featureNames)
        {
            string installedProductVersion = null;
            // The key must exist in the property bag or the run fails. Only a null or empty value
            // triggers the registry fallback.
            if (!PropertyBag.Instance.Properties.TryGetValue("CSI.InstalledVersion", out installedProductVersion))
                throw new ApplicationException("Unable to detect installed product version.");

            if (installedProductVersion == null || string.Compare(installedProductVersion, "") == 0)
            {
                string productUninstallkey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0}";
                string uninstallkey = string.Format(productUninstallkey, PropertyBag.Instance.Properties["AM.Core.ProductName"]);
                Log.Verbose("Uninstall key:" + uninstallkey);
                // If the uninstall key is missing, the version stays null or empty.
                RegistryKey um = Registry.LocalMachine.OpenSubKey(uninstallkey);
                if (null != um)
                {
                    installedProductVersion = (string)um.GetValue("SuiteVersion");
                    PropertyBag.Instance.Properties["CSI.InstalledVersion"] = installedProductVersion;
                    Log.Verbose("Installed Version:" + PropertyBag.Instance.Properties["CSI.InstalledVersion"]);
                }
            }

            Log.Verbose("AM Installed Version is: {0}", installedProductVersion);
            if (featureNames == null)
            {
                return;
            }
            //Check with each feature name
            foreach (string feature in featureNames)
            {
                List<ActivityLicenseCollection> activityLicenses = null;
                // Features with no entry or with an empty license list are skipped with a log
                // line.
                if (!LicenseRegistry.Instance.LicensedActivities.licenses.TryGetValue(feature, out activityLicenses))
                {
                    Log.Verbose("Feature, '{0}' not found or licenses not defined for the feature.", feature);
                    continue;
                }

                if (activityLicenses == null || activityLicenses.Count == 0)
                {
                    Log.Verbose("Licenses not defined for the feature, '{0}'", feature);
                    continue;
                }

                foreach (ActivityLicenseCollection license in activityLicenses)
                {
                    string promptLicenseVerision = "11.10.10000.1000";
                    Version promptLicenseVerisionVersion = new Version(promptLicenseVerision);

                    license.LicenseVersion = "11.0";
                    Version currentVersion = new Version(installedProductVersion);
                    if (currentVersion >= promptLicenseVerisionVersion)
                    {
                        license.PromptLicenseVersion = "11.1";
                    }
                }
            }
        }
    }
}
