namespace AM.Activities
{
    /// <summary>
    /// The property-bag and context keys the activities share. Most are the keys that literal
    /// uses elsewhere in the activities show. CCSProduct, MinCCSSuiteVersion, SuiteVersion,
    /// ExpandedDbParamsServer and AMDatabseScriptingConnectionString appear nowhere as literals;
    /// they follow the naming of the keys beside them.
    /// </summary>
    public static class ContextProperties
    {
        public const string CCSUserAccount = "CSI.UserAccount.AM.UserAccount";
        public const string Password = "*CSI.UserAccount.AM.Password";
        public const string LogsFolder = "CSI.LogsFolderPath";
        public const string DefaultDatabaseName = "CSI.Defaults.DBParams.AM.DatabaseName";
        public const string DatabaseName = "CSI.AM.DBParams.DatabaseName";
        public const string CustomWebSite = "CSI.AM.Site";
        public const string SupportDirectory = "AM.Server.Expanded.SupportDir";
        public const string ExpandedDbParamsServer = "CSI.AM.DBParams.Server";
        public const string AMDatabseScriptingConnectionString = "*CSI.AM.DBParams.ConnectionString";
        public const string CCSProduct = "CSI.CCSProduct";
        public const string MinCCSSuiteVersion = "CSI.MinCCSSuiteVersion";
        public const string SuiteVersion = "CSI.SuiteVersion";
    }

    public static class Constants
    {
        /// <summary>The activity whose state tells a fresh install from an upgrade (DBInfoValidationActivity checks it as "AM.Install").</summary>
        public const string INSTALLSEQUENCE = "AM.Install";
    }

    public static class DeleteFolder
    {
        /// <summary>Deletes the folder and everything below it, bottom-up (the installer checks' own deletion).</summary>
        public static void RecursiveForceDeleteFolder(System.IO.DirectoryInfo folder)
        {
            RAMInstallCommon.InstallHelper.RecursiveForceDeleteFolder(folder);
        }
    }
}
