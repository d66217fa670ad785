/*
 * Turns the raw command line into an exit code. It requires at least one argument, parses args[0]
 * case-insensitively into a Commands value, and hands the whole array to that command's processor,
 * whose return value it passes back. A missing or unrecognised command gives exit code 3.
 */
using System;

using Alvovio.CSM.Reusables.Validation;

namespace RAM.CertificateUitility
{
    public class CommandProcessor
    {
        public int Process(string[] commandLineArguments)
        {
            ArgumentValidator.NotNull("commandLineArguments", commandLineArguments);

            // Starts at 1; each reachable path assigns a code before returning.
            int errorCode = 1;
            const int minimumNumberOfCommandLineArguments = 1;
            const int indexOfCommand = 0;
            if (commandLineArguments.Length < minimumNumberOfCommandLineArguments)
            {
                Logger.Instance.Error(String.Format("The number of arguments received {0} is invalid.", commandLineArguments.Length));
                errorCode = 3;
                return errorCode;
            }

            const bool bIgnoreCase = true;
            string strCommand = commandLineArguments[indexOfCommand];
            Logger.Instance.Verbose("Attempting tp parse the command");
            Commands command;
            try
            {
                // Enum.Parse accepts a member name in any letter case or a numeric string. An
                // unknown name or an empty string throws ArgumentException, which is mapped to 3
                // below.
                command = (Commands)Enum.Parse(typeof(Commands), strCommand, bIgnoreCase);
            }
            catch (ArgumentException)
            {
                Logger.Instance.Error(String.Format("Received an invalid command {0}", strCommand));
                errorCode = 3;
                return errorCode;
            }


            // Each processor gets the full array, command included, and reads its own arguments
            // from index 1 onward.
            switch (command)
            {
                case Commands.CHECK_PRE_REQ:
                    var prerequestCommandProcessor = new CheckPreReqPreReqCommandProcessor();
                    errorCode = prerequestCommandProcessor.Process(commandLineArguments);
                    break;
                case Commands.INSTALL:
                    var installSSLCertificateCommandProcessor = new InstallSSLCertificateCommandProcessor();
                    errorCode = installSSLCertificateCommandProcessor.Process(commandLineArguments);
                    break;
                case Commands.UNINSTALL:
                    var uninstallCommandProcessor = new UnInstallCommandProcessor();
                    errorCode = uninstallCommandProcessor.Process(commandLineArguments);
                    break;
                // Reached when a numeric string parses to a value that none of the three cases
                // names.
                default:
                    Logger.Instance.Error(String.Format("Received an invalid command {0}", command));
                    errorCode = 3;
                    break;
            }
            return errorCode;
        }
    }    
}
