using System;
using Csla;

namespace Alvovio.AM.Business
{
    /// <remarks>IUserInvitationQuestinnaire</remarks>
    public interface IUserInvitationQuestinnaire : Csla.Core.IEditableBusinessObject, Csla.Core.IBusinessObject, Csla.Core.ISupportUndo, Csla.Core.IUndoableObject, Csla.Core.ITrackStatus, Csla.Core.INotifyBusy, Csla.Core.INotifyUnhandledAsyncException
    {
        /// <summary>
        /// Gets or sets the ocilid.
        /// </summary>
        /// <value>The ocilid.</value>
        /// <remarks>IUserInvitationQuestinnaire</remarks>
        Guid OCILId
        {
            // Guid of the questionnaire definition this invitation entry refers to.
            get; set;

        }

        /// <summary>
        /// Gets or sets the invitationid.
        /// </summary>
        /// <value>The invitationid.</value>
        /// <remarks>IUserInvitationQuestinnaire</remarks>
        Guid InvitationGUID
        {
            // Guid of the invitation, used to pair the questionnaire with a specific user
            // invitation.
            get; set;

        }

        /// <summary>
        /// Gets or sets the questionnaire title.
        /// </summary>
        /// <value>The questionnaire title.</value>
        /// <remarks>IUserInvitationQuestinnaire</remarks>
        string Title
        {
            // Questionnaire title shown with the invitation entry.
            get; set;

        } 


        /// <summary>
        /// Gets or sets the invitation name.
        /// </summary>
        /// <value>The invitation name.</value>
        /// <remarks>IUserInvitationQuestinnaire</remarks>
        string InvitationName
        {
            get; set;

        }
    }
}
