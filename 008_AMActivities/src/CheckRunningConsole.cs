using System;
using System.Collections.Generic;
using System.Windows.Forms;

using CSI.Core;
using AM.Utilities;
using System.Reflection;

namespace AM.Activities
{
	/// <summary>
	/// Activity to check whether the module console or its client is running
	/// If any of them is running, the user is asked to close it and retry;
	/// cancelling fails the activity, otherwise the installation can proceed
	/// </summary>
    public class CheckRunningConsole : ActivityInstance
    {
		#region fields
        /// <summary>
        /// AMConsole
        /// </summary>
        private const string AMConsole = "ResponseAssessmentModule";

        /// <summary>
        /// AMWebclient
        /// </summary>
        private const string AMWebclient = "Response Assessment Module Client";

        /// <summary>
        /// AMConsoleDisplayName
        /// </summary>
        private const string AMConsoleDisplayName = "Response Assessment Module";

        /// <summary>
        /// AMWebclientDisplayName
        /// </summary>
        private const string AMWebclientDisplayName = "Response Assessment Windows Client";


		#endregion

        #region Run
		/// <summary>
		/// Run activity
		/// checks if the given console is running and fails the activity
		///   when the user cancels
		/// pass in other scenarios
		/// </summary>
		/// <param name="context">
		/// rule engine params context
		/// </param>
		/// <returns>IActivityResult</returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            // Starts as Success. Only an explicit Cancel changes it.
            IActivityResult result = ActivityResult.Success;
            Log.Verbose("Running CheckRunningConsole");
            DialogResult dr = DialogResult.None;
            List<String> productsListName = new List<string>();
            try
            {
                do
                {
                    // Reset on every pass, so a pass that finds no running process leaves None and
                    // ends the loop.
                    dr = DialogResult.None;
                    // Cleared each pass so the dialog lists only processes still running after a
                    // Retry.
                    productsListName.Clear();
                    //	check if the console processes are running
                    if (Util.CheckProcessRunning(AMConsole))
                        productsListName.Add(AMConsoleDisplayName);
                    // Process names differ from the names shown to the user, so each check adds
                    // its matching display name.
                    if (Util.CheckProcessRunning(AMWebclient))
                        productsListName.Add(AMWebclientDisplayName);

                    if (productsListName.Count > 0)
                    {
                        string dialogMsg = Resources.CloseApplicationsMsg;
                        foreach (var product in productsListName)
                        {
                            dialogMsg += System.Environment.NewLine + "- ";
                            dialogMsg += product;
                        }
                        // Message layout: the intro text, one "- name" line per running product,
                        // then the retry/abort hint.
                        dialogMsg = dialogMsg + System.Environment.NewLine + Resources.CloseApplicationsMsg_RetryAbortIgnoreMsg;
                        // Retry loops back and checks the processes again. Any other answer ends
                        // the loop.
                        dr = ValidationSequenceManager.MessagePost(dialogMsg,
                         MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    }
                    else
                        Log.Verbose("CheckRunningServices passed");
                } while (dr == DialogResult.Retry);

                // Only Cancel fails. Leaving the loop with no process running keeps Success.
                if (dr == DialogResult.Cancel)
                    result = ActivityResult.Failure;
            }
            catch (Exception ex)
            {
                // An exception here leaves result as Success, so installation continues.
                Log.Error("Exception occurred in CheckRunningConsole. Ignoring this error");
                Log.Error(ex);
            }
            Log.Message("Leaving CheckRunningConsole activity");
            return result;
        }
        #endregion
    }
}
