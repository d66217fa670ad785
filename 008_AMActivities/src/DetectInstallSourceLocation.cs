using System;
using CSI.Core;
using CSI.Core.Activities;
using System.IO;
using System.Xml.Serialization;
using AM.Utilities;

namespace AM.Activities
{
    /// <summary>
    /// DetectInstallSourceLocation need to be overwritten to be the same as manifest's CachePath
    /// </summary>
    public class DetectInstallSourceLocation : ActivityInstance
    {
        /// <summary>
        /// For now this is just setting the source path to the cache path set by the manifest
        /// </summary>
        /// <param name="context">Activity execution context.</param>
        /// <returns>Returns the activity result.</returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            try
            {
                // The source path is overwritten with the cache path so later steps resolve files
                // from the cache.
                PropertyBag.Instance.Properties["CSI.SourcePath"] = PropertyBag.Instance.Properties["CSI.CachePath"];
                Log.Verbose("Source Path:" + PropertyBag.Instance.Properties["CSI.SourcePath"]);
                // The base path is only logged, never changed here.
                Log.Verbose("Source Base Path:" + PropertyBag.Instance.Properties["CSI.SourceBasePath"]);
            }
            catch (Exception ex)
            {
                Log.Error("Error in detecting the installation source locations");
                Log.Error(ex);
                result = ActivityResult.Failure;
            }
            return result;
        }
    }
}
