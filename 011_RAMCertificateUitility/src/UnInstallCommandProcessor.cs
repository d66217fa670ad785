/*
 * Runs the uninstall command by parsing the SSL port from the arguments, removing the SSL
 * configuration for that port and reporting the outcome as an ErrorCodes value cast to Int32.
 * Parsing stores the port in a field that the removal call then reads, so parsing must come first.
 * Argument exceptions map to INVALID_ARGUMENTS, and any other exception is logged and maps to
 * INTERNAL_ERROR.
 */
using System;
using Alvovio.CSM.Reusables;
using Alvovio.CSM.Reusables.Validation;

namespace RAM.CertificateUitility
{
    public class UnInstallCommandProcessor
    {
        private UInt16 _SSLPortNumber;
        public Int32 Process(string[] commandLineArgumentsForUnInstall)
        {
            Int32 status = (Int32)ErrorCodes.SUCCESS;
            try
            {
                ParseUnInstallSSLCertificateArguments(commandLineArgumentsForUnInstall);
                SSLCertificateConfiguration.RemoveSSLConfiguration(_SSLPortNumber);
                status = (Int32)ErrorCodes.SUCCESS;
            }
            catch (ArgumentException)
            {
                // The count check's ArgumentOutOfRangeException derives from ArgumentException and
                // lands here; the parser has already logged that case.
                status =(Int32) ErrorCodes.INVALID_ARGUMENTS;
            }

            catch (Exception error)
            {
                Logger.Instance.Error(string.Format("Internal error occured during uninstall"));
                Logger.Instance.Error(error);
                status = (Int32)ErrorCodes.INTERNAL_ERROR;
            }
            return status;
        }

        private void ParseUnInstallSSLCertificateArguments(string[] commandLineArgumentsForUnInstall)
        {
            // Index 0 holds the command value (1, UNINSTALL) and index 1 holds the port; index 0
            // is not inspected here.
            Int32 sslPortIndex = 1;
            Int32 expectedNumberOfArguments = 2;
            string expectedArgumentsSequence = "args[0] = 1, args[1] = SSLPort";

            Logger.Instance.Verbose("Attempting to parse the command line arguments for uninstall");

            if (commandLineArgumentsForUnInstall.Length != expectedNumberOfArguments)
            {
                Logger.Instance.Error(string.Format("The format or the order in which the arguments were received in invalid, please use following format {0}", expectedArgumentsSequence));
                throw new ArgumentOutOfRangeException(string.Format("The number of arguments is invalid. The argument format is {0}", expectedArgumentsSequence));
            }

            ArgumentValidator.NotNullOrEmpty("SSLPort",commandLineArgumentsForUnInstall[sslPortIndex]);

            // "443" gives 443, but "abc" or "70000" throws FormatException or OverflowException,
            // which Process reports as INTERNAL_ERROR rather than INVALID_ARGUMENTS.
            _SSLPortNumber = UInt16.Parse(commandLineArgumentsForUnInstall[sslPortIndex]);
            Logger.Instance.Verbose("Sucessfully parsed the arguments for uninstall");
        }

    }
}
