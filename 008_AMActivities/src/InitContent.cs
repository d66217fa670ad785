/*
 * Looks for an installed server in the local machine registry. When it finds one, it points the
 * installation at the server's install directory and sets to "False" the property bag flags for
 * target path change, cache modify, the uninstall entry and cache copy. The cache path is read
 * from the product's uninstall key, which is named from the AM.Core.ProductName property. If the
 * server key or its install directory value is missing, the user gets an error message and the
 * activity fails.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using CSI.Core;
using CSI.Core.Activities;

namespace AM.Activities
{
    /// <summary>
    /// The activity is initializing properties.
    /// </summary>
    public class InitContent : ActivityInstance
    {
        #region members
        const string _ServerKey = @"SOFTWARE\Alvovio\ResponseAssessmentServer";
        /// <summary>
        /// {0} is filled with AM.Core.ProductName; a product name X gives
        /// Software\Microsoft\Windows\CurrentVersion\Uninstall\X under HKLM.
        /// </summary>
        const string _ProdUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0}";

        const string _InstallDir = @"InstallDirectory";
        const string _CacheDir = @"CacheDirectory";
        const string _ContentVersionKey = @"ContentVersion";
        #endregion

        #region RAMActivity Implementation
        /// <summary>
        /// Reads the install directory and cache path of the installed server
        /// and fails when the server is not installed.
        /// </summary>
        /// <param name="context">Rule engine params context.</param>
        /// <returns>Activity result.</returns>

        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            Log.Verbose("Running InitContent");
            // Set only when the server key exists and has an InstallDirectory value; the result of
            // the uninstall key lookup does not affect it.
            bool amFound = false;
            string strMsg = string.Empty;
            try
            {
                // Determine Installdir using the server key in registry
                RegistryKey serverKey = Registry.LocalMachine.OpenSubKey(_ServerKey);
                // The finally block disposes the server key even when a cast or a property write
                // inside the block throws.
                try
                {
                    if (null != serverKey)
                    {
                        // Make sure that we can get at the installdir
                        if (serverKey.GetValue(_InstallDir) != null)
                        {
                            // GetValue is cast to string, so a value of another registry type
                            // throws InvalidCastException, which reaches the outer catch.
                            Log.Verbose("Install directory:" + (string)serverKey.GetValue(_InstallDir));
                            PropertyBag.Instance.Properties["CSI.InstallDir"] = (string)serverKey.GetValue(_InstallDir);
                            // The flags are stored as the string "False" because the bag holds
                            // string values.
                            PropertyBag.Instance.Properties["CSI.AllowInstallTargetPathChange"] = "False";
                            PropertyBag.Instance.Properties["CSI.CacheModify"] = "False";
                            Log.Verbose("Setting create Cache and Cache copy activities from framework to false.");
                            PropertyBag.Instance.Properties["CSI.CreateARPEntry"] = "False";
                            PropertyBag.Instance.Properties["CSI.CopyCache"] = "False";


                            // Determine cacheDir using the product name in product uninstall key
                            string prodUninstallKey = string.Format(_ProdUninstallKey, PropertyBag.Instance.Properties["AM.Core.ProductName"]);
                            Log.Verbose("Uninstall key:" + prodUninstallKey);
                            RegistryKey ProdserverKey = Registry.LocalMachine.OpenSubKey(prodUninstallKey);
                            // When the uninstall key is absent, CSI.CachePath keeps its previous
                            // value and the server still counts as found.
                            if (null != ProdserverKey)
                            {
                                // A missing CacheDirectory value gives null, which the string cast
                                // passes through unchanged.
                                PropertyBag.Instance.Properties["CSI.CachePath"] = (string)ProdserverKey.GetValue(_CacheDir);
                                Log.Verbose("Cache Path:" + PropertyBag.Instance.Properties["CSI.CachePath"]);
                            }

                            amFound = true;
                        }
                    }
                }
                finally
                {
                    if(serverKey!=null)serverKey.Dispose();
                }

                if (false == amFound)
                {
                    strMsg = Resources.CoreAMNotInstalled;
                    // The message is posted before the failure is logged and the result is set.
                    ValidationSequenceManager.MessagePost(strMsg, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Log.Error(strMsg);
                    result = ActivityResult.Failure;
                }
            }
            catch (System.Exception ex)
            {
                // On every path that reaches this catch, result has not yet been changed from
                // Success, so the activity still passes after logging.
                Log.Error("Exception occurred in InitContent. Ignoring this error");
                Log.Error(ex);
            }
            Log.Message("Leaving InitContent activity");
            return result;
        }
        #endregion
    }
}
