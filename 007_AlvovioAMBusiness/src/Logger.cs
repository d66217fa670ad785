/*
 * Returns the shared logger for this assembly's category, looked up from LogSingleton on every
 * access.
 */
using Alvovio.Logging;

namespace Alvovio.AM.Business
{
    public class Logger
    {
	private const string _category = "Alvovio.AM.Business";
	public static ILogger Instance
        {
            get
            {
                return LogSingleton.Instance[_category];
            }
        }
    }
}
