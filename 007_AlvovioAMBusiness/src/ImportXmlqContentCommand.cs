/*
 * Imports an XMLQ questionnaire from an XML string through the CSLA data portal, for admin or
 * power users only. DataPortal_Execute turns the string into a UTF-8 byte stream and passes it,
 * with CreatedBy, to OCIL.ImportXMLQQuestionnaire. On failure it deletes the OCIL by Id and
 * rethrows.
 */
using Csla;
using Alvovio.Logging;
using System;
using System.Text;
using System.IO;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class ImportXmlqContentCommand : CommandBase<ImportXmlqContentCommand>
    {
        public static readonly PropertyInfo<string> XmlStringProperty = RegisterProperty<string>(typeof(ImportXmlqContentCommand), new PropertyInfo<string>("XmlString"));

        public string XmlString
        {
            get
            {
                return ReadProperty(XmlStringProperty);
            }

            set
            {
                LoadProperty(XmlStringProperty, value);
            }
        }

        public static readonly PropertyInfo<string> CreatedByProperty = RegisterProperty<string>(typeof(ImportXmlqContentCommand), new PropertyInfo<string>("CreatedBy"));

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

        protected override void DataPortal_Execute()
        {
            // Created outside the try so the catch block can use its Id to remove it.
            OCIL _ocil = OCIL.NewOCIL();
            try
            {
                Logger.Instance.Verbose("Executing import command for XMLQ content");
                ValidateHelper.AuthorizeAdminOrPowerUsers();
                // UTF-16 bytes of the string are converted to UTF-8 before they are wrapped in the
                // stream the importer reads.
                byte[] unicodeBytes = Encoding.Unicode.GetBytes(XmlString);
                byte[] utf8Bytes = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, unicodeBytes);
                MemoryStream ms = new MemoryStream(utf8Bytes);
                _ocil.ImportXMLQQuestionnaire(ms, CreatedBy, false, false);
                Logger.Instance.Verbose("Executed import command for XMLQ content");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Exception occured while importing XMLQ content : {0}", ex.Message);
                Logger.Instance.Error(ex);
                // Deletes the OCIL created for this import before rethrowing, so a failed import
                // leaves no OCIL record behind.
                _ocil.DeleteOcilByOcilId(_ocil.Id.ToString());
                throw ex;
            }
        }
    }
}
