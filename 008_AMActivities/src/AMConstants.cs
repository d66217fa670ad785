/*
 * Holds the string keys under which installer activities store and read values in the shared
 * property bag, the element names used to read activity settings from XML, fixed registry and file
 * names, and the query and edition ids used to check a SQL Server instance. It also defines
 * CheckCCSAMAdminRole, an activity that fails unless the Windows account running the installer is
 * in the RAM_Administrators role, and tells the user through the validation message box when it is
 * not. UpdateServiceConfig reads several of the same keys as string literals rather than through
 * these constants, so a key value changed here must be changed there as well.
 */
using System;
// System.Windows.Forms namespace is used for the message box buttons and icons
using System.Windows.Forms;
using CSI.Core;
using CSI.Core.Activities;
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
using System.DirectoryServices;

namespace AM.Activities
{
    public class AMConstants
    {

        /// <summary>
        /// AM_Email_Server holds the key "AM_Email_ExchangeProfile", not text built from its field
        /// name; UpdateServiceConfig reads the profile key, this key and the port key by the same
        /// literals and passes their values to updateconfig.
        /// </summary>
        public const string AM_Email_Profile = "AM_Email_Profile";
        public const string AM_Email_Server = "AM_Email_ExchangeProfile";
        public const string AM_Email_Port = "AM_Email_Port";
        public const string CSI_WebPortal_IISVersion7AndAbove = "CSI.WebPortal.IISVersion7AndAbove";
        // Username
        public const string CSI_UserAccount_AM_UserAccount = "CSI.UserAccount.AM.UserAccount";
        /// <summary>
        /// Same key text as PROPERTY_AM_PASSWORD below; the leading asterisk is part of the key
        /// string itself, so a lookup must include it.
        /// </summary>
        public const string CSI_UserAccount_AM_Password = "*CSI.UserAccount.AM.Password";
        public const string CSI_UserAccount_AM_Server_DeafultPort = "CSI.Defaults.Service.Port";
        public const string CSI_UserAccount_AM_Server_DeafultEmailPort = "CSI.Defaults.EmailService.Port";
        public const string CSI_UserAccount_AM_Server_DeafultEmailProfile = "CSI.Defaults.Email.Profile";
		/// <summary>
		/// UpdateServiceConfig reads this key, "CSM.AM.Service.Port", for the port it passes to the
		/// certificate utility and to updateconfig.
		/// </summary>
		public const string CSI_UserAccount_AM_Server_Port = "CSM.AM.Service.Port";
		
		//Internal web site detail
        public const string CSI_AM_Site = "CSI.AM.Site";
        public const string CSI_AM_Apppool = "CSI.AM.ApplicationPool";
        public const string CSI_AM_VirtualDirectory = "CSM.AM.VirtualDirectory";
        /// <summary>
        /// UpdateServiceConfig parses this key's value with Boolean.Parse, so it must hold "True"
        /// or "False" before that activity runs.
        /// </summary>
        public const string AM_WebPortal_IsSSLEnabledForSite = "AM.WebPortal.IsSSLEnabledForSite";

        //Import content
        public const string Elem_ImportContent = "CSI.AM.ImportContent";
        /// <summary>
        /// ImportContentXML takes Content as its XML root and reads the File and ConnectionString
        /// values named by the next two constants.
        /// </summary>
        public const string Elem_Content = "Content";
        public const string Elem_Xml = "File";
        public const string Elem_ContentConnectionString = "ConnectionString";

        //Execute SQL scripts
        public const string Elem_ExecuteSQL = "CSI.CSM.ExecSQLScripts";
        public const string Elem_SQLScript = "SQLScript";
        public const string Elem_Script = "Script";
        /// <summary>
        /// Same text as Elem_ContentConnectionString; the two constants sit in different element
        /// groups but resolve to the same name.
        /// </summary>
        public const string Elem_ConnectionString = "ConnectionString";

        /// <summary>
        /// UpdateServiceConfig reads this key to name the first application that gets Require SSL.
        /// </summary>
        public const string CSI_AM_VirtualDirectoryName = "CSI.AM.VirtualDirectoryName";

        /// <summary>
        /// The key strings in this group use the spelling "Lagecy", and lookups must match that
        /// text exactly, not the field names.
        /// </summary>
        public const string CSI_AM_Legacy_Server_InstallPath = "CSI.Lagecy.Server.InstallDir";
        public const string CSI_AM_Legacy_Server_Port = "CSI.Lagecy.Server.Port";
        public const string CSI_AM_Legacy_Server_Version = "CSI.Lagecy.Server.Version";
        public const string CSI_AM_Legacy_Server_HotfixLevel = "CSI.Lagecy.Server.HotfixLevel";
        public const string CSI_AM_Legacy_Server_HotFixVersion = "CSI.Lagecy.Server.HotFixVersion";
        public const string CSI_AM_Legacy_Server_ServicePackLevel = "CSI.Lagecy.Server.ServicePackLevel";
        public const string CSI_AM_Legacy_Server_ServicePackVersion = "CSI.Lagecy.Server.ServicePackVersion";

        public const string CSI_AM_Legacy_Client_InstallPath = "CSI.Lagecy.Client.InstallDir";
        public const string CSI_AM_Legacy_Client_Version = "CSI.Lagecy.Client.Version";

        public const string CSI_AM_Default_InstallDir_Name = "CSI.ProductShortName";


        // Legacy Components for v10.5 and v10.0
        public const string AM_Legacy_Server_v10_5_Name = "";
        public const string AM_Legacy_Server_v10_Name = "";
        public const string AM_Legacy_Client_v10_5_Name = "";
        public const string AM_Legacy_Client_v10_Name = "";
        // Backup & Restore files
        public const string Elem_BackupFiles = "CSI.CSM.BackupFiles";
        public const string Elem_RestoreFiles = "CSI.CSM.RestoreFiles";
        public const string Elem_BackupFile = "BackupFile";
        public const string Elem_FilePath = "FilePath";
        public const string Elem_BackupFolder = "BackupFolder";
        public const string Elem_RestoreFile = "RestoreFile";
        public const string Elem_FileName = "FileName";
        public const string Elem_RestoreFolder = "RestoreFolder";

        //Shortcut
        public const string AM_AdminWebConsoleURL = "AM.AdminWebConsoleURL";
        public const string CSI_InstallMode = "CSI.InstallMode";
        /// <summary>
        /// Verbatim string, so each backslash is a single separator in a relative path that begins
        /// with Programs.
        /// </summary>
        public const string AM_ShortcutDir = @"Programs\Alvovio Corporation\CCS Assessment Manager";
        public const string AM_ShortcutFileName = "CCS Assessment Manager Admin Web Client.url";

        // Alvovio Help constants

        public const string CSM_SymHelp_IsInstalled = "AM.SymHelp.IsInstalled";
        public const string CSM_SymHelp_SiteName = "AM.SymHelp.SiteName";
        public const string CSM_SymHelp_URL = "AM.SymHelp.URL";
        public const string CSM_SymHelp_InstallDir = "AM.SymHelp.InstallDir";
        public const string CSM_SymHelp_DefaultTargetFolder = "AM.SymHelp.DefaultTargetFolder";
        public const string CSM_SymHelp_InstallParams = "AM.SymHelp.InstallParams";
        /// <summary>
        /// Regular string literal, so each doubled backslash is one separator in this registry
        /// subkey path.
        /// </summary>
        public const string CSM_SymHelp_Reg_Key = "SOFTWARE\\Alvovio\\Symhelp";
        public const string CSM_SymHelp_Reg_Value = "CCS_AM";
        public const string CSM_SymHelp_Install_LogFile = "AlvovioHelpInstall.log";
        public const string CSM_SymHelp_Uninstall_LogFile = "AlvovioHelpUninstall.log";
        public const string CSM_SymHelp_MSI = "AM.SymHelp.MSI";
        public const string CSM_SymHelp_MSI_ProductCode = "AM.SymHelp.MSI.ProductCode";
        public const string CSM_SymHelp_ContentDir = "AM.SymHelp.ContentDir.CCS";
        //Logging
        public const string CSM_LogFolder = "CSI.LogsFolderPath";

        public const string AM_SymHelp_ContentDir = "AM.SymHelp.ContentDir";

        //MSI Components Constants
        public const string CSI_InstalledProductCodeProperty = "CSI.CurrentMsiPackageInstalledProductCode";
        public const string AM_ProductVersion = "ProductVersion";

        // Database Parameters Constants
        public const string CSI_DBParams_AM_XmlPropertyName = "CSI.CSM.AM.DBParams";
        public const string CSI_DBParams_XmlPropertyElement_DBParams = "DBParams";
        public const string CSI_DBParams_XmlPropertyElement_Server = "Server";
        public const string CSI_DBParams_XmlPropertyElement_Port = "Port";
        public const string CSI_DBParams_XmlPropertyElement_Instance = "Instance";
        public const string CSI_DBParams_XmlPropertyElement_DatabaseName = "DatabaseName";
        public const string CSI_DBParams_XmlPropertyElement_UserAccount = "UserAccount";
        public const string CSI_DBParams_XmlPropertyElement_Password = "Password";
        public const string CSI_DBParams_XmlPropertyElement_AuthenticationType = "AuthenticationType";
        public const string CSI_DBParams_XmlPropertyElement_ConnectionString = "ConnectionString";
        public const string CSI_DBParams_XmlPropertyElement_ConnectionStringToDisplay = "ConnectionStringToDisplay";
        public const string CSI_DBParams_XmlPropertyElement_UseExistingDatabase = "UseExistingDatabase";
        public const string CSI_DBParams_XmlPropertyElement_UseSSL = "UseSSL";

        // Detailed properties
        public const string CSI_DBParams_AM_Server = "CSI.AM.DBParams.Server";
        public const string CSI_DBParams_AM_Server_Restored = "CSI.AM.DBParams.Server.Restored";
        public const string CSI_DBParams_AM_Port = "CSI.AM.DBParams.Port";
        public const string CSI_DBParams_AM_Instance = "CSI.AM.DBParams.Instance";
        public const string CSI_DBParams_AM_DatabaseName = "CSI.AM.DBParams.DatabaseName";
        public const string CSI_DBParams_AM_UserAccount = "CSI.AM.DBParams.UserAccount";
        /// <summary>
        /// The Password and ConnectionString keys carry a leading asterisk, unlike the other
        /// DBParams keys, and reads must include it.
        /// </summary>
        public const string CSI_DBParams_AM_Password = "*CSI.AM.DBParams.Password";
        public const string CSI_DBParams_AM_AuthenticationType = "CSI.AM.DBParams.AuthenticationType";
        public const string CSI_DBParams_AM_ConnectionString = "*CSI.AM.DBParams.ConnectionString";
        public const string CSI_DBParams_AM_ConnectionStringToDisplay = "CSI.AM.DBParams.ConnectionStringToDisplay";
        public const string CSI_DBParams_AM_UseExistingDatabase = "CSI.AM.DBParams.UseExistingDatabase";
        public const string CSI_DBParams_AM_UseSSL = "CSI.AM.DBParams.UseSSL";

        public const string CSI_Defaults_DBParams_AM_DatabaseName = "CSI.Defaults.DBParams.AM.DatabaseName";
        public const string CSI_Defaults_DBParams_UI_Instance = "CSI.Defaults.DBParams.UI.Instance";
        public const string CSI_Defaults_DBParams_UI_Server = "CSI.Defaults.DBParams.UI.Server";
        public const string CSI_Defaults_DBParams_UI_PortNumberDisplayString = "CSI.Defaults.DBParams.UI.PortNumberDisplayString";

        public const string PROPERTY_AM_PASSWORD = "*CSI.UserAccount.AM.Password";
        public const string WindowsAuthentication = "Windows";
        public const string SQLAuthentication = "SQL";

        /// <summary>
        /// SQLServer2005_MajorVersion and SQL2005_MAJOR_VERSION both hold 9; the major version is
        /// the leading number of the productversion string, for example 9 from "9.00.3042.00", and
        /// the product level is compared against text such as "SP2".
        /// </summary>
        public const int SQLServer2005_MajorVersion = 9;
        public const string SQLServer2005_ProductLevel = "SP2";

        /// <summary>
        /// Holds two characters, a semicolon and a double quote.
        /// </summary>
        public const string INVALID_CHARACTERS_DB_PAGE = ";\"";

        //time out 30 mins
        public const int Default_Connection_TimeOut = 1800;


        /// <summary>
        /// Returns one row with four columns in this order: product version, product level, edition
        /// name and numeric edition id; code that reads the row by column index depends on this
        /// order.
        /// </summary>
        public const string SQL_SERVER_VERSION_QUERY = @"SELECT SERVERPROPERTY('productversion'), SERVERPROPERTY('productlevel'), SERVERPROPERTY('edition'), SERVERPROPERTY('editionid')";
        public const int SQL2005_MAJOR_VERSION = 9;

        //SQL Server 2005 Editions and Editionids
        // SELECT SERVERPROPERTY('edition')

        public const Int32 DesktopEdition = -1253826760;
        /// <summary>
        /// These values are compared against the editionid column, which SQL Server returns as an
        /// int. ExpressEditionwithAdvancedServices below is UInt32 because 4161255391 exceeds
        /// Int32.MaxValue (2147483647). The same 32 bits read as a signed int give 4161255391 −
        /// 4294967296 = −133711905, so a signed editionid must be converted before it is compared
        /// with that constant.
        /// </summary>
        public const Int32 ExpressEdition = -1592396055;
        public const Int32 StandardEdition = -1534726760;
        public const Int32 WorkgroupEdition = 1333529388;
        public const Int32 EnterpriseEdition = 1804890536;
        public const Int32 PersonalEdition = -323382091;
        public const Int32 DeveloperEdition = -2117995310;
        public const Int32 EnterpriseEvaluationEdition = 610778273;
        public const Int32 WindowsEmbeddedSQL = 1044790755;
        // 4161255391	"Express Edition with Advanced Services"
        public const UInt32 ExpressEditionwithAdvancedServices = 4161255391;
    }

    /// <summary>
    /// Activity to check whether the installing user is a member of the
    /// RAM_Administrators role. If not, an error message is shown and the activity fails
    /// </summary>
    public class CheckCCSAMAdminRole : ActivityInstance
    {
        /// <summary>
        /// Run activity
        /// checks the role membership of the current user and fails the activity
        /// if the user is not an administrator or the check throws
        /// </summary>
        /// <param name="context">
        /// rule engine params context
        /// </param>
        /// <returns>IActivityResult</returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            // Starts as Success, so a member of the role passes without any message.
            IActivityResult result = ActivityResult.Success;
            Log.Verbose("Running CheckCCSAMAdminRole");
            try
            {
                // Builds a principal from the token of the process that runs the installer;
                // IsInRole with a plain name checks that account's Windows group memberships.
                WindowsPrincipal winPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool roleStatus = winPrincipal.IsInRole("RAM_Administrators");
                Log.Verbose("Is the install user CCS AM administrator: "+ roleStatus.ToString());
                if (!roleStatus)
                {
                    // The message is shown only to a non-member; the return value is ignored
                    // because OK is the only button.
                    ValidationSequenceManager.MessagePost(Resources.UserNotCCSAMAdmin,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    result = ActivityResult.Failure;
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example one raised while reading the current identity, fails
                // the activity without showing a message; only the log records it.
                Log.Error("Exception occurred in CheckCCSAMAdminRole activity. Ignoring this error");
                Log.Error(ex);
                result = ActivityResult.Failure;
            }
            Log.Message("Leaving CheckCCSAMAdminRole activity");
            return result;
        }
    }
}
