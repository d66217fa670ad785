/*
 * Deletes an OCIL document on the server side. When run through the data portal, the command
 * checks that the caller is an admin or power user, then asks a new OCIL root object to delete the
 * document whose id is in OcilId, logging before and after.
 */
using System;
using Csla;
using Alvovio.AM.Util;


namespace Alvovio.AM.Business
{
    /// <summary>
    /// Command to Delete Ocil Document
    /// </summary>
    [Serializable]
    public class DeleteOcilDocumentCommand : CommandBase<DeleteOcilDocumentCommand>
    {
        /// <summary>
        /// Set ocil id
        /// </summary>
        public static readonly PropertyInfo<String> OcilIdProperty = RegisterProperty<String>(c => c.OcilId);
        /// <summary>
        /// Get ocil id
        /// </summary>
        public String OcilId
        {
            get { return ReadProperty<String>(OcilIdProperty); }
            set { LoadProperty(OcilIdProperty, value); }
        }

        protected override void DataPortal_Execute()
        {
            try
            {
                Logger.Instance.Verbose("Executing delete Ocil Document command");
                ValidateHelper.AuthorizeAdminOrPowerUsers();
                OCIL root = OCIL.NewOCIL();
                root.DeleteOcilByOcilId(OcilId);
                Logger.Instance.Verbose("Executed delete Ocil Document command");
            }
            catch (Exception Exp)
            {
                // Any exception from the authorization check or the deletion is logged by its
                // message and in full, then rethrown to the caller.
                Logger.Instance.Error("Exception while deleting Ocil Document : {0}", Exp.Message);
                Logger.Instance.Error(Exp);
                throw Exp;
            }
        }
    }
}
