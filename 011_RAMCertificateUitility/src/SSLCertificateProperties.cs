/*
 * Settable bag of certificate subject fields, key size, signature algorithm and lifetime that the
 * OpenSSL configuration writer reads.
 */
namespace RAM.CertificateUitility
{
    public class SSLCertificateProperties
    {
        public string Country { get; set; } //required
        /// <summary>
        /// The default builder sets this to Years × 365; the configuration writer derives days from
        /// Years instead.
        /// </summary>
        public uint ExpirationDays{ get; set; } //required
        public ushort KeySize { get; set; } //required
        public string Locality { get; set; } //required
        public string Organization { get; set; } //required
        public string OrganizationUnit { get; set; } //required
        public string SignatureAlgorithm { get; set; } //required
        public string State { get; set; } //required
        public ushort Years { get; set; } //required
        public string Subject { get; set; } //required
    }
}
