/*
 * Imports an OCIL questionnaire from an XML string through the CSLA data portal, on behalf of an
 * admin or power user. DataPortal_Execute re-encodes the string as UTF-8 bytes and streams them
 * into OCIL.ImportOCILQuestionnaire, tagged with CreatedBy. It copies back the flag that the
 * import sets by reference, so the caller reads IsChoiceTestActionAppened once execution returns.
 * On any failure it deletes the OCIL record by its Id and rethrows.
 */
using Csla;
using Alvovio.Logging;
using System;
using System.Text;
using System.IO;
using RAMServices.Definitions;
namespace Alvovio.AM.Business
{
    [Serializable]
    public class ImportContentCommand : CommandBase<ImportContentCommand>
    {
        public static readonly PropertyInfo<string> XmlStringProperty = RegisterProperty<string>(typeof(ImportContentCommand), new PropertyInfo<string>("XmlString"));

        public string XmlString
        {
            get
            {
                // ReadProperty and LoadProperty bypass CSLA authorization rules, so these
                // accessors act as plain data carriers for the command.
                return ReadProperty(XmlStringProperty);
            }

            set
            {
                LoadProperty(XmlStringProperty, value);
            }
        }

        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(typeof(ImportContentCommand), new PropertyInfo<string>("CreatedBy"));

        public string CreatedBy
        {
            get
            {
                return ReadProperty(CreatedByProperty);
            }

            set
            {
                LoadProperty(CreatedByProperty, value);
            }
        }

        public static readonly PropertyInfo<bool> IsChoiceTestActionAppenedProperty = RegisterProperty<bool>(typeof(ImportContentCommand), new PropertyInfo<bool>("IsChoiceTestActionAppened"));

        public bool IsChoiceTestActionAppened
        {
            get
            {
                return ReadProperty(IsChoiceTestActionAppenedProperty);
            }

            set
            {
                LoadProperty(IsChoiceTestActionAppenedProperty, value);
            }
        }

        protected override void DataPortal_Execute()
        {
            // The OCIL is created before the try so that the catch block can still reach its Id
            // and delete it.
            OCIL _ocil = OCIL.NewOCIL();
            try
            {
                Logger.Instance.Verbose("Executing import command for OCIL content");
                ValidateHelper.AuthorizeAdminOrPowerUsers();
                // The .NET string is turned into UTF-16 bytes and then converted to UTF-8, so the
                // importer reads a UTF-8 byte stream.
                byte[] unicodeBytes = Encoding.Unicode.GetBytes(XmlString);
                byte[] utf8Bytes = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, unicodeBytes);
                MemoryStream ms = new MemoryStream(utf8Bytes);
                bool isChoiceTestActionAppened = false;
                // The import reports through the ref argument, which is copied into the command
                // property on the next line.
                _ocil.ImportOCILQuestionnaire(ms, ref isChoiceTestActionAppened, CreatedBy, false, false);
                IsChoiceTestActionAppened = isChoiceTestActionAppened;
                Logger.Instance.Verbose("Executed import command for OCIL content");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Exception occured while importing content : {0}", ex.Message);
                Logger.Instance.Error(ex);
                // Removes the partly imported OCIL by Id before rethrowing, so a failed import
                // does not leave it behind.
                _ocil.DeleteOcilByOcilId(_ocil.Id.ToString());
                throw ex;
            }
        }
    }
}
