using Csla;

namespace Alvovio.AM.Business
{
    /// <remarks>IQuestionResultTestActionDetail</remarks>
    public interface IQuestionResultTestActionDetail : Csla.Core.IEditableBusinessObject, Csla.Core.IBusinessObject, Csla.Core.ISupportUndo, Csla.Core.IUndoableObject, Csla.Core.ITrackStatus, Csla.Core.INotifyBusy, Csla.Core.INotifyUnhandledAsyncException
    {
        /// <summary>
        /// Gets or sets the result id.
        /// </summary>
        /// <value>The result id.</value>
        /// <remarks>IQuestionResultTestActionDetail</remarks>
        System.Guid ResultId
        {
            // Guid of the result this test-action detail belongs to.
            get; set;
        }
    }
}
