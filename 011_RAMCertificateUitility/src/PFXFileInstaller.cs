/*
 * Loads a PKCS#12 (PFX) file into an X509Certificate2 and adds it to a machine certificate store.
 * By default this is the LocalMachine Root store, with the private key persisted in the machine
 * key set. When OverwriteExistingCertificate is true, the first store certificate with the same
 * subject and issuer is removed first, and its private key container is deleted if it has one.
 * Callers set the properties before calling Install, and Compare and Validate are virtual so
 * subclasses can change how certificates are matched and how inputs are checked.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using Alvovio.CSM.Certificates;
using Alvovio.CSM.Reusables.Validation;

//external dependencies
using Alvovio.Logging;

namespace RAM.CertificateUitility
{
    public class PFXFileInstaller
    {
        /// <summary>
        /// StoreName is kept as a string, so "Root" here can be replaced by any store name.
        /// MachineKeySet with PersistKeySet keeps the imported private key in the machine key store
        /// after the process exits, and Exportable allows the key to be exported again.
        /// </summary>
        public PFXFileInstaller()
        {
            StoreLocation = StoreLocation.LocalMachine;
            StoreName = System.Security.Cryptography.X509Certificates.StoreName.Root.ToString();
            X509KeyStorageFlags = X509KeyStorageFlags.MachineKeySet |
                                    X509KeyStorageFlags.Exportable |
                                    X509KeyStorageFlags.PersistKeySet;
        }
        
        /// <summary>
        /// Validate throws before the file is read or the store is opened. Opening LocalMachine
        /// stores ReadWrite needs write rights to the machine store.
        /// </summary>
        public void Install(string PFXFileName, string PFXFilePassword)
        {
            Logger.Instance.Verbose("Attempting to install the p12 file. Validating the arguments received");
            Validate(PFXFileName, PFXFilePassword);
            Logger.Instance.Verbose("Sucessfully validated the arguments for p12 file install");
            X509Certificate2 certificateToInstall = new X509Certificate2(PFXFileName,
                                            PFXFilePassword,
                                            X509KeyStorageFlags);

            X509Store store = new X509Store(StoreName,
                                            StoreLocation);
                                       
            store.Open(OpenFlags.ReadWrite);
            // The old matching certificate is removed before Add, while the new certificate (which
            // has the same subject and issuer) is not yet in the store to be matched instead.
            SearchAndProcessSimilarCertificatesInStore(store, certificateToInstall);
            store.Add(certificateToInstall);
            store.Close();
            Logger.Instance.Verbose("Sucessfully added the certificate to certificate store");
        }

        public X509KeyStorageFlags X509KeyStorageFlags { get; set;}

        public StoreLocation StoreLocation { get; set; }

        public string StoreName { get; set; }

        /// <summary>
        /// Defaults to false, so an installer left unconfigured removes nothing and only adds.
        /// </summary>
        public bool OverwriteExistingCertificate { get; set; }

        #region protected methods
        /// <summary>
        /// Two certificates count as similar when both the subject distinguished name and the
        /// issuer strings are equal by case-sensitive ordinal comparison. Keys, serial numbers and
        /// validity dates are ignored, so two self-signed certificates for the same host name
        /// match.
        /// </summary>
        protected virtual bool Compare(X509Certificate2 certificateToInstall, 
                                        X509Certificate2 certificateInstalledInStore)
        {
            bool certificatesAreSimilar = false;
            if (certificateInstalledInStore.SubjectName.Name.Equals(certificateToInstall.SubjectName.Name) &&
                certificateInstalledInStore.Issuer.Equals(certificateToInstall.Issuer))
            {
                certificatesAreSimilar = true;
            }
            return certificatesAreSimilar;
        }
        
        /// <summary>
        /// Throws FileNotFoundException when the path does not exist, so the X509Certificate2
        /// constructor is never reached with a missing file.
        /// </summary>
        protected virtual void Validate(string PFXFileName, string PFXFilePassword)
        {
            ArgumentValidator.NotNullOrEmpty("PFXFileName", PFXFileName);
            ArgumentValidator.NotNullOrEmpty("PFXFilePassword", PFXFilePassword);
            if(!File.Exists(PFXFileName))
            {
                throw new System.IO.FileNotFoundException(string.Format("The PFXFile {0} does not exist", PFXFileName));
            }
        }
        #endregion        
        
        #region private methods
        /// <summary>
        /// Returns only the first match in store enumeration order; existingCertificate stays null
        /// when the result is false.
        /// </summary>
        private bool DoesSimilarCertificateExists(X509Store store, X509Certificate2 certificateToInstall, out X509Certificate2 existingCertificate)
        {
            var result = false;
            existingCertificate = null;
            foreach (X509Certificate2 existingCertificateInStore in store.Certificates)
            {
                if ( Compare( certificateToInstall,
                                existingCertificateInStore))
                {
                    existingCertificate = existingCertificateInStore;
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes at most one certificate per install, even if several match. Its private key
        /// container is deleted only when the removed certificate had a private key, using that
        /// certificate's handle.
        /// </summary>
        private void SearchAndProcessSimilarCertificatesInStore(X509Store store, X509Certificate2 certificateToInstall)
        {           
            if(!OverwriteExistingCertificate)
            {
                return;
            }
            X509Certificate2 existingCertificateInStore = null;
            
            var doesSimilarCertificateExists = DoesSimilarCertificateExists( store, 
                                                                        certificateToInstall,
                                                                        out existingCertificateInStore);
            
            if(!doesSimilarCertificateExists)
            {
                return;
            }
            
            Logger.Instance.Verbose("Found a certificate which is similar to the certifciate being installed. Attempting to remove the existing certificate");
            store.Remove(existingCertificateInStore);
            Logger.Instance.Verbose("Removed the existing certificate");
            //if there is a private key, then delete it.
            if(!existingCertificateInStore.HasPrivateKey)
            {
                return;
            }
            Alvovio.CSM.Certificates.CertificateOperations.DeletePrivateKeyContainer(existingCertificateInStore.Handle, false);
        }
        #endregion
    }
}
