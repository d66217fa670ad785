using System;
using CSI.Core;
using CSI.Core.Activities;
using Microsoft.Win32;
using AM.Utilities;
namespace AM.Activities
{
    /// <summary>
    /// This class is used for deleting the key
    /// </summary>
    public class DeleteContentUninstallkey : ActivityInstance
    {
        private const string _ProdUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0}";
        private const string _ContentVersionKey = "ContentVersion";

        /// <summary>
        /// Removing specific key from the registry based on the system hive support
        /// </summary>
        /// <param name="context">Activity execution context.</param>
        /// <returns>Returns the activity result.</returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            try
            {
                // The key path is the uninstall entry named after the AM.Core.ProductName
                // property.
                string uninstallkey = string.Format(_ProdUninstallKey, PropertyBag.Instance.Properties["AM.Core.ProductName"]);
                Log.Verbose(uninstallkey);
                // The key is opened writable because a value is deleted from it; a missing key is
                // not an error.
                using (RegistryKey contentUninstallkey = Registry.LocalMachine.OpenSubKey(uninstallkey, true))
                {
                    if (null != contentUninstallkey)
                    {
                        //Check whether the value is existing or not
                        if (null != contentUninstallkey.GetValue(_ContentVersionKey))
                        {
                            contentUninstallkey.DeleteValue(_ContentVersionKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error DeleteContentUninstallkey");
                Log.Error(ex);
                result = ActivityResult.Failure;
            }
            return result;
        }
    }
}
