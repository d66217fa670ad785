/*
 * Wraps SymHelpUtils.InstallSymHelp as an installer activity with progress and status. On rollback
 * it uninstalls the help engine only if detection had found it absent. Run relies on the detection
 * step having filled AM.SymHelp.InstallParams and AM.SymHelp.IsInstalled.
 */
using System;
using CSI.Core;
using CSI.Core.Activities;

namespace AM.Activities
{
    public  class InstallSymHelp :ActivityInstance 
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult actResult = ActivityResult.Success;

            try
            {
                Status.StatusText = Resources.MSG_INSTALLING_SYMHELP;
                // One step of 10 ticks, so the single StepIt after a successful install moves
                // progress straight to complete.
                Status.Progress.TotalTicks = 10; Status.Progress.Step = 10;
                Status.Status = CSI.Core.Status.InProgress;

                bool bSuccess = SymHelpUtils.InstallSymHelp();

                if (!bSuccess)
                {
                    throw new ApplicationException(Resources.MSG_SYMHELP_INSTALLATION_FAILED);
                }

                Status.Progress.StepIt();
                Status.Status = CSI.Core.Status.Completed;
            }
            catch (Exception exp)
            {
                actResult = ActivityResult.Failure;
                Status.StatusText = Resources.ERR_SYMHELP_INSTALLATION_FAILED;
                Status.Status = CSI.Core.Status.Failed;
                // The failure text is posted as an Information message while the activity returns
                // Failure.
                Message.Post(MessageGroups.Application, MessageType.Information, exp.Message);
            }

            return actResult;
        }

        public override IActivityResult Undo(IActivityExecutionContext context)
        {
            IActivityResult actResult = ActivityResult.Success;

            try
            {
                // True means the engine existed before this run, including the upgrade case, so
                // removing it would take away a product that was already there.
                if (BooleanString.StringToBool(PropertyBag.Instance.Properties["AM.SymHelp.IsInstalled"]))
                {
                    Log.Verbose("Alvovio Help was installed previously. Skipping Alvovio Help uninstallation.");
                    return ActivityResult.Success;
                }

                bool bSuccess = SymHelpUtils.UninstallSymHelp();

                if (!bSuccess)
                {
                    actResult = ActivityResult.Failure;
                }
            }
            catch (Exception e)
            {
                actResult = ActivityResult.Failure;
                Log.Error("Error while rolling back Alvovio Help installation.");
                Log.Error(e);
            }

            return actResult;
        }
    }
}
