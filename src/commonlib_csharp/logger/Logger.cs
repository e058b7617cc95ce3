/*
 * Static logger that writes timestamped, level-tagged lines to the console and appends the same
 * lines to a file. SetLogFile must run first: until it does, Enabled stays false and every logging
 * call returns without output. All methods share the static path and the enabled and verbose
 * flags. Each write opens the file, appends one line and closes it again.
 */
using System;
using System.IO;
using System.Reflection;

namespace TELVIRIX.CommonLib
{
    public static class Logger
    {
        private static string _logFilePath;
        /// <summary>
        /// Set by the first SetLogFile call, so later calls cannot change the path or the verbose
        /// setting.
        /// </summary>
        private static bool _loggerInitialized;

        public enum LoggerLevelOptions
        {
            /// <summary>
            /// The logger does not do anything.
            /// </summary>
            Disabled = 0,
            /// <summary>
            /// The Logger will record logs.
            /// </summary>
            Enabled = 1,
            /// <summary>
            /// The logger will record logs as well as internal messages.
            /// </summary>
            Verbose = 2
        }

        /// <summary>
        /// Only SetLogFile sets this to true. It gates every output method and WriteToLogFile.
        /// </summary>
        private static bool Enabled { get; set; }
        private static bool VerboseEnabled { get; set; }

        private const ConsoleColor DefaultConsoleForegroundColor = ConsoleColor.Gray;

        /// <summary>
        /// Recomputed on each read, so the console and file copies of one message can show
        /// different seconds if a second boundary falls between them.
        /// </summary>
        private static string LogDate => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        internal static void SetLogFile(string logFilePath, bool enableVerbose = false)
        {
            // First call wins; repeat calls are ignored entirely, including their enableVerbose
            // argument.
            if (_loggerInitialized) return;
            _loggerInitialized = true;
            _logFilePath = logFilePath;
            Enabled = true;
            if (enableVerbose)
                VerboseEnabled = true;
            // Records the full name of the assembly that contains Logger.
            WriteToLogFile(LogDate + " |Logger initialized| - " + Assembly.GetExecutingAssembly().FullName);
        }
        internal static void Info(string message)
        {
            // Null, empty or whitespace-only messages are dropped.
            if (!Enabled || string.IsNullOrWhiteSpace(message)) return;
            Console.WriteLine(LogDate + " |Info| " + message);
            WriteToLogFile(LogDate + " |Info| " + message);
        }
        internal static void Verbose(string message)
        {
            if (!Enabled) return;
            if (!VerboseEnabled) return;
            // Verbose output needs both flags plus a non-blank message.
            if (string.IsNullOrWhiteSpace(message)) return;
            Console.WriteLine(LogDate + " |Verbose| " + message);
            WriteToLogFile(LogDate + " |Verbose| " + message);
        }
        internal static void Success(string message)
        {
            if (!Enabled || string.IsNullOrWhiteSpace(message)) return;
            // The colour is reset to Gray afterwards, not to whatever colour the console had
            // before.
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(LogDate + " |Success| " + message);
            WriteToLogFile(LogDate + " |Success| " + message);
            Console.ForegroundColor = DefaultConsoleForegroundColor;
        }
        internal static void Warning(string message)
        {
            if (!Enabled || string.IsNullOrWhiteSpace(message)) return;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(LogDate + " |Warning| " + message);
            WriteToLogFile(LogDate + " |Warning| " + message);
            Console.ForegroundColor = DefaultConsoleForegroundColor;
        }
        internal static void Error(string message)
        {
            if (!Enabled || string.IsNullOrWhiteSpace(message)) return;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(LogDate + " |Error| " + message);
            WriteToLogFile(LogDate + " |Error| " + message);
            Console.ForegroundColor = DefaultConsoleForegroundColor;
        }

        private static void WriteToLogFile(string log)
        {
            if (!Enabled) return;
            try
            {
                // FileMode.Append creates the file if it is missing. FileShare.None makes any
                // other simultaneous open of the path fail, and the catch below then drops the
                // line.
                using (var stream = new FileStream(_logFilePath, FileMode.Append, FileAccess.Write,
                FileShare.None))
                using (var writer = new StreamWriter(stream))
                {
                    writer.WriteLine(log);
                }
            }
            catch (Exception)
            {
                //failing to write to log file is not the end of the world.
            }
        }
    }
}
