/*
 * Sends log entries to the Unity console through non-public static methods of UnityEngine.Debug.
 * These are found once by reflection and take a message, a file name, a line number and a fourth
 * integer. ILogAppender.Append passes only entries that UMLoggerUtility.CanUse accepts for their
 * tags. Exception entries always go to the error method with both the exception's trace and the
 * capture-time trace. Other entries go to a method chosen by level, with the formatted capture
 * trace. Each trace line that names a file existing under the project path is rewritten into link
 * markup holding the full path and line.
 */
using System;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace Zenrovik.UModeler.Loggings.Appenders
{
    public sealed class UnityLogAppender : ILogAppender
    {
        /// <summary>
        /// Each of these stays null when UnityEngine.Debug has no non-public static method of that
        /// name.
        /// </summary>
        private static readonly MethodInfo debugMethod;
        private static readonly MethodInfo errorMethod;
        private static readonly MethodInfo warningMethod;

        private readonly string projectPath;

        static UnityLogAppender()
        {
            debugMethod = typeof(UnityEngine.Debug).GetMethod("LogInformation", BindingFlags.NonPublic | BindingFlags.Static);
            errorMethod = typeof(UnityEngine.Debug).GetMethod("LogCompilerError", BindingFlags.NonPublic | BindingFlags.Static);
            warningMethod = typeof(UnityEngine.Debug).GetMethod("LogCompilerWarning", BindingFlags.NonPublic | BindingFlags.Static);
        }

        public UnityLogAppender(string projectPath)
        {
            if (projectPath == null) throw new ArgumentNullException(nameof(projectPath));
            if (!Directory.Exists(projectPath)) throw new ArgumentException($"Path '{projectPath}' does not exist.", nameof(projectPath));
            this.projectPath = projectPath;
        }

        /// <summary>
        /// True only when all three reflective lookups found a method, so callers can test support
        /// before creating the appender.
        /// </summary>
        public static bool CanSupport
        {
            get
            {
                if (debugMethod == null) return false;
                if (errorMethod == null) return false;
                if (warningMethod == null) return false;
                return true;
            }
        }
        /// <summary>
        /// None yields null, which PrintLogInfo treats as print nothing; any value not listed in
        /// the switch throws.
        /// </summary>
        private static MethodInfo GetMethodInfo(UMLogLevel logLevel)
        {
            switch (logLevel)
            {
                default: throw new ArgumentOutOfRangeException();
                case UMLogLevel.Trace:
                case UMLogLevel.Debug:
                case UMLogLevel.Information:
                    return debugMethod;
                case UMLogLevel.Warning:
                    return warningMethod;
                case UMLogLevel.Error:
                case UMLogLevel.Critical:
                    return errorMethod;
                case UMLogLevel.None: return null;
            }
        }
        private static void PrintExceptionInfo(UMLogInfo logInfo, AppendContext appendContext, string projectPath)
        {
            var tags = logInfo.Tags;
            var stackTrace = logInfo.StackTrace;
            var exception = logInfo.Exception;

            var formattedStackTrace = UMLoggerUtility.ExtractFormattedStackTrace(stackTrace, projectPath);

            // Exception entries use the error method whatever their level, so a Warning carrying
            // an exception still shows as an error.
            var method = errorMethod;

            var builder = new StringBuilder(255);
            string line = string.Empty;
            // With tags ['Mesh'] and an InvalidOperationException with message 'bad', the first
            // line is '[Mesh] InvalidOperationException: bad'.
            var message = UMLoggerUtility.GenerateMessage($"{exception.GetType().Name}: {exception.Message}", tags);
            // An exception that was never thrown has a null StackTrace, which is read as empty so
            // only the message line comes from this block.
            using (StringReader readerException = new StringReader(exception.StackTrace ?? string.Empty))
            {
                builder.AppendLine($"{message}");
                while ((line = readerException.ReadLine()) != null)
                {
                    builder.AppendLine(GetExceptionString(line, projectPath));
                }
            }

            using (StringReader readerStackTrace = new StringReader(formattedStackTrace))
            {
                // A blank line separates the exception's own trace from the trace captured when
                // the entry was logged.
                builder.AppendLine();
                while ((line = readerStackTrace.ReadLine()) != null)
                {
                    builder.AppendLine(GetString(line, projectPath));
                }
            }

            // The entry's file name and line go along with the text, and the fourth argument is
            // always 0.
            method.Invoke(null, new object[] { builder.ToString(), logInfo.FileName, logInfo.LineNumber, 0 });
        }
        private static void PrintLogInfo(UMLogInfo logInfo, AppendContext appendContext, string projectPath)
        {
            var tags = logInfo.Tags;
            var message = logInfo.Message;
            var stackTrace = logInfo.StackTrace;

            var formattedStackTrace = UMLoggerUtility.ExtractFormattedStackTrace(stackTrace, projectPath);
            var method = GetMethodInfo(logInfo.LogLevel);
            var builder = new StringBuilder(255);
            string line = string.Empty;
            var formattedMessage = UMLoggerUtility.GenerateMessage(message, tags);
            builder.AppendLine($"{formattedMessage}");
            using (StringReader readerStackTrace = new StringReader(formattedStackTrace))
            {
                while ((line = readerStackTrace.ReadLine()) != null)
                {
                    builder.AppendLine(GetString(line, projectPath));
                }
            }

            // The null-conditional call skips output for None, whose method is null.
            method?.Invoke(null, new object[] { builder.ToString(), logInfo.FileName, logInfo.LineNumber, 0 });
        }
        private static string GetExceptionString(string text, string projectPath)
        {
            // Matches a Mono-style frame line: '  at Foo.Bar () [0x00012] in Assets/Foo.cs:42'
            // gives method 'Foo.Bar ()', path 'Assets/Foo.cs' and line '42'.
            var pattern = @"^\s*at\s*(?<method>.+\(.*\))\s*\[.+\]\s*in\s*(?<path>.+):(?<line>\d+)\s*$";
            var match = Regex.Match(text, pattern);
            if (match.Success)
            {
                var method = match.Groups["method"].Value;
                var path = match.Groups["path"].Value;
                var line = match.Groups["line"].Value;
                // Path.Combine returns path itself when path is rooted, so absolute paths in the
                // trace are checked as they stand.
                var combinedPath = Path.Combine(projectPath, path);
                // Lines whose file does not exist, and lines that do not match, are returned
                // unchanged.
                if (File.Exists(combinedPath))
                {
                    return $"{method} (at <a href=\"{combinedPath}\" line=\"{line}\">{path}:{line}</a>)";
                }
            }

            return text;
        }

        private static string GetString(string text, string projectPath)
        {
            // Matches lines built by UMLoggerUtility.ExtractFormattedStackTrace:
            // 'Ns.Type:Run(Int32) (at Assets/A.cs:10)' yields method 'Ns.Type:Run(Int32)', path
            // 'Assets/A.cs' and line '10'. Frames written without a location do not match.
            var match = Regex.Match(text, @"^(.+) \(at (.+):(\d+)\)$");
            if (match.Success)
            {
                var method = match.Groups[1].Value;
                var path = match.Groups[2].Value;
                var line = match.Groups[3].Value;
                var combinedPath = Path.Combine(projectPath, path);
                if (File.Exists(combinedPath))
                {
                    return $"{method} (at <a href=\"{combinedPath}\" line=\"{line}\">{path}:{line}</a>)";
                }
            }

            return text;
        }

        void ILogAppender.Append(UMLogInfo logInfo, AppendContext appendContext)
        {
            // There is no level threshold here. The entry is dropped unless tag filtering is
            // switched on and either no tags are configured or one of the entry's tags is
            // configured.
            if (!UMLoggerUtility.CanUse(logInfo.Tags)) return;
            var projectPath = this.projectPath;

            if (logInfo.Exception != null)
            {
                PrintExceptionInfo(logInfo, appendContext, projectPath);
            }
            else
            {
                PrintLogInfo(logInfo, appendContext, projectPath);
            }
        }
    }
}
