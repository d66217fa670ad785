using System;
using Csla;
using Csla.Core;
using Csla.Data;
using Csla.Validation;



namespace Alvovio.AM.Business
{
    /// <summary>
    /// Criteria for getting list of asset proposals that are assigned to an invitation to create an asset.
    /// </summary>
    [Serializable()]
    public class AssetListForInvitationCriteria
    {
        #region Fields
        /// <summary>
        /// Set only by the constructor, so the identifier cannot change after the criteria object
        /// is built and passed between tiers.
        /// </summary>
        private Guid _invitationId;
        #endregion

        #region Properties
        /// <summary>
        /// Invitation Id
        /// </summary>
        public Guid InvitationId
        {
            get { return _invitationId; }
        }
        #endregion

        /// <summary>
        /// Guid.Empty is accepted as given; no check is made here.
        /// </summary>
        public AssetListForInvitationCriteria(Guid invitationId)
        {
            _invitationId = invitationId;
        }
    }
}
