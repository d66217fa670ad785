/*
 * Gives every class here one logger, looked up from LogSingleton under a fixed category name each
 * time Instance is read.
 */
using Alvovio.CSM.Reusables.Validation;

using Alvovio.Logging;

namespace RAM.CertificateUitility
{
    public class Logger 
    {
        private static string _loggingCategory = "RAMSSLCertificateConfiguration";
        
        public static ILogger Instance
        {
            get
            {
                return LogSingleton.Instance[_loggingCategory];
            }
        }    
    }
}
