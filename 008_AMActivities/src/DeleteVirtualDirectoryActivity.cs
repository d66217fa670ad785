/*
 * Removes the web portal application and its application pool. The site name comes from the shared
 * PropertyBag, and the virtual directory and pool names come from the manifest. On IIS major
 * version below 7 the work goes through IISManagement; otherwise it goes through CCSWebPortal. The
 * result is derived from Status, which becomes Passed only after both deletions return. Any
 * exception sets Status to Failed together with a message.
 */
using System;
using System.Security.Principal;
using System.Security.AccessControl;

using Alvovio.CSM.Web.ADSI;
using Alvovio.CSM.Web.MWA;
using CSI.Core;

namespace AM.Activities
{
    public class DeleteVirtualDirectoryActivity : ActivityInstance 
    {
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            try
            {
                using (new ScopeLogger("Executing DeleteVirtualDirectoryActivity"))
                {
                    string websiteName = PropertyBag.Instance.Properties[ContextProperties.CustomWebSite];
                    string virtualDirectoryName = string.Empty;
                    Manifest.Properties.TryGetValue(ManifestProperties.VirtualDirectoryName, out virtualDirectoryName);

                    string appPoolName = string.Empty;
                    Manifest.Properties.TryGetValue(ManifestProperties.ApplicationPoolName, out appPoolName);

                    Log.Verbose("WebSiteName : {0}, VirtualDirectoryName : {1}, AppPoolName : {2}", websiteName, virtualDirectoryName, appPoolName);

                    // Below IIS 7 the virtual directory is removed directly; on IIS 7 and later
                    // the whole application is removed. In both branches the pool is deleted
                    // second.
                    if (Alvovio.CSM.Web.MWA.IISConfiguration.Instance.IISMajorVersion < 7)
                    {

                        IISManagement.DeleteVirtualDirectory(websiteName, virtualDirectoryName);
                        IISManagement.DeleteApplicationPool(appPoolName);
                    }
                    else
                    {
                        CCSWebPortal CWP = new CCSWebPortal();
                        CWP.DeleteApplication(websiteName, virtualDirectoryName);
                        CWP.DeleteApplicationPool(appPoolName);
                    }
                    // Reached only when both delete calls returned without throwing.
                    Status.Status = CSI.Core.Status.Passed;

                }
            }
            catch (Exception ex)
            {
                string msg = "An error occured while deleting Web Portal virtual directory and application pool";
                Log.Verbose(msg);
                Log.Error(ex);

                // The status text holds the generic message, while the exception detail goes only
                // to the log.
                Status.StatusText = msg;
                Status.Status = CSI.Core.Status.Failed;
            }

            // The return value mirrors Status, so a Passed status means Success and anything else
            // means Failure.
            return Status.Status == CSI.Core.Status.Passed ? ActivityResult.Success : ActivityResult.Failure;
        }
    }
}
