/*
 * Provides a Windows Forms user control for entering SQL Server connection settings: server,
 * database name, SSL encryption, and either Windows or SQL Server authentication. Text and option
 * changes all lead into ValidateToRaiseEvent, which raises InputsValidated with whether the
 * required fields are filled. GetConnectionString assembles a connection string from the controls.
 * As a side effect it records the catalog and credential segments it used, which the display and
 * per-type getters later strip or rearrange. On Load, values restored in the shared PropertyBag
 * are found through the DatabaseParameters keys, and they prefill and lock the server, SSL and
 * authentication choices.
 */
namespace AM.UI.Controls
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using CSI.Core;
    using AM.Activities;
    using AM.Utilities;

    public class FieldsEmptyException : Exception
    {
        public FieldsEmptyException(string Message)
            : base(Message)
        {
        }
    }

    public class DBSelectControl : UserControl
    {
        private RadioButton radioButton_WinNT;
        private RadioButton radioButton_SQL;
        private TextBox textBox_Server;
        private Button button_PickSQLServerInstance;
        private Label label_DatabaseServer;
        private TextBox textBox_Password;
        private Label label_Password;
        private TextBox textBox_UserAccount;
        private Label label_UserAccount;
        private Label labelAuthentication;
        private Label label_ContentDescription;
        private Label label_MSSQLTitle;
        private Label labelConnectStrSample;
        private FlowLayoutPanel panel_Standard;
        private TableLayoutPanel panel2;
        private TableLayoutPanel panelAuthentication;
        private TableLayoutPanel panel_SQLAccount;
        private CheckBox checkBox_UseSSL;
        private Label labelDB;
        private TextBox text_DBName;
        private Label labelSSLRecommended;
        private IActivityExecutionContext _context;

        /// <summary>
        /// Kept in step with the radio buttons by SelectWindowsAuthentication and
        /// SelectSQLAuthentication; Windows authentication is the starting value.
        /// </summary>
        private Authentication _authenticationType = Authentication.WindowsAuthentication;
        private DatabaseType _databaseType = DatabaseType.AMDatabse;
        /// <summary>
        /// Holds the ";User ID=...;Password=..." segment from the last GetConnectionString call, or
        /// is empty under Windows authentication. The display getters cut this segment out so the
        /// password does not show.
        /// </summary>
        private string _credentialsString = string.Empty;
        /// <summary>
        /// Holds the ";Initial Catalog=..." segment from the last GetConnectionString call.
        /// GetConnectionString(DatabaseType) removes it before adding the catalog again at the end.
        /// </summary>
        private string _databaseKeyValueString = string.Empty;
        /// <summary>
        /// Must be assigned before the control loads, because DBSelectControl_Load reads its
        /// PropertyKeys to look up the restored settings.
        /// </summary>
        private DatabaseParameters _databaseParameters = null;
        private string _connectionString = string.Empty;
        private User _userInfo = new User();

        public DatabaseParameters DatabaseParameters
        {
            set { _databaseParameters = value; }
            get { return _databaseParameters; }
        }

        /// <summary>
        /// Database type
        /// </summary>
        public DatabaseType DatabaseType
        {
            // Only AMDatabse sets the description label from resources; any other value is still
            // stored, but it is only logged as unknown.
            set
            {
                _databaseType = value;
                switch (_databaseType)
                {
                    case DatabaseType.AMDatabse:
                        label_ContentDescription.Text = Resources.ASDB_CONTENT_DESCRIPTION;
                        break;
                    default:
                        Log.Error("Unknown databasetype");
                        break;
                }
            }
            get { return _databaseType; }
        }

        public string Database
        {
            // Trimmed, so a name made only of spaces reads as empty and fails
            // ValidateToRaiseEvent.
            get { return this.text_DBName.Text.Trim(); }
            set { this.text_DBName.Text = value; }
        }

        public bool UseSSL
        {
            get { return checkBox_UseSSL.Checked; }
            set { this.checkBox_UseSSL.Checked = value; }
        }
        public Authentication AuthenticationType
        {
            get { return this._authenticationType; }
            private set { this._authenticationType = value; }
        }

        #region Server
        /// <summary>
        /// Database server (name or IP Address)
        /// </summary>
        public string Server
        {
            get
            {
                return textBox_Server.Text;
            }
            set
            {
                textBox_Server.Text = value;
            }
        }

        /// <summary>
        /// Write-only switch that enables or disables both typing a server and using the picker
        /// button.
        /// </summary>
        public bool ServerBox
        {
            set
            {
                textBox_Server.Enabled = value;
                button_PickSQLServerInstance.Enabled = value;
            }
        }

        public string Instance
        {
            get
            {
                return (string.Empty);
            }
            set { return; }
        }

        public string Port
        {
            get
            {
                return (string.Empty);
            }
            set { return; }
        }
        #endregion Server

        #region Credentials
        /// <summary>
        /// Database user account - not qualified 
        /// </summary>
        public string UserText
        {
            get
            {
                // Trimmed, so whitespace-only input counts as empty in the SQL authentication
                // check.
                return (textBox_UserAccount.Text.Trim());
            }
            private set
            {
                textBox_UserAccount.Text = value;
            }
        }

        public string Password
        {
            get
            {
                // Returned untrimmed, so leading or trailing spaces stay part of the password.
                return (textBox_Password.Text);
            }
            private set
            {
                textBox_Password.Text = value;
            }
        }
        #endregion Credentiasl

        /// <summary>
        /// Connection string with password masked.
        /// </summary>
        public string ConnectionStringToDisplay
        {
            // Calls GetConnectionString first because that call refreshes _credentialsString. For
            // example, "Data Source=db01;Initial Catalog=AMDB;User ID=u1;Password=p1;Encrypt=True"
            // becomes "Data Source=db01;Initial Catalog=AMDB;Encrypt=True". Under Windows
            // authentication the segment is empty and nothing is removed.
            get
            {
                string tmpStr = GetConnectionString();

                if (_credentialsString != string.Empty)
                {
                    tmpStr = tmpStr.Replace(_credentialsString, string.Empty);
                }

                return tmpStr;
            }
        }

        /// <summary>
        //  Connection String
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // Rebuilt from the controls on every read; the field written by the private setter
                // is not consulted.
                return this.GetConnectionString();
            }
            private set
            {
                _connectionString = value;
            }
        }

        /// <summary>
        // Get DatabaseType related Connection String
        /// </summary>
        public string GetConnectionString(DatabaseType DatabaseType)
        {
            // Reading ConnectionString rebuilds the string and resets _databaseKeyValueString, so
            // the segment removed below matches this build.
            string tmpConnectionString = this.ConnectionString;

            switch (DatabaseType)
            {
                // Moves the catalog to the end and adds another Encrypt pair. With Windows
                // authentication, server db01, database AMDB and SSL on, the result is "Data
                // Source=db01;Integrated Security=True;Encrypt=True;Initial
                // Catalog=AMDB;Encrypt=True". Any other type returns the base string unchanged.
                case DatabaseType.AMDatabse:
                    {
                        if (_databaseKeyValueString != string.Empty)
                        {
                            tmpConnectionString = tmpConnectionString.Replace(this._databaseKeyValueString, string.Empty);
                        }

                        tmpConnectionString += (";Initial Catalog=" + this.Database);
                        tmpConnectionString += (";Encrypt=" + this.UseSSL);
                        break;
                    }
            }

            return tmpConnectionString;
        }

        /// <summary>
        // Get DatabaseType related Connection String
        /// </summary>
        public string GetConnectionStringToDisplay(DatabaseType DatabaseType)
        {
            // Builds the type-specific string first, so _credentialsString reflects the current
            // account before it is cut out.
            string tmpStr = this.GetConnectionString(DatabaseType);

            if (_credentialsString != string.Empty)
            {
                tmpStr = tmpStr.Replace(_credentialsString, string.Empty);
            }

            return tmpStr;
        }
        #region Activity Context

        public CSI.Core.IActivityExecutionContext Context
        {
            get { return _context; }
            set { _context = value; }
        }
        #endregion

        #region User Info
        public User UserInfo
        {
            get { return _userInfo; }
            private set { _userInfo = value; }
        }
        #endregion User Info


        #region Methods
        public DBSelectControl()
        {
            this.InitializeComponent();
        }

        public void FocusPort()
        {
        }

        /// <summary>
        /// Throws InvalidPortNumberException when Port holds text that int.TryParse rejects; an
        /// empty Port passes without a check.
        /// </summary>
        public void ValidatePort()
        {
            int port = 0;
            bool convertResult;

            if(this.Port != string.Empty)
            {
                convertResult = int.TryParse(this.Port, out port);

                if (!convertResult)
                {
                    throw new InvalidPortNumberException(Resources.PROMPT_FOR_VALID_SQLPORT_NUMBER);
                }                
            }
        }

        /// <summary>
        /// Returns true without asking when SSL is checked. Otherwise it shows a Yes/No warning
        /// with No as the default button. No returns false so the caller can stop; Yes logs that
        /// encryption is skipped and returns true.
        /// </summary>
        public bool ValidateSSLChecked()
        {
            if (checkBox_UseSSL.Checked == false)
            {
                string message = Resources.ResourceManager.GetString(@"SSL_NotSelected");

                DialogResult answer = ValidationSequenceManager.MessagePost(
                    message,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2);

                if (answer == DialogResult.No)
                {
                    return false;
                }

                Log.Verbose("Use SSL for SQL option is ignored.");
            }

            return true;
        }

        public void FocusServer()
        {
            this.textBox_Server.Focus();
        }

        public void FocusUseSSLCheckbox()
        {
            this.checkBox_UseSSL.Focus();
        }

        /// <summary>
        /// Raised with the result of checking that the server, the database name
        /// and, for SQL Server authentication, the user account are filled in.
        /// </summary>
        public event ValidationEventHandler InputsValidated;

        public delegate void ValidationEventHandler(object Source, bool ValidationResult);

        /// <summary>
        /// The inputs fail when the trimmed server is empty, when SQL Server authentication is
        /// chosen with an empty user, or when the trimmed database name is empty; the password is
        /// never required. The event carries the result whether it passed or failed, and is raised
        /// only when something has subscribed.
        /// </summary>
        public void ValidateToRaiseEvent()
        {
            bool ValidationOK = true;

            if ((textBox_Server.Text.Trim() == string.Empty) ||
                (this.radioButton_SQL.Checked && this.UserText == string.Empty) ||
                (this.text_DBName.Text.Trim() == string.Empty ))
            {
                ValidationOK = false;
            }

            if (InputsValidated != null)
                InputsValidated(this, ValidationOK);
        }

        /// <summary>
        /// Returns the configured default name from the PropertyBag for AMDatabse, and an empty
        /// string for any other type.
        /// </summary>
        string GetDefaultDatabaseName(DatabaseType DatabaseType)
        {
            string tmpStr = string.Empty;

            switch (DatabaseType)
            {
                case DatabaseType.AMDatabse:
                    tmpStr = PropertyBag.Instance.Properties["CSI.Defaults.DBParams.AM.DatabaseName"];
                    break;
            }

            return tmpStr;
        }

        /// <summary>
        /// Appends keys in the order Data Source, Initial Catalog, then either Integrated
        /// Security=True or User ID and Password, then Encrypt. Instance is added after a backslash
        /// and Port after a comma, each only when non-empty. For example, server db01, instance X
        /// and port 1433 give "Data Source=db01\X,1433".
        /// </summary>
        string GetConnectionString()
        {
            string tmpConnectionString = string.Empty;
            string tmpDataSourceString = "Data Source=";
            string tmpUserID = "User ID=";
            string tmpPassword = "Password=";
            string tmpIntegratedSecurity = "Integrated Security=";
            string tmpInitCatalog = "Initial Catalog=" + Database;
            string tmpEncrypt = "Encrypt=";

            // Both segment fields are reset first, so switching to Windows authentication leaves
            // no old credentials for the display getters to strip.
            _credentialsString = string.Empty;
            _databaseKeyValueString = string.Empty;

            tmpDataSourceString += Server;
            if (Instance != String.Empty)
            {
                tmpDataSourceString += "\\" + Instance;
            }

            if (Port != string.Empty)
            {
                tmpDataSourceString += "," + Port;
            }

            tmpConnectionString += tmpDataSourceString;

            _databaseKeyValueString = ";" + tmpInitCatalog;

            tmpConnectionString += _databaseKeyValueString;

            if (radioButton_WinNT.Checked)
            {
                tmpIntegratedSecurity += "True";
                tmpConnectionString += ";" + tmpIntegratedSecurity;
            }
            else
            {
                tmpUserID += this.UserText;
                tmpPassword += this.Password;
                // Stored exactly as appended, so Replace in the display getters finds it and
                // removes it together with the password.
                _credentialsString = ";" + tmpUserID + ";" + tmpPassword;
                tmpConnectionString += _credentialsString;
            }

            // bool.ToString yields "True" or "False", which becomes the Encrypt value.
            tmpEncrypt += this.checkBox_UseSSL.Checked.ToString();
            tmpConnectionString += ";" + tmpEncrypt;

            return (tmpConnectionString);
        }

        /// <summary>
        /// Creates the child controls, lays them out in nested table panels, applies localized text
        /// and layout from the resources, and wires the change handlers and Load. The SSL box
        /// starts checked, and the database name starts with the PropertyBag default.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DBSelectControl));
            radioButton_WinNT = new RadioButton();
            radioButton_SQL = new RadioButton();
            textBox_Server = new TextBox();
            button_PickSQLServerInstance = new Button();
            label_DatabaseServer = new Label();
            textBox_Password = new TextBox();
            label_Password = new Label();
            textBox_UserAccount = new TextBox();
            label_UserAccount = new Label();
            labelConnectStrSample = new Label();
            label_MSSQLTitle = new Label();
            label_ContentDescription = new Label();
            labelAuthentication = new Label();
            panel_Standard = new FlowLayoutPanel();
            panel2 = new TableLayoutPanel();
            checkBox_UseSSL = new CheckBox();
            text_DBName = new TextBox();
            labelDB = new Label();
            panelAuthentication = new TableLayoutPanel();
            panel_SQLAccount = new TableLayoutPanel();
            labelSSLRecommended = new Label();
            panel_Standard.SuspendLayout();
            panel2.SuspendLayout();
            panelAuthentication.SuspendLayout();
            panel_SQLAccount.SuspendLayout();
            this.SuspendLayout();
            // 
            // radioButton_WinNT
            // 
            resources.ApplyResources(this.radioButton_WinNT, "radioButton_WinNT");
            this.radioButton_WinNT.Name = "radioButton_WinNT";
            this.radioButton_WinNT.TabStop = true;
            this.radioButton_WinNT.UseVisualStyleBackColor = true;
            this.radioButton_WinNT.CheckedChanged += new System.EventHandler(this.radioButton_WinNT_CheckedChanged);
            // 
            // radioButton_SQL
            // 
            resources.ApplyResources(this.radioButton_SQL, "radioButton_SQL");
            this.radioButton_SQL.Name = "radioButton_SQL";
            this.radioButton_SQL.TabStop = true;
            this.radioButton_SQL.UseVisualStyleBackColor = true;
            this.radioButton_SQL.CheckedChanged += new System.EventHandler(this.radioButton_SQL_CheckedChanged);
            // 
            // textBox_Server
            // 
            resources.ApplyResources(this.textBox_Server, "textBox_Server");
            this.textBox_Server.Name = "textBox_Server";
            this.textBox_Server.TextChanged += new System.EventHandler(this.textBox_Server_TextChanged);
            // 
            // button_PickSQLServerInstance
            // 
            this.button_PickSQLServerInstance.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.button_PickSQLServerInstance, "button_PickSQLServerInstance");
            this.button_PickSQLServerInstance.Name = "button_PickSQLServerInstance";
            this.button_PickSQLServerInstance.UseVisualStyleBackColor = false;
            this.button_PickSQLServerInstance.Click += new System.EventHandler(this.button_PickSQLServerInstance_Click);
            // 
            // label_DatabaseServer
            // 
            resources.ApplyResources(this.label_DatabaseServer, "label_DatabaseServer");
            this.label_DatabaseServer.Name = "label_DatabaseServer";
            // 
            // textBox_Password
            // 
            resources.ApplyResources(this.textBox_Password, "textBox_Password");
            this.textBox_Password.Name = "textBox_Password";
            this.textBox_Password.TextChanged += new System.EventHandler(this.textBox_Password_TextChanged);
            // 
            // label_Password
            // 
            resources.ApplyResources(this.label_Password, "label_Password");
            this.label_Password.Name = "label_Password";
            // 
            // textBox_UserAccount
            // 
            resources.ApplyResources(this.textBox_UserAccount, "textBox_UserAccount");
            this.textBox_UserAccount.Name = "textBox_UserAccount";
            this.textBox_UserAccount.TextChanged += new System.EventHandler(this.textBox_UserAccount_TextChanged);
            // 
            // label_UserAccount
            // 
            resources.ApplyResources(this.label_UserAccount, "label_UserAccount");
            this.label_UserAccount.Name = "label_UserAccount";
            // 
            // labelConnectStrSample
            // 
            resources.ApplyResources(this.labelConnectStrSample, "labelConnectStrSample");
            this.labelConnectStrSample.Name = "labelConnectStrSample";
            // 
            // label_MSSQLTitle
            // 
            resources.ApplyResources(this.label_MSSQLTitle, "label_MSSQLTitle");
            this.panel2.SetColumnSpan(this.label_MSSQLTitle, 3);
            this.label_MSSQLTitle.Name = "label_MSSQLTitle";
            // 
            // label_ContentDescription
            // 
            resources.ApplyResources(this.label_ContentDescription, "label_ContentDescription");
            this.panel2.SetColumnSpan(this.label_ContentDescription, 3);
            this.label_ContentDescription.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label_ContentDescription.Name = "label_ContentDescription";
            // 
            // labelAuthentication
            // 
            resources.ApplyResources(this.labelAuthentication, "labelAuthentication");
            this.labelAuthentication.Name = "labelAuthentication";
            // 
            // panel_Standard
            // 
            this.panel_Standard.Controls.Add(this.panel2);
            this.panel_Standard.Controls.Add(this.panelAuthentication);
            resources.ApplyResources(this.panel_Standard, "panel_Standard");
            this.panel_Standard.Name = "panel_Standard";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.button_PickSQLServerInstance, 2, 2);
            this.panel2.Controls.Add(this.labelConnectStrSample, 1, 3);
            this.panel2.Controls.Add(this.checkBox_UseSSL, 1, 5);
            this.panel2.Controls.Add(this.label_MSSQLTitle, 0, 0);
            this.panel2.Controls.Add(this.textBox_Server, 1, 2);
            this.panel2.Controls.Add(this.label_ContentDescription, 0, 1);
            this.panel2.Controls.Add(this.label_DatabaseServer, 0, 2);
            this.panel2.Controls.Add(this.text_DBName, 1, 4);
            this.panel2.Controls.Add(this.labelDB, 0, 4);
            this.panel2.Controls.Add(this.labelSSLRecommended, 0, 6);
            this.panel2.Name = "panel2";
            // 
            // checkBox_UseSSL
            // 
            resources.ApplyResources(this.checkBox_UseSSL, "checkBox_UseSSL");
            this.checkBox_UseSSL.Checked = true;
            this.checkBox_UseSSL.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_UseSSL.Name = "checkBox_UseSSL";
            this.checkBox_UseSSL.UseVisualStyleBackColor = true;
            this.checkBox_UseSSL.CheckedChanged += new System.EventHandler(this.checkBox_UseSSL_CheckedChanged);
            // 
            // text_DBName
            // 
            resources.ApplyResources(this.text_DBName, "text_DBName");
            this.text_DBName.Name = "text_DBName";
            this.text_DBName.Text = CSI.Core.PropertyBag.Instance.Properties["CSI.Defaults.DBParams.AM.DatabaseName"];
            this.text_DBName.TextChanged += new System.EventHandler(this.text_DBName_TextChanged);
            // 
            // labelDB
            // 
            resources.ApplyResources(this.labelDB, "labelDB");
            this.labelDB.Name = "labelDB";
            // 
            // panelAuthentication
            // 
            this.panelAuthentication.Controls.Add(this.radioButton_SQL, 0, 2);
            this.panelAuthentication.Controls.Add(this.panel_SQLAccount, 0, 3);
            this.panelAuthentication.Controls.Add(this.radioButton_WinNT, 0, 1);
            this.panelAuthentication.Controls.Add(this.labelAuthentication, 0, 0);
            resources.ApplyResources(this.panelAuthentication, "panelAuthentication");
            this.panelAuthentication.Name = "panelAuthentication";
            // 
            // panel_SQLAccount
            // 
            resources.ApplyResources(this.panel_SQLAccount, "panel_SQLAccount");
            this.panel_SQLAccount.Controls.Add(this.label_Password, 0, 1);
            this.panel_SQLAccount.Controls.Add(this.textBox_Password, 1, 1);
            this.panel_SQLAccount.Controls.Add(this.label_UserAccount, 0, 0);
            this.panel_SQLAccount.Controls.Add(this.textBox_UserAccount, 1, 0);
            this.panel_SQLAccount.Name = "panel_SQLAccount";
            // 
            // labelSSLRecommended
            // 
            resources.ApplyResources(this.labelSSLRecommended, "labelSSLRecommended");
            this.panel2.SetColumnSpan(this.labelSSLRecommended, 3);
            this.labelSSLRecommended.Name = "labelSSLRecommended";
            this.panel2.SetRowSpan(this.labelSSLRecommended, 2);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.panel_Standard);
            this.Name = "DBSelectControl";
            this.Load += new System.EventHandler(this.DBSelectControl_Load);
            this.panel_Standard.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panelAuthentication.ResumeLayout(false);
            this.panelAuthentication.PerformLayout();
            this.panel_SQLAccount.ResumeLayout(false);
            this.panel_SQLAccount.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Enables the user and password panel and checks the SQL radio button. Setting the radio
        /// buttons fires their CheckedChanged handlers, but those act only when a button becomes
        /// checked. So clearing WinNT does nothing, and checking an already-checked SQL button
        /// raises no event. Ends by revalidating, since the user field is now required.
        /// </summary>
        private void SelectSQLAuthentication()
        {
            this.panel_SQLAccount.Enabled = true;
            radioButton_WinNT.Checked = false;
            radioButton_SQL.Checked = true;
            this.AuthenticationType = Authentication.SqlServerAuthentication;
            this.ValidateToRaiseEvent();
        }

        /// <summary>
        /// Mirrors SelectSQLAuthentication: it disables the account panel and revalidates, after
        /// which an empty user no longer fails validation.
        /// </summary>
        private void SelectWindowsAuthentication()
        {
            this.panel_SQLAccount.Enabled = false;
            radioButton_SQL.Checked = false;
            radioButton_WinNT.Checked = true;
            this.AuthenticationType = Authentication.WindowsAuthentication;
            this.ValidateToRaiseEvent();
        }

        /// <summary>
        /// Entry point for callers and for Load; an undefined value is only logged and leaves the
        /// current selection as it was.
        /// </summary>
        public void SelectAuthentication(Authentication AuthenticationType)
        {
            switch (AuthenticationType)
            {
                case Authentication.WindowsAuthentication:
                    this.SelectWindowsAuthentication();
                    break;
                case Authentication.SqlServerAuthentication:
                    this.SelectSQLAuthentication();
                    break;
                default:
                    Log.Error("Error in SelectAuthentication: Unknown authentication type");
                    break;
            }
        }

        /// <summary>
        /// Opens the directory picker over this control's window. Exceptions that reach here are
        /// shown in an error box titled with the product name.
        /// </summary>
        private void button_PickSQLServerInstance_Click(object sender, EventArgs e)
        {
            try
            {
                ADObject[] objArray;
                ObjectPickerWrapper ops = new ObjectPickerWrapper();

                // Show dialog
                objArray = ops.ShowObjectPicker(this.Handle);
                // ShowObjectPicker logs its own errors and returns null, so a failed or cancelled
                // pick leaves the box unchanged. Otherwise the first selection's Name is written
                // to the box, which triggers validation through TextChanged.
                if ((objArray != null) && (objArray.Length > 0))
                {
                    textBox_Server.ForeColor = Color.Black;

                    // parse out the name
                    textBox_Server.Text = objArray[0].Name;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    PropertyBag.Instance.Properties["CSI.ProductName"],
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// A non-empty restored server name puts the control into a read-only state: the server,
        /// picker, SSL and authentication show the stored values and cannot be changed. Otherwise
        /// the control starts blank with Windows authentication.
        /// </summary>
        private void DBSelectControl_Load(object sender, EventArgs e)
        {
            Log.Verbose("Entering DBSelectControl_Load");

            string sqlServerName = PropertyBag.Instance.Properties[this.DatabaseParameters.PropertyKeys.ServerRestored];

            if (sqlServerName != string.Empty)
            {
                this.textBox_Server.Text = sqlServerName;
                this.textBox_Server.Enabled = false;
                this.button_PickSQLServerInstance.Enabled = false;

                bool UseExistingDatabase = false;
                if (!bool.TryParse(PropertyBag.Instance.Properties[this.DatabaseParameters.PropertyKeys.UseExistingDatabase], out UseExistingDatabase))
                {
                    UseExistingDatabase = false;
                }

                // Use Encryption
                bool useSSL = false;
                // Missing or unparsable text counts as SSL off.
                if (!bool.TryParse(PropertyBag.Instance.Properties[this.DatabaseParameters.PropertyKeys.UseSSL], out useSSL))
                {
                    useSSL = false;
                }

                checkBox_UseSSL.Checked = useSSL;

                this.checkBox_UseSSL.Enabled = false;

                // Set database credential
                string tmpAuthenticationType = PropertyBag.Instance.Properties[this.DatabaseParameters.PropertyKeys.AuthenticationType];
                Authentication _authenticationType = Authentication.WindowsAuthentication;

                // Enum.IsDefined with a string matches member names exactly; text that matches no
                // name keeps Windows authentication.
                if (Enum.IsDefined(typeof(Authentication), tmpAuthenticationType))
                {
                    _authenticationType = (Authentication)Enum.Parse(typeof(Authentication), tmpAuthenticationType);
                }
                // Goes through SelectAuthentication so the account panel and AuthenticationType
                // follow the stored choice before the radio buttons are locked.
                this.SelectAuthentication(_authenticationType);


                // make Authentication radio buttons read only
                this.radioButton_WinNT.Enabled = false;
                this.radioButton_SQL.Enabled = false;
            }
            else
            {
                this.textBox_Server.Text = string.Empty;

                // If this button was already checked no event fires, so the following lines set
                // the panel and AuthenticationType directly.
                this.radioButton_WinNT.Checked = true;
                this.radioButton_SQL.Checked = false;
                this.panel_SQLAccount.Enabled = false;

                this.AuthenticationType = Authentication.WindowsAuthentication;
            }

            this.panel_Standard.Enabled = true;
            this.textBox_Server.Focus();

            Log.Verbose("Leaving DBSelectControl_Load");
        }

        private void textBox_Port_KeyPress(object sender, KeyPressEventArgs e)
        {
            Util.DigitMask(e);
        }

        #region Validation events
        /// <summary>
        /// Each input change re-runs ValidateToRaiseEvent, so subscribers see the result after
        /// every keystroke.
        /// </summary>
        private void textBox_Server_TextChanged(object sender, EventArgs e)
        {
            this.ValidateToRaiseEvent();
        }

        private void textBox_SQLServerInstance_TextChanged(object sender, EventArgs e)
        {
            this.ValidateToRaiseEvent();
        }

        private void textBox_Port_TextChanged(object sender, EventArgs e)
        {
            this.ValidateToRaiseEvent();
        }

        private void textBox_DatabaseName_TextChanged(object sender, EventArgs e)
        {
            this.ValidateToRaiseEvent();
        }

        private void textBox_Password_TextChanged(object sender, EventArgs e)
        {
            this.ValidateToRaiseEvent();
        }
        #endregion

        /// <summary>
        /// Acts only when this button becomes checked, so unchecking the other button triggers
        /// nothing.
        /// </summary>
        private void radioButton_SQL_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioButton_SQL.Checked)
            {
                this.SelectSQLAuthentication();
            }
        }

        private void radioButton_WinNT_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioButton_WinNT.Checked)
            {
                this.SelectWindowsAuthentication();
            }
        }

        #region Username and Password Validations
        private void textBox_UserAccount_TextChanged(object sender, EventArgs e)
        {
            this.ValidateToRaiseEvent();
        }
        #endregion Username and Password Validations

        private void textBox_Instance_TextChanged(object sender, EventArgs e)
        {
            this.ValidateToRaiseEvent();
        }

        private void checkBox_UseSSL_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void text_DBName_TextChanged(object sender, EventArgs e)
        {
            this.ValidateToRaiseEvent();
        }
        #endregion Methods
    }
}
