// Stand-in for the maker's logging library (Alvovio.Logging): a small working logger over
// System.Diagnostics.Trace, with only the members this repository calls. Each category is one
// logger; a line is "category level message". Listeners come from the program's .config
// (<system.diagnostics><trace>), or from code through Trace.Listeners.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Alvovio.Logging
{
    public enum LogMessageLevels
    {
        Trace,
        Diagnostic,
        Verbose,
        Debug,
        Info,
        Information,
        Warning,
        Error
    }

    public interface ILogger
    {
        string Category { get; }
        void Write(LogMessageLevels level, string format, params object[] args);
        void Verbose(string format, params object[] args);
        void Message(string format, params object[] args);
        void Warning(string format, params object[] args);
        void Warning(Exception exception);
        void Error(string format, params object[] args);
        void Error(Exception exception);
        void Error(Exception exception, string format, params object[] args);
    }

    public sealed class LogSingleton
    {
        public const string DefaultCategory = "Default";
        private static readonly LogSingleton _instance = new LogSingleton();
        private readonly Dictionary<string, ILogger> _loggers = new Dictionary<string, ILogger>(StringComparer.OrdinalIgnoreCase);

        public static LogSingleton Instance
        {
            get { return _instance; }
        }

        /// <summary>The logger of the default category.</summary>
        public static ILogger Log
        {
            get { return _instance[DefaultCategory]; }
        }

        public ILogger this[string category]
        {
            get
            {
                lock (_loggers)
                {
                    ILogger logger;
                    if (!_loggers.TryGetValue(category ?? DefaultCategory, out logger))
                    {
                        logger = new TraceLogger(category ?? DefaultCategory);
                        _loggers.Add(logger.Category, logger);
                    }
                    return logger;
                }
            }
        }
    }

    internal sealed class TraceLogger : ILogger
    {
        public TraceLogger(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }

        public void Write(LogMessageLevels level, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Trace.WriteLine(string.Format("{0} {1} {2}", Category, level, text));
        }

        public void Verbose(string format, params object[] args) { Write(LogMessageLevels.Verbose, format, args); }

        public void Message(string format, params object[] args) { Write(LogMessageLevels.Information, format, args); }

        public void Warning(string format, params object[] args) { Write(LogMessageLevels.Warning, format, args); }

        public void Warning(Exception exception) { Write(LogMessageLevels.Warning, "{0}", exception); }

        public void Error(string format, params object[] args) { Write(LogMessageLevels.Error, format, args); }

        public void Error(Exception exception) { Write(LogMessageLevels.Error, "{0}", exception); }

        public void Error(Exception exception, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Write(LogMessageLevels.Error, "{0}: {1}", text, exception);
        }
    }
}
