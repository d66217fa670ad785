/*
 * Configures HTTPS on a local port with a freshly generated self-signed certificate and can remove
 * that configuration again. Install validates the inputs and refuses a port that already has a
 * binding. It then has SSLCertificateLibraryWrapper write a PFX file, imports it into the machine
 * store through PFXFileInstaller, and registers its SHA-1 hash for the port through
 * SSLRegistrationHelper. Finally it deletes the working files. Removal reads the store name and
 * hash from the existing binding, deletes the binding, then deletes the certificate by thumbprint.
 * Everything is static, and temporary files live in the current working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using Alvovio.CSM.Certificates;

using Alvovio.CSM.ManagementServices.LocalInstall;
using Alvovio.CSM.ManagementServices.LocalInstall.Exceptions;

using Alvovio.CSM.Reusables.Converters;
using Alvovio.CSM.Reusables.Validation;

//referenced dll's
using Alvovio.Logging;

namespace RAM.CertificateUitility
{
    public class SSLCertificateConfiguration
    {
        /// <summary>
        /// Uses the built-in certificate defaults and the store named by
        /// ConfigurationConstants.CertificateStoreName.
        /// </summary>
        public static void AddSSLConfiguration(string passwordForProtectingPrivateKey, 
                                                ushort SSLPortNumber,
                                                bool overwriteExistingCertificate)
        {
            SSLCertificateProperties SSLCertificateProperties = GetDefaultValuesForSSLCertificate();
            CreateAndConfigureSSLCertificateInternal(passwordForProtectingPrivateKey,
                                                        SSLPortNumber,
                                                        ConfigurationConstants.CertificateStoreName,
                                                        overwriteExistingCertificate,
                                                        SSLCertificateProperties);
        }

        /// <summary>
        /// Returns 1 when the port has no binding, so nothing is removed. Otherwise it returns
        /// DeleteSSLCertificate's result: 0 when the certificate was found and removed, 1 when it
        /// was not in the store.
        /// </summary>
        public static ushort RemoveSSLConfiguration(ushort SSLPortNumber)
        {
            string certificateStoreName = String.Empty;
            byte[] certificateHash = null;
            bool result = SSLRegistrationHelper.QuerySSLConfiguration(SSLPortNumber, ref certificateStoreName, ref certificateHash);
            ushort errorCode = 0;
            if (!result)
            {
                //fpr SSL not configuration, return success. 
                //we call this method as part of uninstall
                //so no need to print errors
                errorCode = 1;
                return errorCode;
            }
            // The store name and hash were captured by the query above, so the certificate can
            // still be found after this call deletes the binding that held them.
            Alvovio.CSM.ManagementServices.LocalInstall.SSLRegistrationHelper.RemoveSSLRegistration(Alvovio.CSM.ManagementServices.LocalInstall.SSLRegistrationHelper.LocalHostAddress, SSLPortNumber);
            errorCode = DeleteSSLCertificate(certificateStoreName, certificateHash);
            return errorCode;
        }

        /// <summary>
        /// Removes the first store certificate whose thumbprint matches the hash and returns 0, or
        /// returns 1 when none matches.
        /// </summary>
        private static ushort DeleteSSLCertificate(string certificateStoreName, byte[] certificateHash)
        {
            X509Store certificateStore = new X509Store(certificateStoreName, StoreLocation.LocalMachine);
            certificateStore.Open(OpenFlags.ReadWrite);
            
            // FindByThumbprint takes the thumbprint as hex text, so the raw hash bytes are
            // converted first.
            string certificateThumbprint = Converter.ToHexString(certificateHash);
            // Passing false lets the search also match expired or untrusted certificates; a
            // self-signed certificate would otherwise fail validity checks.
            bool onlyValidCertificates = false;
            ushort errorCode = 0;

            X509Certificate2Collection certificatesToRemove =  certificateStore.Certificates
                                                               .Find(X509FindType.FindByThumbprint, certificateThumbprint,
                                                               onlyValidCertificates);
            if (certificatesToRemove.Count == 0)
            {
                //unable to delete as the certificate does not exist in the certificate store
                errorCode = 1;
            }
            else
            {
                certificateStore.Remove(certificatesToRemove[0]);
                certificateStore.Close();
                errorCode = 0;
            }
            return errorCode;
        }
        
        /// <summary>
        /// Same as the other overload but uses caller-supplied certificate properties instead of
        /// the defaults.
        /// </summary>
        public static void AddSSLConfiguration(string passwordForProtectingPrivateKey, 
                                                ushort SSLPortNumber,
                                                bool overwriteExistingCertificate,
                                                SSLCertificateProperties SSLCertificateProperties)
        {
            CreateAndConfigureSSLCertificateInternal(passwordForProtectingPrivateKey,
                                                     SSLPortNumber,
                                                     ConfigurationConstants.CertificateStoreName,
                                                     overwriteExistingCertificate,
                                                     SSLCertificateProperties);
        }

        /// <summary>
        /// The order matters. Validation and the port check throw before any file or store change
        /// happens. The PFX file must exist before it is installed and before it is read again for
        /// binding, and cleanup comes last because BindSSLCertificateToPort still reads that file.
        /// An exception at any step skips every later step, including cleanup.
        /// </summary>
        private static void CreateAndConfigureSSLCertificateInternal(string passwordForProtectingPrivateKey,
                                                                            ushort SSLPortNumber,
                                                                            string storeName,
                                                                            bool overwriteExistingCertificate,
                                                                            SSLCertificateProperties SSLCertificateProperties)
        {
            ValidateArguments(passwordForProtectingPrivateKey, 
                                SSLPortNumber,
                                storeName,
                                overwriteExistingCertificate);

            //make sure the install can succeed.
            CheckInstallPrequisites(SSLPortNumber);

            string certificateFileName = null;
            CreateSSLCertificate(SSLCertificateProperties, passwordForProtectingPrivateKey, out certificateFileName);

            InstallPFXCertificate(certificateFileName, passwordForProtectingPrivateKey, storeName, overwriteExistingCertificate);

            BindSSLCertificateToPort(certificateFileName, passwordForProtectingPrivateKey, SSLPortNumber, storeName);

            CleanUpTemporaryFiles();
        }

        /// <summary>
        /// Deletes the CA directory tree, then every file in the current working directory matching
        /// the PFX and configuration-file patterns, including matching files this run did not
        /// create. Directory.Delete throws if the CA directory is missing.
        /// </summary>
        private static void CleanUpTemporaryFiles()
        {
            bool recursiveDelete = true;
            Logger.Instance.Verbose("Cleaning temporary files");
            Directory.Delete(ConfigurationConstants.CADirectoryName, recursiveDelete);
            string[] fileNames = Directory.GetFiles(System.Environment.CurrentDirectory, ConfigurationConstants.ExtensionForPFXCertificates);
            foreach(string fileName in fileNames)
            {
                File.Delete(fileName);
            }

            string[] configFiles = Directory.GetFiles(System.Environment.CurrentDirectory, ConfigurationConstants.ExtensionForConfigurationFiles);
            foreach(string fileName in configFiles)
            {
                File.Delete(fileName);
            }
            Logger.Instance.Verbose("Cleared temporary files");
        }

        /// <summary>
        /// Throws SSLPortAlreadyBoundException when a binding for the port already exists and
        /// returns normally otherwise. The prerequisite command calls it directly, and install
        /// calls it before creating anything.
        /// </summary>
        public static void CheckInstallPrequisites(ushort SSLPortNumber)
        {
            string certificateStoreName = string.Empty;
            byte[] certificateHash = null;
            bool querySSLConfigurationResult = false;
            Logger.Instance.Verbose(String.Format("Attempting the query SSL Configuration for the port number {0}", SSLPortNumber));
            querySSLConfigurationResult = SSLRegistrationHelper.QuerySSLConfiguration(SSLPortNumber,
                                                                                        ref certificateStoreName,
                                                                                        ref certificateHash);
            //we have configured for ssl, return.
            if (querySSLConfigurationResult)
            {
                Logger.Instance.Error(String.Format("The SSL Port {0} is already bound", SSLPortNumber));
                //Port is already being used by some other certificate
                throw new SSLPortAlreadyBoundException(String.Format(LocalizableResources.SSLPortAlreadyBoundExceptionMesage, SSLPortNumber));
            }
            Logger.Instance.Verbose("The pre requisite check is sucessful");
        }

        /// <summary>
        /// Checks only the password and store name strings.
        /// </summary>
        private static void ValidateArguments(string passwordForProtectingPrivateKey,
                                              ushort SSLPortNumber, 
                                              string certificateStoreName,
                                              bool overwriteExistingCertificate)
        {
            Logger.Instance.Verbose("Attempting to validate the arguments");
            ArgumentValidator.NotNullOrEmpty("certificatePassword", passwordForProtectingPrivateKey);
            ArgumentValidator.NotNullOrEmpty("certificateStoreName", certificateStoreName);
            
            Logger.Instance.Verbose("Sucessfully validated the arguments");
        }
        
        /// <summary>
        /// The installer keeps its LocalMachine location and storage flags; only the store name,
        /// which defaults to Root, and the overwrite flag are changed.
        /// </summary>
        private static void InstallPFXCertificate(string certificateFileName,
                                                    string passwordForProtectingPrivateKey,
                                                    string storeName,
                                                    bool overwriteExistingCertificate)
        {
            //Create the installer. no need to pass store location as it is local machine
          
            PFXFileInstaller installer = new PFXFileInstaller();
            installer.OverwriteExistingCertificate = overwriteExistingCertificate;
            installer.StoreName = storeName;
            
            installer.Install(certificateFileName, passwordForProtectingPrivateKey);
        }

        /// <summary>
        /// The PFX file is loaded again only to read its SHA-1 hash (GetCertHash). It is the same
        /// certificate just added to the store, so the hash identifies that store entry in the
        /// binding.
        /// </summary>
        private static void BindSSLCertificateToPort(string certificateFileName,
                                                     string certificatePassword,
                                                     ushort SSLPortNumber,
                                                     string storeName)
        {
            X509Certificate2 certificate = new X509Certificate2(certificateFileName, certificatePassword);
            byte[] thumbprint = certificate.GetCertHash();

            Logger.Instance.Verbose(String.Format("Attempting to bind to SSL port = {0}", SSLPortNumber));
            Alvovio.CSM.ManagementServices.LocalInstall.SSLRegistrationHelper.AddSSLRegistration(
                                   Alvovio.CSM.ManagementServices.LocalInstall.SSLRegistrationHelper.LocalHostAddress,
                                   SSLPortNumber,
                                   storeName,
                                   thumbprint);

            Logger.Instance.Verbose(String.Format("Sucessfully bound the certificate to port {0}", SSLPortNumber));
        }

        /// <summary>
        /// The wrapper writes the PFX into the current directory and returns its full path.
        /// </summary>
        private static void CreateSSLCertificate(SSLCertificateProperties SSLCertificateProperties, string certificatePassword, out string certificateFilePath)
        {
            SSLCertificateLibraryWrapper.CreateSelfSignedCertificate(SSLCertificateProperties, certificatePassword, out certificateFilePath);
        }

        /// <summary>
        /// Builds the default properties from ConfigurationConstants, with the subject set to this
        /// machine's DNS host name.
        /// </summary>
        private static SSLCertificateProperties GetDefaultValuesForSSLCertificate()
        {
            SSLCertificateProperties SSLCertificateProperties = new SSLCertificateProperties();
            SSLCertificateProperties.Country = ConfigurationConstants.Country;
            SSLCertificateProperties.State = ConfigurationConstants.State;
            // Counts 365 days per year with no leap days; for example, 2 years gives 730.
            SSLCertificateProperties.ExpirationDays = ConfigurationConstants.CertificateValidityInYears * 365u;
            SSLCertificateProperties.KeySize = ConfigurationConstants.KeySize;
            SSLCertificateProperties.Locality = ConfigurationConstants.Locality;
            SSLCertificateProperties.Organization = ConfigurationConstants.Organization;
            SSLCertificateProperties.OrganizationUnit = ConfigurationConstants.OrganizationUnit;
            SSLCertificateProperties.SignatureAlgorithm = ConfigurationConstants.SignatureAlgorithm;
            SSLCertificateProperties.Subject = System.Net.Dns.GetHostName();
            SSLCertificateProperties.Years = ConfigurationConstants.CertificateValidityInYears;
            return SSLCertificateProperties;
        }
    }
}
