/*
 * Detects whether the help engine is installed and at what version, and records the outcome in the
 * shared property bag for the later install and rollback steps. Run first reads the upgrade code
 * and minimum product version out of the help MSI package named by AM.SymHelp.MSI. It then
 * enumerates installed products sharing that upgrade code and compares each version against the
 * minimum. The resulting state picks the status message, AM.SymHelp.IsInstalled and, when an
 * install or upgrade is needed, the msiexec arguments in AM.SymHelp.InstallParams. For an existing
 * install, folder and site values are copied from the registry into the bag.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Data;

using CSI.Core;
using CSI.Core.Activities;
using Microsoft.Win32;
using Win32.Msi;
using Win32.Msi.Utils;


namespace AM.Activities
{
    class CheckSymHelpEngineActivity : ActivityInstance
    {
        #region Helper Methods
        /// <summary>
        /// Fills _symhelpUpgradeCode and _symhelpMinRequiredVersion from the package's Property
        /// table. Failures are logged and rethrown so Run turns them into Failure, and the database
        /// handle is closed in finally either way.
        /// </summary>
        private void ReadMSIProperties()
        {
            IntPtr hDb = IntPtr.Zero;
            try
            {
                string symhelpMsi;
                PropertyBag.Instance.Properties.TryGetValue("AM.SymHelp.MSI", out symhelpMsi);
                Log.Verbose("Symhelp MSI: " + symhelpMsi);

                // Opens the package read-only (persist mode 0); a nonzero return code becomes an
                // exception.
                UInt32 result = Query.MsiOpenDatabaseW(symhelpMsi, 0, ref hDb);
                CheckAndThrowWin32Error(result);

                _symhelpUpgradeCode = ReadPropertyFromMSI(hDb, "UpgradeCode");
                _symhelpMinRequiredVersion = new Version(ReadPropertyFromMSI(hDb, "ProductVersion"));

                Log.Verbose("SymHelp upgrade code:" + _symhelpUpgradeCode);
                Log.Verbose("Min required version:" + _symhelpMinRequiredVersion.ToString());
            }
            catch (Exception exp)
            {
                Log.Verbose("Exception while reading manifest properties. Error: " + exp.Message);

                throw exp;
            }
            finally
            {
                // Cleanup
                if (hDb != IntPtr.Zero)
                    Core.MsiCloseHandle(hDb);
            }
        }

        /// <summary>
        /// Reads one Property-table value in four steps: open a view, execute it, fetch one row,
        /// read field 1. Each return code is checked, so a missing row, for which the fetch returns
        /// nonzero, throws instead of returning an empty string.
        /// </summary>
        private string ReadPropertyFromMSI(IntPtr hDb, string propertyName)
        {
            IntPtr hView = IntPtr.Zero;
            IntPtr hRecord = IntPtr.Zero;

            try
            {
                string query = string.Format("Select Value From Property Where Property='{0}'", propertyName);
                UInt32 result = Query.MsiDatabaseOpenViewW(hDb, query, ref hView);
                CheckAndThrowWin32Error(result);

                hRecord = Query.MsiCreateRecord(1);
                result = Query.MsiViewExecute(hView, hRecord);
                CheckAndThrowWin32Error(result);

                // The fetch replaces hRecord with the handle of the returned row.
                result = Query.MsiViewFetch(hView, ref hRecord);
                CheckAndThrowWin32Error(result);

                // Capacity in characters, including the terminating null; a longer value makes the
                // call return nonzero, which is thrown.
                UInt32 bufSize = 1024;
                StringBuilder buf = new StringBuilder((int)bufSize);
                result = Query.MsiRecordGetStringW(hRecord, 1, buf, ref bufSize);
                CheckAndThrowWin32Error(result);

                Log.Verbose("Property {0} = {1}", propertyName, buf.ToString());

                return buf.ToString();
            }
            catch (Exception exp)
            {
                Log.Error("Could not read the property:{0} from SymHelp msi. Error: {1}", propertyName, exp.Message);

                throw exp;
            }
            finally
            {
                if (hRecord != IntPtr.Zero)
                    Core.MsiCloseHandle(hRecord);

                if (hView != IntPtr.Zero)
                    Core.MsiCloseHandle(hView);
            }
        }
        #endregion


        #region Private variables
        private const string SYMHELP_PREREQ_NAME = "CSI.CSM.PrereqSymHelp";

        private const string SYMHELP_UPGRADECODE_PROPERTY = "Symhelp.UpgradeCode";
        private const string SYMHELP_MINVERSION_PROPERTY = "Symhelp.MinRequiredVersion";

        private const string MSI_VERSIONSTRING_PROPERTY = "VersionString";

        //Alvovio Help
        private const string SYMHELP_REGKEY = @"SOFTWARE\Alvovio\Symhelp";
        private const string SYMHELP_KEY_ParentWebSitePath = "ParentWebSitePath";
        private const string SYMHELP_KEY_InstallDir = "InstallDir";
        private const string SYMHELP_KEY_ContentDirectory = "ContentDirectory";

        const int ERROR_NO_MORE_ITEMS = 259;
        const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Sized for one product code from MsiEnumRelatedProductsW: a 38-character braced GUID plus
        /// its terminating null.
        /// </summary>
        const int PRODUCT_CODE_BUFFER_SIZE = 39;

        private string _symhelpUpgradeCode = null;
        private Version _symhelpMinRequiredVersion = null;

        #endregion

        #region Public Methods
        /// <summary>
        /// Returns Failure with a posted Error message when any detection step throws. Otherwise it
        /// returns Success whatever the detected state, which is reported through messages and
        /// properties.
        /// </summary>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult actResult = ActivityResult.Success;
            string statusStr = string.Empty;

            using (new ScopeLogger("Checking if Symhelp engine is installed"))
            {
                try
                {
                    statusStr = PrerequisiteMessageBuilder.Build("Running", Resources.SYMHELP_DETECTING);
                    Message.Post(MessageGroups.Application, SYMHELP_PREREQ_NAME, MessageType.Status, statusStr);
                    // Must precede the loop, which needs the upgrade code and minimum version this
                    // reads.
                    ReadMSIProperties();

                    State state = State.NotPresent;

                    uint iIndex=0;
                    uint result=0;
                    // Enumerates related products by index until the call returns nonzero, which
                    // ends the loop whether the list is exhausted or the call failed.
                    while(result==0)
                    {
                        StringBuilder productCode = new StringBuilder(PRODUCT_CODE_BUFFER_SIZE);
                        result = Core.MsiEnumRelatedProductsW(_symhelpUpgradeCode, 0, iIndex, productCode);
                        if (result == 0)
                        {
                            Log.Verbose("Product code:" + productCode.ToString());
                            string versionStr = QueryUtil.GetProductInfoString(productCode.ToString(), MSI_VERSIONSTRING_PROPERTY);
                            // A related product without a VersionString fails the whole activity.
                            if (string.IsNullOrEmpty(versionStr))
                                throw new ApplicationException("Failed to get VersionString property for Symhelp with product code:" + productCode.ToString());

                            Log.Verbose("Version string:" + versionStr);
                            Version installedVersion = new Version(versionStr);
                            // Example with a minimum of 2.1.0: products 1.5.0 then 2.3.0 give
                            // PresentAndNeedsUpgrade, then PresentAndGood and a break; 1.5.0 alone
                            // leaves PresentAndNeedsUpgrade. One product at or above the minimum,
                            // at any position, yields PresentAndGood.
                            if (installedVersion >= _symhelpMinRequiredVersion)
                            {
                                state = State.PresentAndGood;
                                break;
                            }
                            else
                            {
                                state = State.PresentAndNeedsUpgrade;
                            }

                        }
                        iIndex++;
                    }

                    if (state == State.NotPresent)
                    {
                        Log.Verbose("SymHelp engine is not installed");

                        statusStr = PrerequisiteMessageBuilder
                            .Build("Complete_NotInstalled"
                            , Resources.SYMHELP_AUTOINSTALL
                            , Resources.SYMHELP_NOT_INSTALLED_MSG);

                        Message.Post(MessageGroups.Application, SYMHELP_PREREQ_NAME, MessageType.Status, statusStr);

                        // InstallSymHelp.Undo reads this: False lets a rollback uninstall what
                        // this run installs.
                        PropertyBag.Instance.Properties["AM.SymHelp.IsInstalled"] = bool.FalseString;

                        // Fresh-install msiexec arguments for SymHelpUtils.InstallSymHelp; the
                        // ${...} tokens name other property keys and are stored unexpanded here.
                        PropertyBag.Instance.Properties["AM.SymHelp.InstallParams"]
                            = "INSTALLDIR=\"${AM.SymHelp.InstallDir}\" PARENTWEBSITE=\"${AM.SymHelp.SiteName}\"";
                    }else if (state == State.PresentAndNeedsUpgrade)
                    {
                        Log.Verbose("SymHelp engine is installed but requires to upgraded to version, {0}", _symhelpMinRequiredVersion);

                        statusStr = PrerequisiteMessageBuilder
                            .Build("Complete_NotInstalled"
                            , Resources.SYMHELP_UPGRADE_REQD
                            , Resources.SYMHELP_UPGRADE_REQD_MSG);

                        Message.Post(MessageGroups.Application, SYMHELP_PREREQ_NAME, MessageType.Status, statusStr);

                        // True although an upgrade follows, so rolling back does not uninstall a
                        // product that existed before this run.
                        PropertyBag.Instance.Properties["AM.SymHelp.IsInstalled"] = bool.TrueString;

                        // Standard Windows Installer properties that reinstall all features of the
                        // installed product from the new package.
                        PropertyBag.Instance.Properties["AM.SymHelp.InstallParams"]
                            = "REINSTALLMODE=vomus REINSTALL=ALL";
                    }
                    else
                    {
                        Log.Verbose("SymHelp engine is installed");

                        statusStr = PrerequisiteMessageBuilder
                            .Build("Complete_Installed"
                            , Resources.SYMHELP_INSTALLED
                            , Resources.SYMHELP_INSTALLED);

                        Message.Post(MessageGroups.Application, SYMHELP_PREREQ_NAME, MessageType.Status, statusStr);

                        // No AM.SymHelp.InstallParams is set when the installed version is good
                        // enough.
                        PropertyBag.Instance.Properties["AM.SymHelp.IsInstalled"] = bool.TrueString;
                    }

                    // Only an existing install is looked up in the registry; each absent value
                    // leaves its property unchanged.
                    if (state != State.NotPresent)
                    {
                        using (RegistryKey symhelpRegKey = Registry.LocalMachine.OpenSubKey(CheckSymHelpEngineActivity.SYMHELP_REGKEY))
                        {
                            if (null != symhelpRegKey)
                            {
                                if (symhelpRegKey.GetValue(CheckSymHelpEngineActivity.SYMHELP_KEY_InstallDir) != null)
                                    PropertyBag.Instance.Properties["AM.SymHelp.InstallDir"]
                                        = (string)symhelpRegKey.GetValue(CheckSymHelpEngineActivity.SYMHELP_KEY_InstallDir);

                                if (symhelpRegKey.GetValue(CheckSymHelpEngineActivity.SYMHELP_KEY_ParentWebSitePath) != null)
                                    PropertyBag.Instance.Properties["AM.SymHelp.SiteName"]
                                        = (string)symhelpRegKey.GetValue(CheckSymHelpEngineActivity.SYMHELP_KEY_ParentWebSitePath);

                                // ContentDirectory is copied into two keys; the .CCS one is what
                                // DeleteSymHelpContent removes.
                                if (symhelpRegKey.GetValue(CheckSymHelpEngineActivity.SYMHELP_KEY_ContentDirectory) != null)
                                    PropertyBag.Instance.Properties["AM.SymHelp.ContentDir.CCS"]
                                        = (string)symhelpRegKey.GetValue(CheckSymHelpEngineActivity.SYMHELP_KEY_ContentDirectory);

                                if (symhelpRegKey.GetValue(CheckSymHelpEngineActivity.SYMHELP_KEY_ContentDirectory) != null)
                                    PropertyBag.Instance.Properties["AM.SymHelp.ContentDir"]
                                        = (string)symhelpRegKey.GetValue(CheckSymHelpEngineActivity.SYMHELP_KEY_ContentDirectory);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Any failure is posted as an Error message carrying the exception text.
                    statusStr = PrerequisiteMessageBuilder
                        .Build("Complete_NotInstalled"
                        , Resources.SYMHELP_ERR_DETECTING
                        , exp.Message);

                    Message.Post(MessageGroups.Application, SYMHELP_PREREQ_NAME, MessageType.Error, statusStr);

                    actResult = ActivityResult.Failure;

                    Log.Error("Error occurred while detecting if SymHelp engine is installed");
                    Log.Error(exp);
                }

                return actResult;
            }
        }

        /// <summary>
        /// Maps a nonzero Windows Installer return code to a Win32Exception whose message is the
        /// system text for that code; for example, 2 gives "The system cannot find the file
        /// specified."
        /// </summary>
        private void CheckAndThrowWin32Error(UInt32 uiErrorCode)
        {
            if (uiErrorCode != ERROR_SUCCESS)
            {
                throw (new Win32Exception((int)uiErrorCode));
            }
        }
        #endregion
    }
}
