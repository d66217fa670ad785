/*
 * Signals that the SSL port already has a certificate binding. Because it derives from
 * SSLCertificateConfigurationException, handlers catch it first so that it returns exit code 2
 * rather than 1.
 */
using System;

namespace RAM.CertificateUitility
{
    public class SSLPortAlreadyBoundException : SSLCertificateConfigurationException
    {
        public SSLPortAlreadyBoundException()
        {
            
        }

        public SSLPortAlreadyBoundException(string message):
            base(message)
        {
            
        }

        public SSLPortAlreadyBoundException(string message, 
                                            Exception innerException):
        base(message, innerException)
        {
            
        }
        
    }
}
