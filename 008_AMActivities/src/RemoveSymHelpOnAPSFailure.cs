/*
 * Rolls back the help engine in full: it deletes its content, removes the registration and then
 * uninstalls it.
 */
using System;
using CSI.Core;

namespace AM.Activities
{
    public class RemoveSymHelpOnAPSFailure: ActivityInstance 
    {
        #region Public Methods
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            using (new ScopeLogger("Rolling back Alvovio Help installation"))
            {
                IActivityResult actResult = ActivityResult.Failure;

                try
                {
                    bool bResult = SymHelpUtils.DeleteSymHelpContent();

                    bool bUninstallationResult = false;

                    // Uninstall is attempted only after the registration was removed; otherwise
                    // bUninstallationResult stays false and the exception below is raised.
                    if (SymHelpUtils.UnregisterFromSymHelp())
                    {
                        bUninstallationResult = SymHelpUtils.UninstallSymHelp();
                    }

                    // Success needs both content deletion and uninstall. For example, a failed
                    // deletion with a good uninstall still returns Failure, but without any
                    // exception being logged.
                    if (bResult && bUninstallationResult)
                    {
                        actResult = ActivityResult.Success;
                    }

                    if (!bUninstallationResult)
                    {
                        throw new ApplicationException(Resources.MSG_SYMHELP_UNINSTALLATION_FAILED);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error while rolling back Alvovio Help installation.");
                    Log.Error(e);
                }

                return actResult;
            }
        }
        #endregion Public Methods
    }
}
