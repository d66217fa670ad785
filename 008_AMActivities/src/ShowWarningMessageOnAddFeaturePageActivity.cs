/*
 * Run scans the install activities of the CSI.Anchor.CSIExecuteSequence sequence. It stops at the
 * first one that is visible, still NotInstalled, and named neither AM.Install nor Module.Install.
 * Only when such an activity is found is the warning dialog shown; otherwise the step returns
 * quietly.
 */
using System;
using CSI.Core;
using System.Windows.Forms;
using System.Xml.Serialization;
using Alvovio.CCS.Common;

namespace AM.Activities
{
    /// <summary>
    /// Shows appropriate warning message when content installation is selected by user.
    /// </summary>
    public class ShowWarningMessageOnAddFeaturePageActivity : ActivityInstance
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult activityResult = ActivityResult.Success;
            Log.Verbose("Running ShowWarningMessageOnAddFeaturePageActivity");
            try
            {
                bool blnIsContentSelected = false;
                foreach (IActivityManifest activityManifest in ActivityRegistry.Instance.Sequences["CSI.Anchor.CSIExecuteSequence"])
                {
                    // Activities that are not install activities are skipped entirely.
                    if (!activityManifest.IsInstallActivity())
                    {
                        continue;
                    }

                    // Only visible activities still in the NotInstalled state are considered;
                    // installed or hidden ones are ignored.
                    if (activityManifest.Instance.State.State == CSI.Core.State.NotInstalled &&  activityManifest.Visible )
                    {
                        // Names are compared ignoring case, so AM.Install and am.install are both
                        // excluded. Any other name sets the flag.
                        if( (String.Compare(activityManifest.Instance.Manifest.Name, "AM.Install", StringComparison.InvariantCultureIgnoreCase) != 0 )  
                           && (String.Compare(activityManifest.Instance.Manifest.Name, "Module.Install", StringComparison.InvariantCultureIgnoreCase) != 0))
                        {
                            blnIsContentSelected = true;
                            Log.Verbose("Content is selected : {0}", activityManifest.Instance.Manifest.Name);
                            break;
                        }
                    }
                }

                // At most one dialog is shown, however many activities match, because the loop
                // breaks on the first match.
                if (blnIsContentSelected)
                {
                    MessageBox.Show(Resources.CONTENT_INSTALLATION_WARNING, PropertyBag.Instance.Properties["CSI.ProductName"], MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }
            }
            catch (Exception ex)
            {
                // A failure while scanning is logged and returns Failure without showing the
                // dialog.
                Log.Error("Exception occurred in ShowWarningMessageOnAddFeaturePageActivity.");
                Log.Error(ex);
                activityResult = ActivityResult.Failure; 
            }

            Log.Message("Leaving ShowWarningMessageOnAddFeaturePageActivity activity");
            return activityResult;
        }
    }
}
