/*
 * Implements the install command. It fills in defaults (a random password and overwrite = true),
 * then lets the arguments args[1] port, optional args[2] password and optional args[3] overwrite
 * flag replace them. It then calls SSLCertificateConfiguration.AddSSLConfiguration to create,
 * store and bind a self-signed certificate. Exceptions become exit codes: 3 for bad arguments, 2
 * when the port is already bound, 1 for any other failure. The three fields are shared between the
 * default, parse and install steps, so Process must run them in that order.
 */
using System;
using System.Security.Cryptography;

using Alvovio.CSM.ManagementServices.LocalInstall.Exceptions;
using Alvovio.CSM.Reusables.Validation;

namespace RAM.CertificateUitility
{
    public class InstallSSLCertificateCommandProcessor
    {
        /// <summary>
        /// Holds either the generated default or args[2] when it is supplied; the same value
        /// protects the private key and the PFX file.
        /// </summary>
        private string _password;
        private ushort _SSLPortNumber;
        private bool _overwriteExistingCertificates;

        /// <summary>
        /// Needs at least two elements. Optional values are read from index 2 and 3, and anything
        /// past index 3 is ignored.
        /// </summary>
        public void Parse(string[] installSSLCertificateCommandArguments)
        {
            int indexOfSSLPort = 1;
            int commandLineArgumentLength = 2;
            string argument_format = "args[0] = 0, args[1] = SSLPort, args[2] = passwordUsedForProtectingPrivateKeys args[3] = overwriteExistingCertificate";
            Logger.Instance.Verbose("Received install command");

            if (installSSLCertificateCommandArguments.Length < commandLineArgumentLength)
            {
                Logger.Instance.Verbose(String.Format("The format of the order in which the arguments are received are invalid, " + 
                                                      "please send the arguments in the following format {0}", argument_format));
                throw new ArgumentOutOfRangeException(String.Format("The number of arguments is invalid. The argument format is {0}", argument_format));
            }

            ArgumentValidator.NotNullOrEmpty("SSLPort", installSSLCertificateCommandArguments[indexOfSSLPort]);
            // A non-numeric port throws FormatException and returns 3. A value above 65535 throws
            // OverflowException, which falls through to the catch-all and returns 1.
            _SSLPortNumber = ushort.Parse(installSSLCertificateCommandArguments[indexOfSSLPort]);

            ParseOptionalParameters(installSSLCertificateCommandArguments);

            Logger.Instance.Verbose(String.Format("Sucessfully parsed the arguments for install command. " +
                                                  "SSLPortNumber = {0}, OverwriteExisting = {1}",
                                                    this._SSLPortNumber,
                                                    this._overwriteExistingCertificates));
        }

        private void ParseOptionalParameters(string[] installSSLCertificateCommandArguments)
        {
            int indexOfPassword = 2;
            int indexOfOverwriteExistingCertificate = 3;

            // Length greater than 2 means args[2] exists. An explicitly supplied password replaces
            // the generated one.
            if (installSSLCertificateCommandArguments.Length > indexOfPassword)
            {
                _password = installSSLCertificateCommandArguments[indexOfPassword];
            }

            if (installSSLCertificateCommandArguments.Length > indexOfOverwriteExistingCertificate)
            {
                // bool.Parse accepts "true" or "false" in any case. A value such as "yes" throws
                // FormatException, which Process maps to 3.
                _overwriteExistingCertificates = bool.Parse(installSSLCertificateCommandArguments[indexOfOverwriteExistingCertificate]);
            }

        }

        public int Process(string[] installSSLCertificateCommandArguments)
        {
            try
            {
                // Defaults must be set before Parse, because Parse only overwrites the values
                // whose arguments are present; the reverse order would discard the supplied
                // values.
                this.GenerateDefaultValuesForOptionalParameters();
                this.Parse(installSSLCertificateCommandArguments);
                SSLCertificateConfiguration.AddSSLConfiguration(_password, _SSLPortNumber, _overwriteExistingCertificates);
            }
            
            catch (ArgumentException ex)
            {
                Logger.Instance.Error(ex);
                return 3;
            }
            catch (FormatException ex)
            {
                Logger.Instance.Error(ex);
                return 3;
            }
            catch (HttpStackInitializationException ex)
            {
                Logger.Instance.Error(ex);
                return 1;
            }
            catch (SSLConfigurationQueryException ex)
            {
                Logger.Instance.Error(ex);
                return 1;
            }
            catch (SSLPortAlreadyBoundException ex)
            {
                // This catch must come before the SSLCertificateConfigurationException catch
                // because the type derives from it. C# rejects the base-first order, and the base
                // catch would return 1 instead of 2.
                Logger.Instance.Error(ex);
                return 2;
            }
            catch (SSLCertificateConfigurationException ex)
            {
                Logger.Instance.Error(ex);
                return 1;
            }
            catch(Exception ex)
            {
                // Catches anything not matched above, including OverflowException from an
                // out-of-range port.
                Logger.Instance.Error("An internal error occured while attempting to configure SSL on this machine");
                Logger.Instance.Error(ex);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Eight random bytes are read as one UInt64 and written in decimal, giving a 1–20 digit
        /// password; for example, eight 0xFF bytes give "18446744073709551615".
        /// </summary>
        private void GenerateDefaultValuesForOptionalParameters()
        {
            byte[] randomBytes = new byte[8];
            using (RNGCryptoServiceProvider randomNumberGenerator = new RNGCryptoServiceProvider())
            {
                randomNumberGenerator.GetBytes(randomBytes);
            }
            _password = BitConverter.ToUInt64(randomBytes, 0).ToString();
            // Without args[3], any similar certificate already in the store is replaced.
            _overwriteExistingCertificates = true;
        }
    }
}
