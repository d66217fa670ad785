/*
 * Imports OCIL results from an XML string through the CSLA data portal and attaches them to the
 * invitation named by invitationGuid. After an admin or power-user check, DataPortal_Execute
 * re-encodes the string as a UTF-8 byte stream and hands it to a new OCIL's ImportOCILResults.
 * Unlike the content import commands, failure only logs and rethrows; nothing is deleted.
 */
using System;
using System.Text;
using Csla;
using System.IO;
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class ImportResultCommand : CommandBase<ImportResultCommand>
    {
        public static readonly PropertyInfo<string> XmlStringProperty = RegisterProperty<string>(typeof(ImportResultCommand), new PropertyInfo<string>("XmlString"));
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

        /// <summary>
        /// Registered under the lower-case name "invitationGuid"; it is the key the imported
        /// results are filed against in DataPortal_Execute.
        /// </summary>
        public static readonly PropertyInfo<Guid> invitationGuidProperty = RegisterProperty<Guid>(typeof(ImportResultCommand), new PropertyInfo<Guid>("invitationGuid"));
        public Guid invitationGuid
        {
            get
            {
                return ReadProperty(invitationGuidProperty);
            }

            set
            {
                LoadProperty(invitationGuidProperty, value);
            }
        }

        public static readonly PropertyInfo<Guid> userGuidProperty = RegisterProperty<Guid>(typeof(ImportResultCommand), new PropertyInfo<Guid>("userGuid"));
        public Guid userGuid
        {
            get
            {
                return ReadProperty(userGuidProperty);
            }

            set
            {
                LoadProperty(userGuidProperty, value);
            }
        }

        protected override void DataPortal_Execute()
        {
            try
            {
                Logger.Instance.Verbose("Executing import command for OCIL result");
                ValidateHelper.AuthorizeAdminOrPowerUsers();

                // The string becomes UTF-16 bytes and is then converted to UTF-8, so
                // ImportOCILResults reads UTF-8 data from the MemoryStream.
                byte[] unicodeBytes = Encoding.Unicode.GetBytes(XmlString);
                byte[] utf8Bytes = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, unicodeBytes);
                MemoryStream ms = new MemoryStream(utf8Bytes);
                // Created inside the try, so an exception here is logged by the same catch block.
                OCIL _ocil = OCIL.NewOCIL();
                _ocil.ImportOCILResults(ms, invitationGuid);
                Logger.Instance.Verbose("Executed import command for OCIL result");
            }
            catch (Exception ex)
            {
                // The message is logged first, then the full exception, so the log holds both a
                // short line and the details.
                Logger.Instance.Error("Exception while importing result : {0}", ex.Message);
                Logger.Instance.Error(ex);
                throw ex;
            }
        }
    }
}
