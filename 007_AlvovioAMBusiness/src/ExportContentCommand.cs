/*
 * Exports OCIL questionnaire content through the data portal. The caller sets FilePath,
 * DocumentTitle and DocumentVersion. Execution checks for an admin or power user, then passes the
 * three values to a new OCIL root's ExportOCILQuestionnaire. The path that call returns is written
 * back into FilePath, so FilePath is the input before execution and the result after it. Errors
 * are logged and rethrown.
 */
using System;
using System.Text;
using Csla;
using Alvovio.AM.Util;

namespace Alvovio.AM.Business
{
    /// <summary>
    /// Command to export ocil content
    /// </summary>
    [Serializable]
    public class ExportContentCommand : CommandBase<ExportContentCommand>
    {
        /// <summary>
        /// Set the file path
        /// </summary>
        public static readonly PropertyInfo<String> FilePathProperty = RegisterProperty<String>(c => c.FilePath);
        /// <summary>
        /// Get the file path.
        /// </summary>
        public String FilePath
        {
            // DataPortal_Execute reads this as the export location and then overwrites it with the
            // returned path, so read it from the command object the data portal hands back to get
            // the result.
            get { return ReadProperty<String>(FilePathProperty); }
            set { LoadProperty(FilePathProperty, value); }
        }

        /// <summary>
        /// Set document title
        /// </summary>
        public static readonly PropertyInfo<String> DocumentTitleProperty = RegisterProperty<String>(c => c.DocumentTitle);
        /// <summary>
        /// Get document title
        /// </summary>
        public String DocumentTitle
        {
            get { return ReadProperty<String>(DocumentTitleProperty); }
            set { LoadProperty(DocumentTitleProperty, value); }
        }

        /// <summary>
        /// Set document version
        /// </summary>
        public static readonly PropertyInfo<String> DocumentVersionProperty = RegisterProperty<String>(c => c.DocumentVersion);
        /// <summary>
        /// Get document version
        /// </summary>
        public String DocumentVersion
        {
            get { return ReadProperty<String>(DocumentVersionProperty); }
            set { LoadProperty(DocumentVersionProperty, value); }
        }

        protected override void DataPortal_Execute()
        {
            try
            {
                Logger.Instance.Verbose("Executing export command for OCIL content");
                // Authorization runs before any export work starts.
                ValidateHelper.AuthorizeAdminOrPowerUsers();
                OCIL root = OCIL.NewOCIL();
                StringBuilder exportOcilPath = root.ExportOCILQuestionnaire(FilePath, DocumentTitle, DocumentVersion);
                // Because the input path is replaced here, the same command instance cannot be run
                // again with its original FilePath unless that value is set again.
                this.FilePath = exportOcilPath.ToString();
                Logger.Instance.Verbose("Executed export command for OCIL content");
            }
            catch (Exception Exp)
            {
                Logger.Instance.Error("Exception while exporting content : {0}", Exp.Message);
                Logger.Instance.Error(Exp);
                throw Exp;
            }
        }
    }
}
