/*
 * Turns on the registered activity CSI.CSM.SymHelp.UnInstall by setting its Enabled flag, so the
 * help engine's uninstall step can run later; a null lookup changes nothing.
 */
using System;
using CSI.Core;

namespace AM.Activities
{
    public class EnableSymHelpUninstallActivity : ActivityInstance
    {
        #region Public Methods
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult actResult = ActivityResult.Success;
            
            try
            {
                IActivityManifest am = Utilities.Util.GetActivityFromRegistry("CSI.CSM.SymHelp.UnInstall");

                if (am != null)
                {
                    am.Enabled = true;
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; the result stays Success.
                Log.Error("Error while enabling Alvovio Help Uninstall activity.");
                Log.Error(e);
            }

            return actResult;
        }
        #endregion Public Methods
    }
}
