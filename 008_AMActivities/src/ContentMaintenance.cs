/*
 * Turns cab-backed activities on or off according to two manifest flags. Run reads EnableFeatures
 * and VisibleFeatures, then deserializes the content setup manifest under the cache path into a
 * package list. For each Cab package it derives an activity key and, if the activity registry
 * holds that key, sets the activity's Enabled and Visible flags and those of all its descendants
 * to the parsed values. PopulateManifestPackageFiles logs and swallows its own errors, so an
 * unreadable manifest yields no packages and a Success result. Any other exception makes Run
 * return Failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSI.Core;
using CSI.Core.Activities;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using AM.Utilities;

namespace AM.Activities
{
    public class ContentMaintenance : ActivityInstance
    {

        /// <summary>
        /// Enable/Disable activities based on the manifest settings,
        /// When there is content update manifest, there will be cab packages.
        /// Fresh cab only listed when it's fresh install
        /// We should look for the cab packages and disable the activities if it's not fresh install
        /// </summary>
        /// <param name="context">Activity execution context.</param>
        /// <returns>Returns the activity result.</returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            using (ScopeLogger logger = new ScopeLogger("ContentMaintenance"))
            {
                IActivityResult result = ActivityResult.Success;
                try
                {
                    // Both values stay raw strings and are only parsed with bool.Parse once a
                    // matching cab activity is found, so a missing or non-boolean value fails the
                    // run only in that case.
                    string enableValue = Manifest.Properties["EnableFeatures"];
                    string visibleValue = Manifest.Properties["VisibleFeatures"];
                    Log.Verbose("EnableFeatures value : {0}", enableValue);
                    Log.Verbose("VisibleFeatures value : {0}", visibleValue);
                    string sourcePath = PropertyBag.Instance.Properties["CSI.CachePath"];

                    string manifestFileName = "Content.Setup.Manifest.xml";
                    // The manifest is looked up in a Content subfolder of the installer cache path
                    // held in CSI.CachePath.
                    string contentSetupManifestXML = Path.Combine(sourcePath, "Content//" + manifestFileName);

                    // Activity keys are derived from cab file names: a package whose RawFile is
                    // Content\Docs.cab maps to AM.Docs.CABActivity.
                    string activityKeyFormat = "AM.{0}.CABActivity";

                    Log.Verbose("Content.Setup.Manifest.xml file path for Installed Installer: " + contentSetupManifestXML);

                    List<IActivityPackage> packages = new List<IActivityPackage>();
                    // Fills the list in place. On any read or deserialization error the list stays
                    // empty and the loop below does nothing.
                    PopulateManifestPackageFiles(contentSetupManifestXML, ref packages);
                    Log.Verbose("Cab packages count : {0}", packages.Count);
                    // Each entry is cast to the concrete ActivityPackage type. An entry of another
                    // IActivityPackage type would throw here and end the run as Failure.
                    foreach (ActivityPackage package in packages)
                    {
                        // Only cab packages are mapped to activities; every other package type is
                        // skipped.
                        if (package.PackageType == ActivityPackageType.Cab)
                        {
                            string cabName = Path.GetFileNameWithoutExtension(package.RawFile);
                            Log.Verbose("Cab package detected : {0}", cabName);
                            string cabActivityKey = string.Format(activityKeyFormat, cabName);
                            Log.Verbose("Disable and hide cab activity '{0}' if it's not fresh install", cabActivityKey);
                            // This check is needed because EnableDisableFeature indexes the
                            // registry directly. Unknown keys are only logged.
                            if (ActivityRegistry.Instance.Activities.ContainsKey(cabActivityKey))
                            {
                                // disableChild is true, so the same enable and visible values are
                                // pushed down to every descendant activity, not only the cab
                                // activity itself.
                                EnableDisableFeature(cabActivityKey, bool.Parse(enableValue), bool.Parse(visibleValue), true);
                            }
                            else
                            {
                                Log.Verbose("Activity '{0}' not found for Cab package detected : '{1}'", cabActivityKey, cabName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error in ContentMaintenance Activity");
                    Log.Error(ex);
                    // The exception is logged and turned into a Failure result instead of
                    // propagating to the caller.
                    result = ActivityResult.Failure;
                }
                return result;
            }
        }


        /// <summary>
        /// Read manifest and get package files list
        /// </summary>
        /// <param name="manifestFile">manifest file.</param>
        /// <param name="lstPackageFiles">Output list of package files.</param>
        private void PopulateManifestPackageFiles(string manifestFile, ref List<IActivityPackage> lstPackageFiles)
        {
            // Errors are logged and swallowed, so the caller keeps whatever its list held before
            // the call.
            try
            {
                Log.Verbose("PopulateManifestPackageFiles for " + manifestFile);
                XmlSerializer serializer
                = new XmlSerializer(typeof(XMLPackageReader));

                using (XmlReader xmlReader = XmlReader.Create(manifestFile))
                {
                    // XMLPackageReader is the serializable shape of the manifest. Its Packages are
                    // appended to the caller's list in document order, after any items already
                    // present.
                    XMLPackageReader xmlPackageReader = (XMLPackageReader)serializer.Deserialize(xmlReader);

                    foreach (IActivityPackage package in xmlPackageReader.Packages)
                    {
                        lstPackageFiles.Add(package);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message("Failed to read the package file list from the manifest file: " + manifestFile);
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Disable activity in ActivityRegistry and all the children activities if the flag is true.
        /// </summary>
        /// <param name="featureName">atcivity name.</param>
        /// <param name="enable">enable flag</param>
        /// <param name="visible">visible flag</param>
        /// <param name="disableChild">if this flag is true, disable all the children activities</param>
        public void EnableDisableFeature(string featureName, bool enable = false, bool visible = false, bool disableChild = false)
        {
            // Both flags are written through the registry indexer, so featureName must already be
            // registered; Run checks this before calling.
            CSI.Core.ActivityRegistry.Instance.Activities[featureName].Enabled = enable;
            CSI.Core.ActivityRegistry.Instance.Activities[featureName].Visible = visible;

            // A second lookup through the utility helper supplies the manifest whose instance
            // children are walked. When it returns null, the flags set above remain but no
            // children change.
            CSI.Core.IActivityManifest activity = AM.Utilities.Util.GetActivityFromRegistry(featureName);
            if (null != activity)
            {
                if (disableChild)
                {
                    Log.Verbose("Enable/Disable child feature of activity : {0}", featureName);
                    DisableEnableChildren(activity, enable, visible);
                }
            }
            else
            {
                Log.Verbose("Feature activity {0} doesn't doesn't found in registry.", featureName);
            }
        }


        /// <summary>
        /// Disable the children activities recursively.
        /// </summary>
        /// <param name="activity">activity</param>
        /// <param name="enable">enable flag.</param>
        /// <param name="visible">visible flag.</param>
        private void DisableEnableChildren(CSI.Core.IActivityManifest activity, bool enable, bool visible)
        {
            // Recursion stops at activities whose instance has no children collection. Each child
            // is updated before its own subtree, so a whole tree ends with uniform Enabled and
            // Visible values.
            if (null != activity.Instance.Children)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, CSI.Core.IActivityManifest> keyValue in activity.Instance.Children)
                {
                    Log.Verbose("activity {0} action enabled: {1}", keyValue.Value.Name, enable.ToString());
                    keyValue.Value.Enabled = enable;
                    keyValue.Value.Visible = visible;
                    this.DisableEnableChildren(keyValue.Value, enable, visible);
                }
            }
        }
    }
}
