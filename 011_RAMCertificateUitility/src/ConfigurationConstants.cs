/*
 * Supplies the fixed file names, relative paths, search patterns and store name the certificate
 * tool uses, and reads the certificate subject, key size, signature algorithm and validity period
 * from the application's appSettings section. The fixed values are held in static fields and
 * returned as they are. The configured values are looked up through
 * ConfigurationSettings.AppSettings each time their property is read. The two numeric settings are
 * parsed as ushort, so a bad entry fails when its property is read, not at startup.
 */
using System.Configuration;

namespace RAM.CertificateUitility
{
    public class ConfigurationConstants
    {
        /// <summary>
        /// Keys looked up in appSettings by the configured-value properties below; renaming one
        /// changes which entry is read.
        /// </summary>
        private static string _organizationUnitKeyName = "OrganizationUnit";
        private static string _localityKeyName = "Locality";
        private static string _stateKeyName = "State";
        private static string _countryKeyName = "Country";
        private static string _organizationKeyName = "Organization";
        private static string _certificateValidityInYearsKeyName = "CertificateValidityInYears";
        private static string _keySizeKeyName = "KeySize";
        private static string _signatureAlgorithmKeyName = "SignatureAlgorithm";

        private static string _privateKeyFileName = "privkey.pem";
        private static string _certificateSigningRequestFileName = "req.pem";
        private static string _certificateSigningRequestConfigurationFileName = "selfCSR.cnf";
        private static string _certificateConfigurationFileName = "cert.cnf";

        /// <summary>
        /// Both CA paths are relative, use backslash separators and begin with the same "ca" folder
        /// that _CADirectoryName names.
        /// </summary>
        private static string _CADirectoryName = "ca";
        /// <summary>
        /// Matches the name of the Windows trusted root certification authorities store.
        /// </summary>
        private static string _certificateStoreName = "Root";
        private static string _CAPrivateKeyPath = @"ca\private\cakey.pem";
        private static string _CACertificatePath = @"ca\cacert.pem";
        private static string _PFXFileName = "SSLCertificate.p12";

        /// <summary>
        /// Held with a leading asterisk, so these suit file search patterns rather than being
        /// appended to a file name.
        /// </summary>
        private static string _extensionForPFXCertificateFile = "*.p12";
        private static string _extensionForConfigurationFiles = "*.cnf";
        public static string ExtensionForPFXCertificates
        {
            get { return _extensionForPFXCertificateFile; }
        }

        public static string ExtensionForConfigurationFiles
        {
            get { return _extensionForConfigurationFiles; }
        }

        public static string PrivateKeyFileName
        {
            get { return _privateKeyFileName; }
        }

        public static string CertificateSigningRequestFileName
        {
            get { return _certificateSigningRequestFileName; }
        }

        public static string CertificateSigningRequestConfigurationFileName
        {
            get { return _certificateSigningRequestConfigurationFileName; }
        }

        public static string CertificateConfigurationFileName
        {
            get { return _certificateConfigurationFileName; }
        }
        public static string CADirectoryName
        {
            get { return _CADirectoryName; } 
        }

        public static string CertificateStoreName
        {
            get { return _certificateStoreName; }
            
        }

        public static string CAPrivateKeyPath
        {
            get { return _CAPrivateKeyPath;}
        }

        public static string CACertificatePath
        {
            get { return _CACertificatePath; }
        }

        public static string PFXFileName
        {
            get { return _PFXFileName; }
        }

        public static string SignatureAlgorithm
        {
            // The NameValueCollection indexer gives null when the key is absent, and the string
            // properties pass that null on unchecked.
            get { return System.Configuration.ConfigurationSettings.AppSettings[_signatureAlgorithmKeyName]; }
        }

        public static ushort KeySize
        {
            // ushort.Parse turns "2048" into 2048; a missing key (null) throws
            // ArgumentNullException, text such as "abc" throws FormatException, and "70000" throws
            // OverflowException because ushort stops at 65535.
            get { return ushort.Parse(System.Configuration.ConfigurationSettings.AppSettings[_keySizeKeyName]); }
        }

        public static ushort CertificateValidityInYears
        {
            // Parsed the same way as KeySize, so "5" gives 5 and the same exceptions apply.
            get { return ushort.Parse(System.Configuration.ConfigurationSettings.AppSettings[_certificateValidityInYearsKeyName]); }
        }

        public static string Organization
        {
            get { return System.Configuration.ConfigurationSettings.AppSettings[_organizationKeyName]; }
        }

        public static string Country
        {
            get { return System.Configuration.ConfigurationSettings.AppSettings[_countryKeyName]; }
        }


        public static string State
        {
            get { return System.Configuration.ConfigurationSettings.AppSettings[_stateKeyName]; }
            
        }

        public static string Locality
        {
            get { return System.Configuration.ConfigurationSettings.AppSettings[_localityKeyName]; }
        }

        public static string OrganizationUnit
        {
            get { return System.Configuration.ConfigurationSettings.AppSettings[_organizationUnitKeyName]; }
        }
    }
}
