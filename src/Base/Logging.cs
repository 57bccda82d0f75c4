using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace ELBETO.UniversalProgrammer.Base
{
    /// <summary>
    /// The application log: every entry goes to ELBETO.UniversalProgrammer.log in the application
    /// folder and to Trace. Logging never throws; a log file that cannot be written is skipped.
    /// </summary>
    public class Logging
    {
        private static readonly Logging _instance = new Logging();
        private readonly object _sync = new object();
        private readonly string _logFilePath;

        private Logging()
        {
            _logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ELBETO.UniversalProgrammer.log");
        }

        public static Logging Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The message is used as a format string only when arguments are given, so a message
        /// that was formatted already may contain braces.
        /// </summary>
        public void LogEvent(object source, TraceEventType type, string formatOrMessage, params object[] args)
        {
            string message = formatOrMessage ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(CultureInfo.InvariantCulture, message, args);
                }
                catch (FormatException)
                {
                    message = message + " [" + string.Join(", ", args) + "]";
                }
            }
            Write(source, type, message);
        }

        public void LogException(object source, TraceEventType type, Exception ex)
        {
            Write(source, type, ex == null ? "(no exception)" : ex.ToString());
        }

        private void Write(object source, TraceEventType type, string message)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}",
                                        DateTime.Now, type, SourceName(source), message);
            lock (_sync)
            {
                Trace.WriteLine(line);
                try
                {
                    File.AppendAllText(_logFilePath, line + Environment.NewLine);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        private static string SourceName(object source)
        {
            if (source == null)
                return "-";
            Type type = source as Type ?? source.GetType();
            return type.FullName;
        }
    }
}
