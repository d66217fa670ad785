/*
 * Switches two IIS application pools, the main pool and the admin pool, to 64-bit mode. Their
 * names come from the global property bag, and each name is passed to
 * IISConfiguration.ConfigureBitnessForAppPool. Any exception is logged and turns the result into
 * Failure instead of propagating.
 */
using System;
using CSI.Core;
using CSI.Core.Activities;

namespace AM.Activities
{
    public class Enable64bitAppinApplicationpool : ActivityInstance
    {
        /// <summary>Runs the specified context.</summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public override IActivityResult Run(IActivityExecutionContext context)
        {
            IActivityResult result = ActivityResult.Success;
            Log.Verbose("Running Enable64bitAppinApplicationpool");

            try
            {
                string applicationPoolName = PropertyBag.Instance.Properties["CSI.AM.ApplicationPoolName"];
                Log.Verbose("Calling ConfigureBitnessForAppPool for " + applicationPoolName );
                IISConfiguration.ConfigureBitnessForAppPool(applicationPoolName);

                // This admin pool is reached only if the first pool was configured without
                // throwing; an exception there skips it and goes straight to the catch.
                string adminApplicationPool = PropertyBag.Instance.Properties["CSI.AM.Admin.ApplicationPoolName"];
                Log.Verbose("Calling ConfigureBitnessForAppPool for " + adminApplicationPool);
                IISConfiguration.ConfigureBitnessForAppPool(adminApplicationPool);

            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in Enable64bitAppinApplicationpool.");
                Log.Error(ex);
                result = ActivityResult.Failure;
            }

            Log.Message("Leaving Enable64bitAppinApplicationpool activity");
            return result;
        }
    }
}
