/*
 * Registers with the help engine through the inherited registry-add activity and posts an
 * Information message when it fails; the base result is returned unchanged. Undo removes the
 * CCS_AM value from the engine's registry key.
 */
using System;
using CSI.Core;
using CSI.Core.Activities;
using Microsoft.Win32;

namespace AM.Activities
{
    public class RegisterSymHelp : RegistriesAddActivity
    {
        #region Public Methods
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            using (new ScopeLogger("Registering CCS with the Alvovio Help"))
            {
                IActivityResult actResult = base.Run(context);
                if (!actResult.Succeeded)
                {
                    Message.Post(MessageGroups.Application, MessageType.Information, Resources.MSG_SYMHELP_REGISTRATION_FAILED);
                }

                return actResult;
            }
        }

        public override IActivityResult Undo(IActivityExecutionContext context)
        {
            using (new ScopeLogger("Unregistering CCS with the Alvovio Help"))
            {
                IActivityResult actResult = ActivityResult.Success;

                try
                {
                    // UnregisterFromSymHelp reports failure through a false return, which is not
                    // read here, so this catch only sees exceptions that escape it.
                    SymHelpUtils.UnregisterFromSymHelp();
                }
                catch (Exception e)
                {
                    actResult = ActivityResult.Failure;
                    Log.Error("Error while unregistering CCS with the Alvovio Help");
                    Log.Error(e);
                }

                return actResult;
            }
        }
        #endregion Public Methods
    }
}
