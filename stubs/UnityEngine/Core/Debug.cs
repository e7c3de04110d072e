/* Stand-in for Unity's Debug: the console is standard output; warnings, errors and exceptions are marked as such. */
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(null, message);

        public static void LogWarning(object message) => Write("Warning: ", message);

        public static void LogWarning(object message, Object context) => Write("Warning: ", message);

        public static void LogError(object message) => Write("Error: ", message);

        public static void LogError(object message, Object context) => Write("Error: ", message);

        public static void LogException(Exception exception) => Write("Exception: ", exception);

        // Unity's internal entries with a file and line, which loggers find by reflection. The console
        // lists an entry by its first line; the stack trace after it is the entry's detail.
        internal static void LogInformation(string message, string file, int line, int column) => Write(null, message.Split('\n')[0].TrimEnd());

        internal static void LogCompilerWarning(string message, string file, int line, int column) => Write("Warning: ", message.Split('\n')[0].TrimEnd());

        internal static void LogCompilerError(string message, string file, int line, int column) => Write("Error: ", message.Split('\n')[0].TrimEnd());

        /// <summary>Logs an error when the condition fails, as Unity does; it does not throw.</summary>
        public static void Assert(bool condition)
        {
            if (!condition)
                Write("Error: ", "Assertion failed");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
                Write("Error: ", message);
        }

        private static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine(prefix == null ? text : prefix + text);
            Console.Out.Flush();
        }
    }
}
