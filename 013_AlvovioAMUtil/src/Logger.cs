using Alvovio.Logging;

namespace Alvovio.AM.Util
{
    /// <summary>
    /// Gives the util library one shared logger under a fixed category.
    /// </summary>
    internal class Logger
    {
        private const string _category = "Alvovio.AM.Util";

        public static ILogger Instance
        {
            get { return LogSingleton.Instance[_category]; }
        }
    }
}
