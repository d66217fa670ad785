/*
 * Plain property bag holding a password, an SSL port number and an overwrite flag.
 */
using System;

namespace RAM.CertificateUitility
{
    public class InstallSSLCertificateParameters
    {
        public String Password { get; set; }
        public ushort SSlPortNumber { get; set; }
        public bool OverwriteExistingCertificate { get; set; }
    }
}
