using System;
using System.Linq;
using System.Text;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.DirectoryServices;
using System.Resources;
using System.Reflection;

using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;

namespace RAMInstallCommon
{
	/// <summary>
	/// Contains public methods to check if prerequisites are met on the target server
	/// </summary>
	static class InstallerValidations
	{
		public enum LogonTypes : uint
		{
			Interactive = 2,
			Network = 3,
			Batch = 4,
			Service = 5,
			NetworkClearText = 8,
			NewCredentials = 9
		}
		public enum LogonProviders : uint
		{
			Default = 0, // default for platform (use this!)
			WinNT35,
			WinNT40,     // uses NTLM
			WinNT50      // negotiates Kerb or NTLM
		}

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool LogonUser(
						string principal,
						string authority,
						string password,
						LogonTypes logonType,
						LogonProviders logonProvider,
						out IntPtr token);
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr handle);

		//Title to be used for various error messagebox shown
		private const string strMsgTitle = "Alvovio RAM";
		private const string _dbconnstringnocatalog = "Data Source={0};Integrated Security=True;";
		private const string _dbconnstring = "Data Source={0};Initial Catalog={1};Integrated Security=True;";
		private const string _dbcredconnstring = "Data Source={0};User ID={1};Password={2}";
		#region Public methods used by NAnt

		/// <summary>
		/// Checks for local admin.
		/// </summary>
		/// <returns></returns>
		public static bool CheckForLocalAdmin()
		{
			Console.WriteLine("Entering: CheckLocalAdmin");

			// This is the token of the current process identity, not a new logon. It checks
			// whether the user running the installer is an administrator.
			IntPtr token = LogonUser();
            // This is the well-known SID of the built-in Administrators group. It is compared by
            // SID rather than by name, so the check does not depend on the localized group name.
            string sLocalAdmin = "S-1-5-32-544";
            IdentityReference administratorsGroup = new SecurityIdentifier(sLocalAdmin);
            WindowsIdentity windowsIdentity = new WindowsIdentity(token);

            // Group membership is read from the token, so a membership granted after the token was
            // issued is not seen until the user logs on again.
            bool isLocalAdmin = windowsIdentity.Groups.Contains(administratorsGroup);

			if (isLocalAdmin)
			{
				return true;
			}
            
            //Set RM to make use of non-exe resource dll for Localization
            ResourceManager rm = new ResourceManager("RAMInstallCommon.Resources", Assembly.GetExecutingAssembly());

            string strErrorLoggedOnUserNotLocalAdmin = rm.GetString("ErrorLoggedOnUserNotLocalAdmin");
            System.Windows.Forms.MessageBox.Show(strErrorLoggedOnUserNotLocalAdmin, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}

        /// <summary>
        /// Checks for IIS prerequisite.
        /// </summary>
        /// <returns></returns>
        public static bool CheckForIISPrereq()
        {
            // IIS stores its installed version under this key in HKLM. The key is absent when IIS
            // is not installed, and that case gets the same error as a version that is too old.
            const string strUninstallRegKey = "SOFTWARE\\Microsoft\\InetStp";
            int iIISmajorversion = 6; // we need IIS 6 or higher. 
            
            //Set RM to make use of non-exe resource dll for Localization
            ResourceManager rm = new ResourceManager("RAMInstallCommon.Resources", Assembly.GetExecutingAssembly());

            
            try
            {
                using (Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strUninstallRegKey))
                {
                    if (hklm != null)
                    {
                        object objval = hklm.GetValue("MajorVersion");
                        // The value must be a DWORD. A value stored as a string is not an int, so
                        // it is reported as missing.
                        if (objval is int && (int)objval >= iIISmajorversion)
                        {
                            Console.WriteLine("IIS version 6 or greater is installed!!");
                            return true;
                        }
                    }
                    //If MajorVersion registry value doesn't exists, throw warning
                    string strErrorMessage = rm.GetString("ErrorIISMinNotInstalled");
                    System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error); 
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception occurs when checking IIS v6.0 or greater server installed.");
                Console.WriteLine(e);
                // Unlike the other checks, this one rethrows. Main does not catch it, so a
                // registry access failure ends the process with an unhandled exception rather than
                // returning -1.
                throw;
            }            
        }

		/// <summary>
		/// Checks whether provided user account is valid & has permissions on local machine
		/// </summary>
		/// <param name="UserAccount">User account</param>
		/// <returns>False if account is not valid else true</returns>
		public static bool CheckForUserAccount(string UserAccount)
		{
            //Set RM to make use of non-exe resource dll for Localization
            ResourceManager rm = new ResourceManager("RAMInstallCommon.Resources", Assembly.GetExecutingAssembly());
			string strErrorMessage = string.Empty;


			//Validate input format 
			string[] sArryCred = UserAccount.Split(',');
			if(sArryCred.Length != 2)
			{

                strErrorMessage = rm.GetString("ErrorInvalidCredential");
                System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			string UserName = sArryCred[0];
			string Password = sArryCred[1];
            bool IsAccessAllowed = false;
            IntPtr lToken;

			// The order is: format check, then account lookup, then logon. Each step shows its own
			// message and stops, so only the first failure is reported.
			try
			{
                // A backslash or '@' means a domain-qualified or UPN account. Anything else is
                // treated as a local account name.
                if (UserName.Contains("\\") || UserName.Contains("@"))
                {
                    string UserPart = string.Empty, DomainPart = string.Empty;
                    InstallerValidations.UserAccountFormat UserFormat;

                    if (!ValidateUserAccountFormat(UserName, out UserPart, out DomainPart, out UserFormat))
                    {
                        strErrorMessage = rm.GetString("ErrorInvalidCredential");
                        System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // for global catalog
                    if(!IsValidUserAccount(UserName))
                    {
                        strErrorMessage = rm.GetString("ErrorInvalidUserName");
                        System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // For a UPN the full "user@suffix" string is passed as the principal with a
                    // null authority, and LogonUser resolves the domain itself.
                    if (UserFormat == InstallerValidations.UserAccountFormat.UPN)
                    {
                        // for membership token
                        // logonType (LogonTypes.Network) is used for L3 authentication
                        IsAccessAllowed = LogonUser(UserName, null, Password, LogonTypes.Network, LogonProviders.Default, out lToken);
                    }
                    else // domain.com\username - pre windows 2000 format
                    {
                        if (IsLocalMachine(DomainPart))
                        {
                            strErrorMessage = rm.GetString("ErrorInvalidUserName");
                            System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        // The Network logon type checks the password without requiring the
                        // interactive or service logon right on this machine.
                        IsAccessAllowed = LogonUser(UserPart, DomainPart, Password, LogonTypes.Network, LogonProviders.Default, out lToken);
                    }
                    
                    if (!IsAccessAllowed)
                    {
                        CloseHandle(lToken);

                        strErrorMessage = rm.GetString("ErrorInvalidCredential");
                        System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else // non-domain local user - authenticate on the local machine itself
                {
                    if (!IsValidUserAccount(UserName))
                    {
                        strErrorMessage = rm.GetString("ErrorInvalidUserName");
                        System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    IsAccessAllowed = LogonUser(UserName, null, Password, LogonTypes.Network, LogonProviders.Default, out lToken);
                    if (!IsAccessAllowed)
                    {
                        CloseHandle(lToken);

                        strErrorMessage = rm.GetString("ErrorInvalidCredential");
                        System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
			}
			catch(Exception e)
			{
                // This covers exceptions from the lookup, from the logon or from the directory
                // search inside ValidateUserAccountFormat. The exception message is shown to the
                // user in the localized text.
                strErrorMessage = string.Format(rm.GetString("ErrorCouldNotVerifyCredentials"), e.Message);
                System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
            Console.WriteLine("Credentials are valid!!!");
            return true;
        }

		/// <summary>
		/// Check for valid port.
		/// </summary>
		/// <returns></returns>
		public static bool CheckForValidPort(string portinfo)
		{
            // This returns false for a port number that is out of range and for one that is
            // already bound. Each case has already shown its own message.
            return IsValidPort(portinfo);
		}

        /// <summary>
        /// Check for valid installer path.
        /// </summary>
        /// <returns></returns>
        public static bool CheckForInstallerPath(string path)
        {
            // Whitespace is trimmed from both ends first, so " C:\App " is checked as "C:\App".
            string TargetDir = path.Trim();//user can input the path with leading or trailing white spances, so trim it before checking
            //Set RM to make use of non-exe resource dll for Localization
            ResourceManager rm = new ResourceManager("RAMInstallCommon.Resources", Assembly.GetExecutingAssembly());

            foreach (char c in TargetDir)
            {
                // A forward slash is rejected outright, even though Windows accepts it as a
                // separator. This keeps the backslash split below as the only way the path is
                // split.
                if (c == '/')
                {
                    string strErrorMessage = rm.GetString("TargetDirectoryInvalidCharsMsg");
                    System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
          //expample \d\. install to path with multile . or space in directory names will lead to target dir creation issue.
            string[] patharray = TargetDir.Split(new char[] { '\\' });
            char[] nameseptrim = new char[] { '.' };
            string targetpath = string.Empty;
            // Each non-empty segment is checked, and the path is rebuilt from the segments. Empty
            // segments from doubled or leading backslashes are dropped, so "C:\\App\" becomes
            // "C:\App".
            foreach (string temp in patharray)
            {
                
                if (!string.IsNullOrEmpty(temp))
                {
                    // A segment that starts with '.' or a space, or ends with a space, is refused.
                    // Windows would change such names when it creates the folder.
                    if (temp.StartsWith(".") || temp.StartsWith(" ") || temp.EndsWith(" "))
                    {
                        System.Windows.Forms.MessageBox.Show(rm.GetString("TargetDirectoryInvalidCharsMsg"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    
                        // Trailing dots are trimmed from each segment. The first segment gets a
                        // backslash so that Path.Combine treats it as the drive root. For example,
                        // "C:\App..\Data" becomes "C:\App\Data".
                        if (string.IsNullOrEmpty(targetpath))
                            targetpath = temp.TrimEnd(nameseptrim) + "\\";
                        else
                        {
                            try
                            {
                                targetpath = Path.Combine(targetpath, temp.TrimEnd(nameseptrim));
                            }
                            catch (ArgumentException)
                            {
                                System.Windows.Forms.MessageBox.Show(rm.GetString("TargetDirectoryInvalidCharsMsg"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return false;
                            }
                        }
                    
                    
                }

                

            }
            // From here on, the rebuilt path is used for checking and creation, not the raw input.
            // Assigning to path does not reach the caller.
            path = targetpath;
            TargetDir=targetpath;
           
            // The path is empty here when the input was blank or made only of backslashes.
            if (TargetDir == string.Empty)
            {
                System.Windows.Forms.MessageBox.Show(rm.GetString("TargetDirectoryEmptyMessage"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            //Contains invalid characters

            char[] invalidChars = Path.GetInvalidPathChars();
            foreach (char ch in invalidChars)
            {
                if (TargetDir.Contains(ch.ToString()))
                {
                    string strErrorMessage = rm.GetString("TargetDirectoryInvalidCharsMsg");
                    System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            //Find specified drive from input path

            //Get drive name
            string TargetDriveName = Path.GetPathRoot(TargetDir);

            //Get drive collection
            DriveInfo[] driveCollection = DriveInfo.GetDrives();
            bool IsValidDrive = false;
            //To remove \ at the end
            string DriveCharToShow = TargetDriveName.TrimEnd(new char[] { '\\' });

            foreach (DriveInfo driveInfo in driveCollection)
            {
                // Drive names from DriveInfo end in a backslash ("C:\"), which is why the root is
                // compared before the backslash is trimmed for display.
                if (TargetDriveName.Equals(driveInfo.Name, StringComparison.OrdinalIgnoreCase))
                {
                    IsValidDrive = true;
                    // Only fixed, ready drives are accepted. Removable, network and optical drives
                    // fail even when they exist.
                    if (driveInfo.DriveType != DriveType.Fixed)
                    {
                        string strErrorMessage = string.Format(rm.GetString("CreateTargetDirectoryDriveNotFixedMsg"), DriveCharToShow);
                        System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    else if (!driveInfo.IsReady)
                    {
                        string strErrorMessage = string.Format(rm.GetString("CreateTargetDirectoryDriveNotReadyMsg"), DriveCharToShow);
                        System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
            }


            //If the specified drive is not valid, give message to user
            if (!IsValidDrive)
            {
                string strErrorMessage = string.Format(rm.GetString("CreateTargetDirectoryDriveNotFoundMsg"), DriveCharToShow);
                System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }


            //Create target directory if it does not exist yet.
            if (!Directory.Exists(TargetDir))
            {
                try
                {
                    //Create target directory
                    Directory.CreateDirectory(TargetDir);
                }
                catch (ArgumentNullException)
                {
                    // ArgumentNullException is caught before ArgumentException because it derives
                    // from it. The same order applies to PathTooLong and DirectoryNotFound before
                    // IOException.
                    System.Windows.Forms.MessageBox.Show(rm.GetString("CreateTargetDirectoryArgExpMsg"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                catch (PathTooLongException)
                {
                    System.Windows.Forms.MessageBox.Show(rm.GetString("CreateTargetDirectoryPathLimitExpMsg"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                catch (DirectoryNotFoundException)
                {
                    System.Windows.Forms.MessageBox.Show(rm.GetString("CreateTargetDirectoryDirNotFoundExpMsg"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                catch (ArgumentException)
                {
                    System.Windows.Forms.MessageBox.Show(rm.GetString("CreateTargetDirectoryArgExpMsg"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                catch (IOException)
                {
                    System.Windows.Forms.MessageBox.Show(rm.GetString("CreateTargetDirectoryIOExpMsg"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    System.Windows.Forms.MessageBox.Show(rm.GetString("CreateTargetDirectoryNoAccessExpMsg"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                catch (NotSupportedException)
                {
                    System.Windows.Forms.MessageBox.Show(rm.GetString("CreateTargetDirectoryUnsupportedExpMsg"), strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            else
            {
                //Since the wizard allows user to fixy only installer dir and underlying sub directory will be automatically created.
                //So, devs expect permission should granted with root installer path in plan instead of target path. Doing same here.

                if (!CheckPrivilegeOnTargetDir(TargetDir))
                {
                    string strErrorMessage = rm.GetString("ErrorTargetPathPermission");
                    System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }            
            return true;
        }

        /// <summary>
        /// Validate SQL connection for Database Page.
        /// </summary>
        /// <returns></returns>
        public static bool CheckForSQLConnectionDBPage(string connstring)
        {
            // Two input forms are accepted: "server;catalog" for Windows authentication, and
            // "server;x;user;password" for SQL authentication. The form is chosen only by the
            // number of parts.
            string[] sArrConn = connstring.Split(';');
            string sDataSource = string.Empty;
            string strCatalog = string.Empty;
            string sUserId = string.Empty;
            string sPassword = string.Empty;
            string configuredStr = string.Empty;
            bool UsingSQLAuth = false;


            // Any other number of parts is logged and reported as success, so the installer is not
            // blocked.
            if ((sArrConn.Length != 2) && (sArrConn.Length != 4))
            {
                Console.WriteLine("Input format is wrong!!!");

                return true;
            }


            sDataSource = sArrConn[0];
            if (sArrConn.Length == 2)
                strCatalog = sArrConn[1];
            if (sArrConn.Length == 4)
            {
                sUserId = sArrConn[2];
                sPassword = sArrConn[3];
                UsingSQLAuth = true;
            }

            if (!UsingSQLAuth)
                configuredStr = string.Format(_dbconnstringnocatalog, sDataSource);
            else
                configuredStr = string.Format(_dbcredconnstring, sDataSource, sUserId, sPassword);

            // With SQL authentication the password is masked in the console output. The real
            // connection string still carries it.
            if (UsingSQLAuth)
                Console.WriteLine("coonection string=" + string.Format(_dbcredconnstring, sDataSource, sUserId, "********"));
            else
                Console.WriteLine("coonection string=" + configuredStr);
            //Set RM to make use of non-exe resource dll for Localization
            ResourceManager rm = new ResourceManager("RAMInstallCommon.Resources", Assembly.GetExecutingAssembly());

            string strErrorMessage = string.Empty;


            try
            {
                // Any exception from opening the connection counts as a failure. The message
                // depends only on the authentication mode, not on the cause.
                SqlConnection conn = new SqlConnection(configuredStr);
                SQLHelper.OpenSQLConnection(conn, 1, 10);
            }
            catch (Exception)
            {
                if (UsingSQLAuth)
                {
                    strErrorMessage = rm.GetString("ErrorValidSQLCredentialsOnDBPageSQLAuth");
                }
                else
                {
                    strErrorMessage = rm.GetString("ErrorValidSQLCredentialsOnDBPageWindowsAuth");
                }
                System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Online method for validating SQL connection. Called during Configure DB
        /// </summary>
        /// <returns></returns>
        public static bool CheckForSQLConnection(string connstring)
        {
            string[] sArrConn = connstring.Split(';');
            
            // The input must be exactly "server;catalog". Any other shape returns false without
            // showing a message.
            if (sArrConn.Length != 2)
                return false;
            string sDataSource = sArrConn[0];
            string strCatalog = sArrConn[1];

            // This uses Windows authentication against the named catalog, so it checks both that
            // the server can be reached and that the catalog is accessible.
            string configuredStr = string.Format(_dbconnstring, sDataSource, strCatalog);
            Console.WriteLine("coonection string=" + configuredStr);
            //Set RM to make use of non-exe resource dll for Localization
            ResourceManager rm = new ResourceManager("RAMInstallCommon.Resources", Assembly.GetExecutingAssembly());

            string strErrorMessage = string.Empty;
            
            
            try
            {
                SqlConnection conn = new SqlConnection(configuredStr);
                SQLHelper.OpenSQLConnection(conn, 1, 10);
            }
            catch (Exception)
            {
                strErrorMessage = string.Format(rm.GetString("ErrorValidSQLCredentials"), sDataSource);
                System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Online method for validating SQL connection. Called during Configure DB.
        /// Same as above method CheckForSQLConnection but displays warning when SQL connection fails
        /// </summary>
        /// <returns></returns>
        public static bool CheckForSQLConnectionWarning(string connstring)
        {
            string[] sArrConn = connstring.Split(';');
            
            
            // A malformed input still returns false. Only a connection failure is turned into a
            // warning.
            if (sArrConn.Length != 2)
                return false;

            //Set RM to make use of non-exe resource dll for Localization
            ResourceManager rm = new ResourceManager("RAMInstallCommon.Resources", Assembly.GetExecutingAssembly());

            string strErrorMessage = string.Empty;

            string sDataSource = sArrConn[0];
            string strCatalog = sArrConn[1];
            string configuredStr = string.Format(@"Data Source={0};Initial Catalog={1};Integrated Security=True;", sDataSource, strCatalog);
            Console.WriteLine("coonection string=" + configuredStr);
            
            try
            {
                SqlConnection conn = new SqlConnection(configuredStr);
                SQLHelper.OpenSQLConnection(conn, 1, 10);
            }
            catch (Exception)
            {
                strErrorMessage = string.Format(rm.GetString("WarningValidSQLCredentials"), sDataSource);
                System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);                
            }
            // This returns true even when the connection failed. The user is warned, but the
            // install can continue.
            return true;
        }
        				
		#endregion

		#region private helper methods

        /// <summary>
        /// The port is probed by binding on all IPv4 interfaces. Only AddressAlreadyInUse marks it
        /// as taken. Other bind errors are logged and the port is treated as free.
        /// </summary>
        private static bool IsValidPort(int portNo)
        {
            bool status = true;
            Socket testsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            EndPoint local = new IPEndPoint(IPAddress.Any, portNo);
            try
            {
                testsocket.Bind(local);
            }
            catch (SocketException se)
            {
                SocketError sockError = se.SocketErrorCode;

                if (SocketError.AddressAlreadyInUse == sockError)
                {
                    status = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in IsValidPort. Message-"+ex.Message);
            }
            // The socket is closed right after the probe, so the port is free again when this
            // returns. Another process could take it before the installer binds it.
            testsocket.Close();
            return status;
        }

        private static bool IsValidPort(string strport)
        {
            uint iPortValue;
            string strErrorMessage = string.Empty;

            //Set RM to make use of non-exe resource dll for Localization
            ResourceManager rm = new ResourceManager("RAMInstallCommon.Resources", Assembly.GetExecutingAssembly());


            // The range is checked first, so the Convert.ToInt32 below only ever sees a value from
            // 1024 to 65535 and cannot overflow.
            if (!IsPortValid(strport, out iPortValue))
            {

                strErrorMessage = rm.GetString("ErrorInvalidPortRange");
                System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            
            
            int iPortNo = Convert.ToInt32(strport);
            bool status = true;
            Socket testsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            EndPoint local = new IPEndPoint(IPAddress.Any, iPortNo);
            try
            {
                testsocket.Bind(local);
            }
            catch (SocketException se)
            {
                SocketError sockError = se.SocketErrorCode;

                // Errors other than AddressAlreadyInUse, such as access denied, leave status true
                // and show no message.
                if (SocketError.AddressAlreadyInUse == sockError)
                {
                    status = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in IsValidPort. Message-" + ex.Message);
            }
            testsocket.Close();

            if (status == false)
            {
                //if port is already in use, display appropriate message to the user and stay on the same dialog until 
                //user enters some other port number.
               
                strErrorMessage = rm.GetString("ErrorPortInUse");
                System.Windows.Forms.MessageBox.Show(strErrorMessage, strMsgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            
            }
            
            return status;
        }

        /// <summary>
        /// Determines whether the port is valid
        /// </summary>
        /// <param name="port">Port number</param>
        /// <returns>True if valid else false</returns>
        public static bool IsPortValid(string port, out uint portValue)
        {
            portValue = 0;
            try
            {
                // Convert.ToUInt32 returns 0 for null, and 0 then fails the range check. A
                // negative value such as "-1" throws OverflowException and also returns false.
                portValue = Convert.ToUInt32(port);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }

            // according to RFC, port 0 is  reserved.
            if (portValue >= 1024 && portValue <= 65535)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether the server port is already being used by someone else
        /// </summary>
        /// <param name="port">Port number</param>
        /// <returns>True if in use else false</returns>
        public static bool IsPortInUse(int port)
        {
            // This tests for a listener rather than for a binding. A successful connect to
            // localhost means something accepts on the port. A refused connect, or any other
            // socket error, reports "not in use".
            try
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect("localhost", port);

                if (socket.Connected)
                {
                    socket.Close();
                    return true;
                }

                return false;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /*************************************************************
         * Possible values of  UserAccount 
         * 1. domain.com\user 
         * 2. user@domain.com
         * 3. local user
         *************************************************************/
        // user@doman.com can refer to local user - user@hostname.com or it can refer to UPN - bill.gates@microsoft.com
        // local user user@localhost or user@hostname
        public enum UserAccountFormat
        {
            DomainUser,     // domain.com\bill.gates
            /// <summary>
            /// This value is used for the "user@suffix" form. It is set only when no backslash is
            /// present.
            /// </summary>
            UPN             // bill.gates@microsoft.com - email form
        }

        /// <summary>
        /// Determines if a username is valid user format or not
        /// Supports the following formats
        /// John     (when only user name is specified)
        /// Contoso\John (when both user name and a domain name or machine name is specified)
        /// On success, userPart, DomainPart will have either a local user name, local machine name, local group name,
        /// domain user name, UserAccountFormat will have DomainUser
        /// John@Contoso.com (formatted user name in @form with only UPN)
        /// On success, userPart will have a UPN user name
        /// DomainPart will have the UPN suffix, userAcountProvided will have UPN
        /// Any UPN will be of the form <first name>.<last name> - Joe.Smith
        /// </summary>
        /// <param name="UserAcount"></param>
        /// <param name="UserPart"></param>
        /// <param name="DomainPart"></param>
        /// <param name="UserAccountFormat"></param>
        /// <returns></returns>
        public static bool ValidateUserAccountFormat(string UserAcount, out string UserPart, out string DomainPart, out InstallerValidations.UserAccountFormat UserAccountFormat)
        {
            // The out values are empty strings unless the format is valid.
            UserPart = string.Empty;
            DomainPart = string.Empty;

            // default - non-membership token - technically username@foo.bar for a local user will not be valid.
            UserAccountFormat = InstallerValidations.UserAccountFormat.DomainUser;

            //validate
            bool Result = UserAcount.Contains(@"\") || UserAcount.Contains(@"@");
            if (Result == true)
            {
                int iPos = 0;
                // A backslash takes precedence over '@'. For example, "corp@x\john" gives domain
                // "corp@x" and user "john" in DomainUser format.
                if (UserAcount.Contains(@"\"))
                    iPos = UserAcount.IndexOf(@"\");
                else
                {
                    UserAccountFormat = InstallerValidations.UserAccountFormat.UPN;
                    iPos = UserAcount.IndexOf(@"@");
                }

                // The separator must be neither the first nor the last character. "\john", "corp\"
                // and "@corp" are all rejected.
                Result = (iPos > 0) && (iPos + 1 < UserAcount.Length);

                if (Result)
                {
                    // non UPN scenaio domain.com\john - let it be that way
                    if (UserAccountFormat == InstallerValidations.UserAccountFormat.DomainUser)
                    {
                        DomainPart = UserAcount.Substring(0, iPos);
                        UserPart = UserAcount.Substring(iPos + 1);
                    }
                    else // non NT4.0 format - user@domain.com
                    {
                        DomainPart = UserAcount.Substring(iPos + 1);
                        UserPart = UserAcount.Substring(0, iPos);

                        // some enterprises choose to authenticate using a username in place of email (UPN) even if this is a UPN format
                        // try to fetch the samaccount name from AD if the specified UPN user does not exist and use <samaccountname> as usernameit as username
                        string samAccountName = GetSamAccountName(UserAcount);
                        if (!string.IsNullOrEmpty(samAccountName))
                        {
                            UserPart = samAccountName;
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Converts DomainIinFQDN or DomainInNetbiosName to full qualified LDAP path
        /// </summary>
        /// <param name="DomainInFQDN"></param>
        /// <returns></returns>
        public static string GetLDAPPath(string DomainInFQDN)
		{
			string ldapPath = "LDAP://" + DomainInFQDN + @"/";

            string[] tokens = DomainInFQDN.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens != null && tokens.Length > 0)
            {
                //e.g. LDAP://DC=Zion,DC=Contoso,DC=COM
                for (int i = 0; i < tokens.Length; i++)
                {
                    if (i > 0)
                        ldapPath += @",";
                    ldapPath = ldapPath + @"DC=" + tokens[i];
                }
            }

			Console.WriteLine("GetLDAPPath: {0}", ldapPath);
			return ldapPath;


        }

        /// <summary>
        /// Gets the SAM account name for a User Princiapl Name (UPN) from AD
        /// </summary>
        /// <param name="UserPrincipalName"></param>
        /// <returns></returns>
		public static string GetSamAccountName(string UserPrincipalName)
		{
			string samAccountName = string.Empty;
						
			int index = UserPrincipalName.IndexOf(@"@");
			// This applies the same separator rule as ValidateUserAccountFormat. Without an '@' in
			// a valid position, it returns an empty string and no search is made.
			bool bValidUPN = (index > 0) && (index + 1 < UserPrincipalName.Length);
			if(!bValidUPN)
			{
				Console.WriteLine("Error in GetSamAccountName: invalid user principal name - {0}", UserPrincipalName);
				return samAccountName;
			}

			samAccountName = UserPrincipalName.Substring(0, index);
			string DomainInFQDN = UserPrincipalName.Substring(index + 1);

			DirectorySearcher searcher = new DirectorySearcher();
			SearchResult result = null;
			
			try
			{
				// The UPN is escaped before it goes into the filter, so characters such as '*' or
				// ')' are matched literally and do not change the query.
				searcher.Filter = string.Format("(&(objectClass=user)(userPrincipalName={0}))", Alvovio.AM.Util.LdapFilterHelper.EscapeLdapFilterValue(UserPrincipalName));
				searcher.SearchRoot = new DirectoryEntry(GetLDAPPath(DomainInFQDN));
                searcher.PropertiesToLoad.Add("sAMAccountName");

                // FindOne returns only the first match. The search root is built from the UPN
                // suffix, so a suffix that is not a domain DNS name fails the bind and falls back
                // to the local part.
                result = searcher.FindOne();

				if (result != null && result.Properties != null)
				{
                    ResultPropertyValueCollection prop = result.Properties["sAMAccountName"];
                    if (prop != null && prop.Count > 0)
					{
                        samAccountName = prop[0].ToString();
                    }
				}
			}
			catch(Exception e)
			{
				Console.WriteLine("Exception in GetSamAccountName: {0}", e.Message);
			}

			return samAccountName;
		}

        /// <summary>
        /// Gets the token of the currently logged on Windows user
        /// </summary>
        /// <returns></returns>
        internal static IntPtr LogonUser()
        {
            // The handle belongs to the WindowsIdentity returned by GetCurrent. It stays valid
            // only while that identity is not disposed.
            IntPtr token = WindowsIdentity.GetCurrent().Token;
            Console.WriteLine("Token number is: " + token.ToString());
            return token;
        }

        private static bool CheckIfFolderEncrpyted(string path)
        {
            try
            {
                DirectoryInfo driveInfo = new DirectoryInfo(path);
                // A path that does not exist, or any error while reading it, is reported as not
                // encrypted.
                if (driveInfo.Exists)
                {
                    if ((driveInfo.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
                    {
                       return true;
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("error occured in CheckIfFolderEncrpyted for {0}. Message- {1} ",path,ex.Message);
            }
            return false;

        }


        private static bool CheckPrivilegeOnTargetDir(string targetPath)
        {
            bool retStatus = false;
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(targetPath);

                WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
                WindowsPrincipal myPrincipal = new WindowsPrincipal(currentIdentity);

                Console.WriteLine("Checking whether logged on user has Full Control permission on directory -" + targetPath);

                // Inherited rules are included as well as explicit ones, translated to SIDs so
                // they can be compared with the user and tested against group membership.
                AuthorizationRuleCollection accessRules = dirInfo.GetAccessControl().GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                foreach (FileSystemAccessRule fsAccessRule in accessRules)
                {
                    // A rule counts if it names the user directly or names any group the user is
                    // in.
                    if (currentIdentity.User.Equals(fsAccessRule.IdentityReference) || myPrincipal.IsInRole(((SecurityIdentifier)fsAccessRule.IdentityReference)))
                    {
                        // Full Control requires all rights bits of that flag in a single Allow
                        // rule. Rights spread over several Allow rules do not add up.
                        if ((fsAccessRule.FileSystemRights & FileSystemRights.FullControl) == FileSystemRights.FullControl &&
                            fsAccessRule.AccessControlType.Equals(AccessControlType.Allow))
                        {
                            retStatus = true;
                            Console.WriteLine("User does have Full Control permission on the target directory");
                        }

                        // A Deny rule for any right that applies to the user ends the scan with
                        // false, even if an Allow rule for Full Control was seen before it.
                        if (fsAccessRule.AccessControlType.Equals(AccessControlType.Deny))
                        {
                            retStatus = false;
                            Console.WriteLine("User has deny on one of the permission set impling user does not have Full Control permission on the target directory. -" + fsAccessRule.FileSystemRights);
                            break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure reading the ACL, such as lack of read permission, is treated as not
                // having Full Control.
                retStatus = false;
                Console.WriteLine("Error while checking if the logged on user has Full Control on target directory");
                Console.WriteLine(ex);
            }

            return retStatus;

        }

        private static bool IsValidUserAccount(string userAccountName)
        {
            try
            {
                //throws an exception when the userAccountName provided is invalid
                NTAccount ntAccount = new NTAccount(userAccountName);
                // The lookup resolves local, domain or trusted names to a SID. An unknown or
                // unresolvable name throws, and that becomes false. The SID itself is not used.
                SecurityIdentifier id = (SecurityIdentifier)ntAccount.Translate(typeof(SecurityIdentifier));
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to translate a user account. Reason: {0}.", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Check whether a machine is local machine
        /// </summary>
        /// <param name="domainOrMachine">Domain name or machine name</param>
        /// <returns>True if local machine else false</returns>
        private static bool IsLocalMachine(string domainOrMachine)
        {
            // The comparison ignores case and matches only the NetBIOS machine name. "." and the
            // machine's DNS name are not recognised as local.
            return string.Compare(domainOrMachine, Environment.MachineName, true) == 0;
        }


        #endregion
	}
}
