/*
 * Handles the prerequisite-check command by reading the SSL port from args[1] and asking
 * SSLCertificateConfiguration whether that port already has a certificate binding. The outcome
 * becomes an exit code: 0 when the port is free, 2 when it is already bound, 3 when the argument
 * count is wrong, and 1 for any other failure. Process must parse first, because the check reads
 * _SSLPortNumber, which only the parse step sets.
 */
using System;
using Alvovio.CSM.Reusables.Validation;

namespace RAM.CertificateUitility
{
    public class CheckPreReqPreReqCommandProcessor
    {
        /// <summary>
        /// Zero until the parse step succeeds; it is only read after a successful parse.
        /// </summary>
        private ushort _SSLPortNumber;
        
        public int Process(string[] commandLineArgumentsForCheckPreReq)
        {
            try
            {
                // A wrong argument count throws ArgumentOutOfRangeException, which derives from
                // ArgumentException and so returns 3 without a second log entry.
                ParseCheckPreReqSSLCertificateArguments(commandLineArgumentsForCheckPreReq);
                
                SSLCertificateConfiguration.CheckInstallPrequisites(_SSLPortNumber);
                
                Logger.Instance.Verbose(String.Format("Sucessfully done pre-req check for port number: {0}", this._SSLPortNumber));
            }
            catch(ArgumentException)
            {
                //error message already logged, so not displaying the error again.
                return 3;
            }
            catch (SSLPortAlreadyBoundException ex)
            {
             	// Reached when QuerySSLConfiguration finds an existing binding for the port.
             	Logger.Instance.Error(ex);   
                return 2;
            }
            catch (Exception ex)
            {
                // A non-numeric port ("abc" gives FormatException) or one above 65535 ("70000"
                // gives OverflowException) is not an ArgumentException, so it ends here and
                // returns 1.
                Logger.Instance.Error(String.Format("Internal error occured during pre-req check"));
                Logger.Instance.Error(ex);
                return 1;
            }

            //return success
            return 0;
        }

        /// <summary>
        /// Requires exactly two elements: args[0] is the command already matched by
        /// CommandProcessor, and args[1] is the port, which ushort limits to 0–65535.
        /// </summary>
        private void ParseCheckPreReqSSLCertificateArguments(string[] commandLineArgumentsForCheckPreReq)
        {
            int indexOfSSLPort = 1;
            int commandLineArgumentLength = 2;
            string argument_format = "args[0] = 1, args[1] = SSLPort";

            Logger.Instance.Verbose("Attempting to parse the command line arguments for pre-req check");
            
            if (commandLineArgumentsForCheckPreReq.Length != commandLineArgumentLength)
            {
                Logger.Instance.Error(String.Format("The format or the order in which the arguments were received in invalid, " + 
                                                    "please use following format {0}", argument_format));
                throw new ArgumentOutOfRangeException(String.Format("The number of arguments is invalid. The argument format is {0}", argument_format));
            }

            ArgumentValidator.NotNullOrEmpty("SSLPort", commandLineArgumentsForCheckPreReq[indexOfSSLPort]);
            _SSLPortNumber = ushort.Parse(commandLineArgumentsForCheckPreReq[indexOfSSLPort]);
            Logger.Instance.Verbose("Sucessfully parsed the arguments for pre-req check");
        }   
    }
}
