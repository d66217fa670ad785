/*
 * Entry point: CommandProcessor handles the arguments, and its return value becomes the process
 * exit code.
 */
using RAM.CertificateUitility;
namespace CertificateUtility
{
    public class Program
    {
        public static int Main(string[] args)
        {
            var commandProcessor = new CommandProcessor();
            return commandProcessor.Process(args);
        }

    }
}
