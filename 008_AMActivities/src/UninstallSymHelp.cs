/*
 * Uninstalls the help engine as a standalone activity with progress, in three steps: content
 * deletion, then unregistration, then msiexec uninstall.
 */
using System;
using CSI.Core;

namespace AM.Activities
{
    public class UninstallSymHelp : ActivityInstance 
    {
        #region Public Methods
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult actResult = ActivityResult.Success;

            try
            {
                // A single step of 100 ticks, so progress jumps to complete only after a
                // successful uninstall.
                Status.Progress.TotalTicks = 100; Status.Progress.Step = 100;
                Status.Status = CSI.Core.Status.InProgress;
                
                Status.StatusText = Resources.MSG_DELETING_SYMHELP_CONTENT;                
                // The deletion outcome is kept but does not decide the result; only unregistration
                // followed by uninstall does.
                bool bContentDelResult = SymHelpUtils.DeleteSymHelpContent();

                bool bUninstallationResult = false;
                
                if (SymHelpUtils.UnregisterFromSymHelp())
                {
                    Status.StatusText = Resources.MSG_UNINSTALLING_SYMHELP;
                    bUninstallationResult = SymHelpUtils.UninstallSymHelp();
                }

                // Failure to unregister also lands here, because the uninstall is then skipped and
                // the flag stays false.
                if (!bUninstallationResult)
                {
                    throw new ApplicationException(Resources.MSG_SYMHELP_UNINSTALLATION_FAILED);
                }

                Status.Progress.StepIt();
                Status.Status = CSI.Core.Status.Completed;
            }
            catch (Exception e)
            {
                actResult = ActivityResult.Failure;
                Log.Error("Error while uninstalling the Alvovio Help.");
                Log.Error(e);
                Status.Status = CSI.Core.Status.Failed;
            }

            return actResult;
        }
        #endregion Public Methods
    }
}
