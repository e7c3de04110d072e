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
