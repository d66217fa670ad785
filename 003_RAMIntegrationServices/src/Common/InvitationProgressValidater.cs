/*
 * Checks invitation identifiers before progress is looked up. A single GUID must not be
 * Guid.Empty, and ValidateInvitationInfo applies both GUID checks plus a SAM account check to each
 * entry of an array. Failures throw ArgumentException or ArgumentNullException with resource
 * messages, which the service layer turns into InvalidArgument faults.
 */
using System;
using RAM.IntegrationServices.Interfaces.DataContracts;
using RAM.IntegrationServices.Interfaces.Interfaces;
using RAM.IntegrationServices.Buisness;

namespace RAM.IntegrationServices.Common
{
    class InvitationProgressValidater : IInvitationProgressValidater
    {
        private RAMStorageInvitationBizObject _storageBizObject;
        private ISAMAccountValidater _samAccountValidater;

        public InvitationProgressValidater(RAMStorageInvitationBizObject storageObj)
        {
            _storageBizObject = storageObj;
        }

        /// <summary>
        /// Only this constructor sets the SAM account validator that ValidateInvitationInfo relies
        /// on.
        /// </summary>
        public InvitationProgressValidater(RAMStorageInvitationBizObject storageObj, ISAMAccountValidater samAccountValidater)
        {
            _storageBizObject = storageObj;
            _samAccountValidater = samAccountValidater;
        }

        // Validate Invitation GUID is not an empty GUID
        public void ValidInvitationGUID(Guid guid)
        {
            if (!ValidateGUID(guid))
            {
                // ArgumentException takes the message first and then the parameter name, which
                // ends up as InvalidArgument.ArgumentName in the service fault.
                throw new ArgumentException(Resource.InValidInvitationGUID, Resource.InvitationGUIDArgument);
            }
        }

        // Validate Invitation Group GUID is not an empty GUID
        public void ValidInvitationGroupGUID(Guid guid)
        {
            if (!ValidateGUID(guid))
            {
                throw new ArgumentException(Resource.InValidInvitationGroupGUID, Resource.InvitationGroupGUIDArgument);
            }
        }

        // Validate GUID is not an empty GUID
        private bool ValidateGUID(Guid guid)
        {
            Boolean isValid = true;
            Guid emptyGUID = Guid.Empty;

            if (emptyGUID.Equals(guid))
            {
                isValid = false;
            }

            return isValid;
        }

        // Validate invitation info specified in the array
        public void ValidateInvitationInfo(InvitationInfo[] invitationInfos)
        {
            // A null array throws, while an empty array passes with nothing checked.
            if (invitationInfos == null)
            {
                // ArgumentNullException takes the parameter name first and then the message, the
                // reverse of the ArgumentException calls above.
                throw new ArgumentNullException(Resource.InvitationInfoArgument, Resource.InvalidInvitationInfo);
            }

            // Checking stops at the first bad entry, so later entries are never examined.
            foreach (InvitationInfo info in invitationInfos)
            {
                ValidInvitationGUID(info.InvitationID);
                ValidInvitationGroupGUID(info.InvitationGroupID);

                _samAccountValidater.ValidateSAMAccount(info.AccountID);
            }
        }
    }
}
