/*
 * Exception for SSL certificate setup failures. The library wrapper throws it when an OpenSSL step
 * reports a status other than 1, and the install command maps it to exit code 1.
 */
using System;

namespace RAM.CertificateUitility
{
    public class SSLCertificateConfigurationException : Exception
    {
        public SSLCertificateConfigurationException()
        {
                
        }

        public SSLCertificateConfigurationException(string message):
            base(message)
        {
            
        }

        public SSLCertificateConfigurationException(string message, 
                                            Exception innerException):
        base(message, innerException)
        {
            
        }
    }
}
