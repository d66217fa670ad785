using System;
using System.ServiceModel;
using Alvovio.Logging;

namespace RAM.IntegrationServices.Common
{
    public class Logger
    {
        const string _category = "RAM";

        // This library has a logging wrapper used to minimize dependency changes
        // with projects that use it.
        public static ILogger Instance
        {
            // The logger is looked up under the fixed "RAM" category on every access.
            get { return LogSingleton.Instance[_category]; }
        }
    }

    public static class LoggerExtensions
    {
        public static void WriteLoggedInUserIdentity(this ILogger logger)
        {
            // Needs a WCF security context; outside an operation Current is null and this throws.
            if (System.ServiceModel.ServiceSecurityContext.Current.WindowsIdentity != null)
                logger.Verbose(String.Format("WriteLoggedInUserIdentity: User Identity: {0}", System.ServiceModel.ServiceSecurityContext.Current.WindowsIdentity.Name));
        }
    }
}
