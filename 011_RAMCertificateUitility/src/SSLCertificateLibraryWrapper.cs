/*
 * Generates a self-signed certificate with CertificateLibrary, which its log messages call the
 * OpenSSL library, and exports it as a password-protected PFX file. First it writes two
 * configuration files, one in CSR format and one in CERT format, from SSLCertificateProperties.
 * Then it initialises the library, creates a signing request with a new private key, self-signs a
 * certificate from it, and exports certificate and key to PKCS#12. Each library call is treated as
 * successful only when it returns 1; anything else is logged and thrown as
 * SSLCertificateConfigurationException. All files go under Environment.CurrentDirectory, so the
 * working directory must be writable and must not change before SSLCertificateConfiguration cleans
 * them up.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using Alvovio.CSM.Certificates;


using Alvovio.CSM.ManagementServices.LocalInstall;

using Alvovio.CSM.Reusables.Converters;
using Alvovio.CSM.Reusables.Validation;

//referenced libraries
using Alvovio.Logging;

namespace RAM.CertificateUitility
{
    internal static class SSLCertificateLibraryWrapper
    {
        /// <summary>
        /// The configuration files must be written first because the request and certificate steps
        /// read them by name.
        /// </summary>
        public static void CreateSelfSignedCertificate(SSLCertificateProperties SSLCertificateProperties, string passwordForProtectingPrivateKey, out string certificateFilePath)
        {
            //step 1: Create the configuration file for passing on to the openssl library
            string requestConfigurationFileName = String.Empty;
            string certificateConfigurationFileName = String.Empty;
            WriteToConfigurationFile(SSLCertificateProperties,
                            out requestConfigurationFileName,
                            out certificateConfigurationFileName);
            
            //step 2: Create the self signed certificate
            CreateSelfSignedCertificate(SSLCertificateProperties,requestConfigurationFileName, 
                                            certificateConfigurationFileName, 
                                            passwordForProtectingPrivateKey, 
                                            out certificateFilePath);
        }

        /// <summary>
        /// The certificate and private key paths passed to the PKCS#12 export are fixed constants,
        /// not values returned by the earlier calls.
        /// </summary>
        private static void CreateSelfSignedCertificate(
                                            SSLCertificateProperties SSLCertificateProperties,
                                            string requestConfigurationFileName,
                                            string certificateConfigurationFileName,
                                            string passwordForProtectingPrivateKey,
                                            out string PFXCertificateFilePath)
        {
            //create request and self sign the certificate
            String keyPassword = passwordForProtectingPrivateKey;
            // Not used, since we create the key. 
            // We set CAKeyFile to be an empty string which 
            // causes the library code to create the key in-situ (from the file PrivateKeyFileName)
            String inputKeyFile = String.Empty; 
            
            // Not used, since we create the key. 
            // We set CAKeyFile to be an empty string which 
            // causes the library code to create the key in-situ (from the file PrivateKeyFileName)
            string keyFilePassword = String.Empty;

            Logger.Instance.Verbose("Attempting to initialize the OpneSSL library");
            // Runs before any other library call, once per certificate created.
            CertificateLibrary.Initialize(0);
            Logger.Instance.Verbose("Sucessfully initilialized the OpenSSL Library");

            //create the certificate signing request and the private key
            Logger.Instance.Verbose("Attempting to create a certificate signing request");
            // The request configuration names the private key and request file paths, so this call
            // produces both files there.
            int requestCreationOperationStatus = CertificateLibrary.NewRequest(requestConfigurationFileName,
                                                                              inputKeyFile,
                                                                              keyFilePassword,
                                                                              keyPassword,
                                                                              SSLCertificateProperties.SignatureAlgorithm);
            if (1 != requestCreationOperationStatus)
            {
                Logger.Instance.Error(String.Format("Error occured while attempting to create a certificate signing request. The error code returned was {0}", requestCreationOperationStatus));
                throw new SSLCertificateConfigurationException("Internal error occured while creating the certificate. Please refer to log files for more details");
            }
            Logger.Instance.Verbose("Sucessfully created a certificate signing request");
            /* Now do the create certificate  */
            Logger.Instance.Verbose("Attempting to create a self signed certificate");
            // Together with inputKeyFile and keyFilePassword, these empty strings mean no existing
            // key, request or issuing certificate is supplied.
            String CSRinFile = String.Empty; /* Not used, we derive it from the configuration file*/
            String inCertFile = String.Empty; /* Not used, no root certificate. Self signed is what is being requested for */
            bool createExtensionForSelfSignedCertificate = true;
            int certificateCreationOperationStatus = CertificateLibrary.CreateCertificate(
                                                        certificateConfigurationFileName,
                                                        keyFilePassword,
                                                        inputKeyFile,
                                                        inCertFile,
                                                        CSRinFile,
                                                        createExtensionForSelfSignedCertificate,
                                                        keyPassword,
                                                        SSLCertificateProperties.SignatureAlgorithm);
            
            if (1 != certificateCreationOperationStatus)
            {
                Logger.Instance.Error(String.Format("Error occured while attempting to create a certificate request. The error code returned was {0}", certificateCreationOperationStatus));
                throw new SSLCertificateConfigurationException("Internal error occured while creating the certificate. Please refer to log files for more details");
            }
            // Set only after both creation steps succeed; the same path is later installed, bound
            // and then deleted by cleanup.
            PFXCertificateFilePath = Path.Combine(Environment.CurrentDirectory, ConfigurationConstants.PFXFileName);              

            /*Prepare to store the certificates in the certificate store */
            Logger.Instance.Verbose("Attempting to create a p12 file");
            // Reads the certificate and private key from ConfigurationConstants.CACertificatePath
            // and CAPrivateKeyPath, decrypts the key with keyPassword, and writes the PFX
            // protected by passwordForProtectingPrivateKey (the same value here).
            int p12FileCreationOperationStatus = CertificateLibrary.ExportToPKCS12File(
                                                        ConfigurationConstants.CACertificatePath,
                                                        ConfigurationConstants.CAPrivateKeyPath,
                                                        PFXCertificateFilePath,
                                                        keyPassword,
                                                        passwordForProtectingPrivateKey);
            
            if (1 != p12FileCreationOperationStatus)
            {
                Logger.Instance.Error(String.Format("Error occured while trying to export the certificate to pfx format. The error code is {0}", p12FileCreationOperationStatus));
                throw new SSLCertificateConfigurationException("Internal error occured while creating the certificate. Please refer to log files for more details");
            }
            Logger.Instance.Verbose("Sucessfully created a p12 file");
        }

        private static void WriteToConfigurationFile(
                                                SSLCertificateProperties SSLCertificateProperties,
                                                out string requestConfigurationFileName,
                                                out string certificateConfigurationFileName)
        {
            // Both file names are absolute paths under the current directory.
            certificateConfigurationFileName = Path.Combine(Environment.CurrentDirectory, ConfigurationConstants.CertificateConfigurationFileName);
            requestConfigurationFileName = Path.Combine(Environment.CurrentDirectory, ConfigurationConstants.CertificateSigningRequestConfigurationFileName);
            
            OpenSSLConfig certificateSigningRequestConfigFile = Convert(SSLCertificateProperties,
                                                                requestConfigurationFileName,
                                                                ConfigFormat.CSR, 
                                                                Environment.CurrentDirectory);

            OpenSSLConfig certificateConfigFile = Convert(SSLCertificateProperties,
                                                            certificateConfigurationFileName,
                                                            ConfigFormat.CERT,
                                                            Environment.CurrentDirectory);

            // Both files are written before any library call reads them.
            certificateSigningRequestConfigFile.writeConfigFile();
            certificateConfigFile.writeConfigFile();
        }

        /// <summary>
        /// Maps the properties onto one OpenSSL configuration object. Text fields are copied as-is,
        /// and the three file-system paths have their backslashes doubled (C:\work\ca becomes
        /// C:\\work\\ca) so each survives as a literal backslash in the written file.
        /// </summary>
        private static OpenSSLConfig Convert(SSLCertificateProperties SSLCertificateProperties, 
                                             string configurationFileName,
                                             ConfigFormat configurationFormat,
                                             string workingDirectory)
        {
             // configurationFileName already arrives rooted, and Path.Combine returns a rooted
             // second argument unchanged, so the directory is not added twice.
             OpenSSLConfig configurationFile = new OpenSSLConfig(Path.Combine(workingDirectory, configurationFileName),
                            configurationFormat);
            
            // This is the same directory that SSLCertificateConfiguration deletes recursively
            // during cleanup.
            configurationFile.caDirectory = Path.Combine(workingDirectory, ConfigurationConstants.CADirectoryName).Replace("\\", "\\\\");
            configurationFile.commonName = SSLCertificateProperties.Subject;
            configurationFile.country = SSLCertificateProperties.Country;
            // The lifetime written to the file comes from Years through DaysFromYearsNow, not from
            // the ExpirationDays property.
            long daysTillExpire = CertificateOperations.DaysFromYearsNow(SSLCertificateProperties.Years);
            configurationFile.daysTillExpire = daysTillExpire.ToString();
            configurationFile.keySize = SSLCertificateProperties.KeySize.ToString();
            configurationFile.locality = SSLCertificateProperties.Locality;
            configurationFile.organization = SSLCertificateProperties.Organization;
            configurationFile.orgUnit = SSLCertificateProperties.OrganizationUnit;
            configurationFile.privateKeyFile = Path.Combine(workingDirectory, ConfigurationConstants.PrivateKeyFileName).Replace("\\", "\\\\");
            configurationFile.requestFile = Path.Combine(workingDirectory, ConfigurationConstants.CertificateSigningRequestFileName).Replace("\\", "\\\\");
            configurationFile.state = SSLCertificateProperties.State;
            configurationFile.yearsToRenew = SSLCertificateProperties.Years.ToString();

            return configurationFile;
        }
    }
}
