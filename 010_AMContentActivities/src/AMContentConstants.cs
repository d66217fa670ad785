/*
 * Names for the SQL script activities; Elem_ExecuteSQL is the XML property name both script
 * activities use by default.
 */
namespace AM.Content.Activities {
    public class AMContentConstants {
        #region XML element constants
        public const string Elem_ExecuteSQL = "CSI.CSM.ExecSQLScripts";
        public const string Elem_SQLScript = "SQLScript";

        public const string Elem_Script = "Script";
        public const string Elem_ConnectionString = "ConnectionString";
        #endregion
    }
}
