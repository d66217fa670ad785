/*
 * Publishes help content by running the inherited cab extraction unchanged and adds an Information
 * message when it fails. On rollback it deletes the folder named by AM.SymHelp.ContentDir.CCS.
 */
using System;
using CSI.Core;
using CSI.Core.Activities;

namespace AM.Activities
{
    public class PublishSymHelpContent: CabExtractActivity
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            using (new ScopeLogger("Publishing the content of the Alvovio Help"))
            {
                IActivityResult actResult = base.Run(context);
                if (!actResult.Succeeded)
                {
                    Message.Post(MessageGroups.Application, MessageType.Information, Resources.MSG_SYMHELP_PUBLISH_CONTENT_FAILURE);
                }

                return actResult;
            }
        }

        public override IActivityResult Undo(IActivityExecutionContext context)
        {
            using(new ScopeLogger("Deleting the content of the Alvovio Help"))
            {
                IActivityResult actResult = ActivityResult.Success;

                try
                {
                    // DeleteSymHelpContent catches its own errors and returns false instead; that
                    // value is not read, so Undo returns Success even when deletion fails.
                    SymHelpUtils.DeleteSymHelpContent();
                }
                catch (Exception e)
                {
                    actResult = ActivityResult.Failure;
                    Log.Error("Error while deleting the content of the Alvovio Help");
                    Log.Error(e);
                }

                return actResult;
            }
        }
    }
}
