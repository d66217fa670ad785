/*
 * Turns the first command-line argument, of the form method=argument, into one installer check or
 * folder delete, and maps its boolean result to the process exit code. Only args[0] is read. The
 * text before the first '=' picks the method by exact, case-sensitive match, and the rest is
 * passed on unchanged. A true result exits with 0 and false with -1.
 */
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AM.Activities")]


namespace RAMInstallCommon
{
    class Program
    {
        static int Main(string[] args)
        {
            bool bRet = false;
            string method = string.Empty;
            string argument = string.Empty;

            if (args.Length > 0)
            {
                Console.WriteLine("Some parameter is passed!");

            }
            else
            {
                // No arguments at all counts as success, exit code 0.
                return 0;
            }


            string[] arg = args;
            string cmdline = arg[0];

            // Splitting with a limit of 2 keeps later '=' in the argument:
            // "CheckForUserAccount=a,p=q" gives method "CheckForUserAccount" and argument "a,p=q".
            string[] cmddata; //string of format method=argument

            //split the arg and pass it on to appropriate method

            cmddata = cmdline.Split(new[] { '=' }, 2);

            if (cmddata.Length != 2)
            {
                Console.WriteLine("Invalid entry. format should be <methodtocall>=<cmdline>");
                // A missing '=' also exits with 0, not -1.
                return 0;
            }
            else
            {
                method = cmddata[0];
                argument = cmddata[1];
                Console.WriteLine("Cmdline= {0} Argument={1}", method, argument);


                switch (method)
                {
                    case "CheckForAdmin":
                        bRet = InstallerValidations.CheckForLocalAdmin();
                        break;
                    case "CheckForIIS":
                        bRet = InstallerValidations.CheckForIISPrereq();
                        break;
                    case "CheckForUserAccount":
                        bRet = InstallerValidations.CheckForUserAccount(argument);
                        break;
                    case "CheckForInstallerPath":
                        bRet = InstallerValidations.CheckForInstallerPath(argument);
                        break;
                    case "CheckForValidPort":
                        bRet = InstallerValidations.CheckForValidPort(argument);
                        break;
                    case "CheckForSQLConnectionDBPage":
                        bRet = InstallerValidations.CheckForSQLConnectionDBPage(argument);
                        break;
                    case "DeleteFolder":
                        bRet = InstallHelper.RecursiveForceDeleteFolder(argument);
                        break;
                    // An unknown method name leaves bRet false, so the exit code is -1.
                    default:
                        break;
                }

                if (bRet == true)
                    return 0;
                else
                    return -1; //some failure. 


            }   

        }//end of main
    }//end of class program
}
