/*
 * Holds two validation activities. AMUserAccountValidation checks the configured account in steps:
 * it checks the format, resolves the name to a SID, rejects a DOMAIN\USER name whose domain is
 * this machine, and then tests the password with a Win32 network logon; every failure posts an
 * error message and returns Failure. ValidateMinCCSVersion reads SuiteVersion under the product's
 * Uninstall registry key and fails only when it is lower than the required minimum. A missing key
 * or value, or an exception, lets it pass.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Management;
using System.Security;
using Alvovio.AM.Util;
using System.Data.SqlClient;

using CSI.Core;
using CSI.Core.Activities;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Alvovio.CSM.Web.MWA;
using Alvovio.CSM.Web.ADSI;

using AM.Utilities;

namespace AM.Activities
{
    /// <summary>
    /// Every failure path both posts a GUI message through setMessage and returns Failure. Most
    /// paths also set FailureMessage to a more detailed text.
    /// </summary>
    public class AMUserAccountValidation : ActivityInstance 
    {
        #region Win 32 Calls
        /// <summary>
        /// Use the constant when calling the LogonUser API.
        /// </summary>
        public enum LogonTypes : uint
        {
            /// <summary>
            /// This logon type is intended for users who will be interactively using the machine, such as a user being logged on by a terminal server, remote shell, or similar process.
            /// </summary>
            Interactive = 2,

            /// <summary>
            /// This logon type is intended for high performance servers to authenticate plaintext passwords.
            /// The LogonUser function does not cache credentials for this logon type.
            /// </summary>
            Network,

            /// <summary>
            /// This logon type is intended for batch servers, where processes may be executing on behalf of a user without their direct intervention. This type is also for higher performance servers that process many plaintext authentication attempts at a time, such as mail or Web servers.
            /// The LogonUser function does not cache credentials for this logon type.
            /// </summary>
            Batch,

            /// <summary>
            /// Indicates a service-type logon. The account provided must have the service privilege enabled.
            /// </summary>
            Service,

            /// <summary>
            /// The explicit 8 breaks the sequence: Interactive is 2, Network 3, Batch 4, Service 5,
            /// NetworkClearText 8, and NewCredentials follows as 9.
            /// </summary>
            NetworkClearText = 8,

            NewCredentials
        }

        /// <summary>
        /// Use the constant when calling the LogonUser API.
        /// </summary>
        public enum LogonProviders: uint
        {
            /// <summary>
            /// Use the standard logon provider for the system. 
            /// The default security provider is negotiate, unless you pass NULL for the domain name and the user name is not in UPN format. 
            /// In this case, the default provider is NTLM. 
            /// NOTE: Windows 2000/NT:   The default security provider is NTLM.
            /// </summary>
            Default = 0,
            
            /// <summary>
            /// Values continue implicitly from Default, so WinNT35 is 1, WinNT40 is 2 and WinNT50
            /// is 3.
            /// </summary>
            WinNT35,
            
            WinNT40,
            
            WinNT50
        }

        /// <summary>
        /// SetLastError is true so that Marshal.GetLastWin32Error can report why LogonUser failed.
        /// </summary>
        [DllImport( "advapi32.dll", SetLastError = true )]
        static public extern bool LogonUser(
            String principal,
            String authority,
            String password,
            LogonTypes logonType,
            LogonProviders logonProviders,
            out IntPtr token );

        /// <summary>
        /// Releases the logon token returned by LogonUser.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        #endregion


        public override IActivityResult Run(IActivityExecutionContext context)
        {
            using (new ScopeLogger("Executing AMUserAccountValidation"))
            {
                string userName = PropertyBag.Instance.Properties[ContextProperties.CCSUserAccount];
                string password = PropertyBag.Instance.Properties[ContextProperties.Password];

                // Only the user name is logged; the password never goes to the log.
                Log.Verbose("User name" + userName);

                bool result = false;
                IntPtr token;
                // Cleared at the start so a text left over from an earlier run does not remain
                // when this run succeeds.
                FailureMessage = string.Empty;

                try
                {
                    string userEnteredName;
                    string userEnteredDomain;
                    UserAccountFormat userAccountFormat;

                    // The helper splits the entered account into name and domain and reports the
                    // format; only accounts that pass the format check reach the lookups below.
                    if (Util.ValidateUserAccountFormat(userName, out userEnteredName, out userEnteredDomain, out userAccountFormat))
                    {
                        // A name that cannot be resolved to a SID fails here, before any password
                        // check. The helper has already set FailureMessage to the reason.
                        if (!IsValidUserAccount(userName))
                        {
                            Log.Verbose(Resources.AM_Invalid_UserName);
                            Message.Post(setMessage("AM_Invalid_UserName"));
                            return ActivityResult.Failure;
                        }

                        if (userAccountFormat == UserAccountFormat.UPN)
                        {
                            //
                            // *** Use UPN format authentication
                            Log.Message("UPN format: {0}", userName);
                            // In UPN format the whole entered string is passed as the principal
                            // and the domain is null.
                            result = LogonUser(userName, null, password, LogonTypes.Network, LogonProviders.Default, out token);
                        }
                        else
                        {
                            //
                            // *** Do NOT allow local user account. *** //
                            //
                            if (IsLocalMachine(userEnteredDomain))
                            {
                                // Local accounts are refused: the domain part is compared with
                                // this machine's name, ignoring case.
                                FailureMessage = Resources.AM_Invalid_UserName;
                                Log.Verbose(Resources.AM_Invalid_UserName);
                                Message.Post(setMessage("AM_Invalid_UserName"));
                                return ActivityResult.Failure;
                            }

                            //
                            // *** Use DOMAIN\USER format authentication
                            Log.Message("Domain\\User format: Domain: {0}, User: {1}", userEnteredDomain, userEnteredName);
                            // DOMAIN\USER accounts are passed to LogonUser as separate user and
                            // domain parts.
                            result = LogonUser(userEnteredName, userEnteredDomain, password, LogonTypes.Network, LogonProviders.Default, out token);
                        }

                        if (!result)
                        {
                            // The Win32 error code is formatted into the failure text right after
                            // the failed LogonUser call.
                            string msg = String.Format(Resources.AMUserAccountValidation_LogonUserError, Marshal.GetLastWin32Error());
                            FailureMessage = msg;
                            CloseHandle(token);
                            Log.Message("LogonUser failed. Error code: {0}.", Marshal.GetLastWin32Error());
                            Message.Post(setMessage("MSG_Invalid_Credential"));
                            return ActivityResult.Failure;
                        }

                        // The token is only needed to prove the credentials, so it is closed at
                        // once.
                        CloseHandle(token);
                        Log.Message("Validation succeeded");
                    }
                    else
                    {
                        // Reached when the format check fails; this is the only failure logged at
                        // error level instead of verbose.
                        FailureMessage = Resources.AMUserAccountValidation_InvalidUserAccountFormat;
                        Log.Error("Invalid user account format");
                        Message.Post(setMessage("MSG_Invalid_Credential"));
                        return ActivityResult.Failure;
                    }
                }
                catch (Exception ex)
                {
                    // An unexpected exception is reported to the user as an invalid credential,
                    // with the exception text kept in FailureMessage.
                    string msg = String.Format(Resources.AMUserAccountValidation_Exception, ex.Message);
                    FailureMessage = msg;
                    Log.Error(ex);
                    Message.Post(setMessage("MSG_Invalid_Credential"));
                    return ActivityResult.Failure;
                }

                return ActivityResult.Success;
            }
        }

        /// <summary>
        /// Message to post as part of messages in the GUI
        /// </summary>
        /// <param name="mess"></param>
        /// <returns></returns>
        private CSI.Core.Message setMessage(string mess)
        {
            // The key is looked up in the resources; ResourceManager.GetString returns null for an
            // unknown key, and the detail then stays unset. The message is always an
            // Activity-category error.
            StatusMessage statusmsg = new StatusMessage();
            statusmsg.DetailMsg = Resources.ResourceManager.GetString(mess);
            CSI.Core.Message temp = new CSI.Core.Message();
            temp.Category = MessageCategory.Activity.ToString();
            temp.Text = statusmsg.ToString();
            temp.Type = MessageType.Error;
            return temp;
        }

        private bool IsValidUserAccount(string userAccountName)
        {
            try
            {
                // Translate throws when the account cannot be mapped, which the catch turns into
                // false with the reason stored in FailureMessage.
                NTAccount account = new NTAccount(userAccountName);
                SecurityIdentifier sid = (SecurityIdentifier)account.Translate(typeof(System.Security.Principal.SecurityIdentifier));

                return true;
            }
            catch (Exception ex)
            {
                string msg = String.Format(Resources.AMUserAccountValidation_InvalidUserName_Exception, userAccountName, ex.Message);
                FailureMessage = msg;

                Log.Verbose("Failed to translate a user account. Reason: {0}.", ex.Message);

                return false;
            }
        }

        private bool IsLocalMachine(string domainOrMachine)
        {
            // The comparison ignores case, so a lower-case machine name entered as the domain is
            // still detected as local.
            return string.Compare(domainOrMachine, System.Environment.MachineName, true) == 0;
        }

        /// <summary>
        /// Checks membership in the built-in Administrators group for the given identity and
        /// returns false on any exception.
        /// </summary>
        private bool IsInLocalAdminGroup(WindowsIdentity wId)
        {
            try
            {
                WindowsPrincipal principal = new WindowsPrincipal(wId);
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                return principal.IsInRole(sid);
            }
            catch (Exception ex)
            {
                Log.Verbose("IsInLocalAdminGroup failed. Reason: {0}.", ex.Message);
                return false;
            }
        }

    }
    public class ValidateMinCCSVersion : ActivityInstance
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            Version installedGlobalConfigVersion = null;
            Version embeddedGlobalConfigVersion = null;
            int compareVersionResult = 0;
            // The full key is this Uninstall path followed by the product name read from the
            // CCSProduct property.
            string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            string active12Name = string.Empty;


            try
            {
                PropertyBag.Instance.Properties.TryGetValue(ContextProperties.CCSProduct, out active12Name);
                string fullUnInstallPath = uninstallKey + active12Name;

                // The key is opened read-only, and a null result means the product is not
                // installed.
                using (RegistryKey CCSUninstallKey = Registry.LocalMachine.OpenSubKey(fullUnInstallPath, false))
                {
                    if (CCSUninstallKey != null)
                    {
                        // The as cast gives null for a missing value and also for a value that is
                        // not a string; both take the not-found branch.
                        string CCSInstalledVersion = CCSUninstallKey.GetValue(@"SuiteVersion") as string;
                        if (CCSInstalledVersion != null)
                        {
                            Log.Verbose("CCS Version Key: {0}", CCSInstalledVersion);
                            // Version needs at least major.minor, so a value such as "9" throws;
                            // the catch below logs it and the activity still passes.
                            installedGlobalConfigVersion = new Version(CCSInstalledVersion);

                            if (!string.IsNullOrEmpty(context.Properties[ContextProperties.MinCCSSuiteVersion]))
                            {
                                embeddedGlobalConfigVersion = new Version(context.Properties[ContextProperties.MinCCSSuiteVersion]);

                                Log.Message("The Minimum CCS Suite version is {0}", embeddedGlobalConfigVersion.ToString());
                            }

                            // If no minimum is configured, embeddedGlobalConfigVersion stays null
                            // and Version.CompareTo(null) is positive, so the check passes. For
                            // example, installed 10.1 against minimum 11.0 gives a negative result
                            // and fails.
                            compareVersionResult = installedGlobalConfigVersion.CompareTo(embeddedGlobalConfigVersion);

                            if (compareVersionResult < 0)
                            {
                                Log.Message("The installed CCS suite is the less than required minimum version");
                                string mesg = Resources.MinimumCCSVersionNotInstalled;
                                mesg = string.Format(mesg, embeddedGlobalConfigVersion.ToString());

                                Status.StatusText = Resources.DetectingminminCCSversionactivity;
                                // Progress is set to a single completed step before the error
                                // dialog is posted.
                                Status.Progress.TotalTicks = 1;
                                Status.Progress.Step = 1;

                                CSI.Core.ValidationSequenceManager.MessagePost(mesg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

                                return ActivityResult.Failure;
                            }
                            else
                            {
                                Log.Message("The installed CCS suite is the newer or same as required minimum version");
                            }


                        }
                        else
                        {
                            Log.Verbose("CCS Version Key is not found under Registry (HKLM\\{0}): UninstallPath", fullUnInstallPath);
                        }


                    }
                    else
                    {
                        Log.Verbose("CCS Uninstall Key is not found. CCS is not installed: HKLM\\{0}", fullUnInstallPath);
                        // An absent product counts as success, so this check only limits machines
                        // where the product is already installed.
                        return result;
                    }
                }
            }

            catch (Exception ex)
            {
                // Exceptions are swallowed: result is still Success, so a broken registry read
                // does not block the install.
                Log.Error("Exception occurred in ValidateMinCCSVersion. Ignoring this error");
                Log.Error(ex);
            }
            Log.Message("Leaving ValidateMinCCSVersion activity");

            return result;
        }

    }
}
