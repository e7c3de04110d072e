/*
 * Defines the appender contract and the shared helpers that appenders use to filter by tag, prefix
 * messages with tags and turn a captured System.Diagnostics.StackTrace into text. LoggingTags
 * holds process-wide static state: a semicolon-separated tag string, the distinct trimmed tags
 * parsed from it, and an on/off switch. UMLoggerUtility.CanUse reads all of that state. Setting
 * LoggingTags.Tag rebuilds the set and the array together, so CanUse sees the new tags on its next
 * call.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.UModeler.Loggings
{
    public interface ILogAppender
    {
        void Append(UMLogInfo logInfo, AppendContext appendContext);
    }

    public static class UMLoggerUtility
    {
        public static bool CanUse(string[] tags)
        {
            // With tags enabled and Tag 'Mesh;UV', entry tags ['UV'] pass while ['IO'] and []
            // fail. With Tag empty every entry passes, and with tags disabled none do.
            return LoggingTags.IsTagsEnabled && (LoggingTags.Tags.Length == 0 || LoggingTags.Contains(tags));
        }
        /// <summary>
        /// Returns the message object itself when there are no tags, otherwise a string: tags
        /// ['a','b'] and message 'hi' give '[a,b] hi'. The tags array must not be null.
        /// </summary>
        public static object GenerateMessage(object message, string[] tags)
        {
            if (tags.Length != 0)
            {
                return $"[{string.Join(",", tags)}] {message}";
            }

            return message;
        }
        /// <summary>
        /// Writes one line per frame as 'Namespace.Type:Method(ParamType, ParamType) (at
        /// path:line)', using short parameter type names. Frames with no method or no declaring
        /// type produce no line at all.
        /// </summary>
        public static string ExtractFormattedStackTrace(System.Diagnostics.StackTrace stackTrace, string projectPath)
        {
            var builder = new System.Text.StringBuilder(255);
            for (int i = 0; i < stackTrace.FrameCount; ++i)
            {
                var frame = stackTrace.GetFrame(i);
                var method = frame.GetMethod();
                if (method == null)
                    continue;
                var type = method.DeclaringType;
                if (type == null)
                    continue;
                var typeNamespace = type.Namespace;
                if (!string.IsNullOrEmpty(typeNamespace))
                {
                    builder.Append(typeNamespace);
                    builder.Append(".");
                }
                builder.Append(type.Name);
                builder.Append(":");
                builder.Append(method.Name);
                builder.Append("(");
                {
                    int j = 0;
                    var parameters = method.GetParameters();
                    bool first = true;
                    while (j < parameters.Length)
                    {
                        if (first == false) builder.Append(", ");
                        else first = false;
                        builder.Append(parameters[j].ParameterType.Name);
                        ++j;
                    }
                }
                builder.Append(")");
                var filePath = frame.GetFileName();
                if (filePath != null)
                {
                    // Frames inside Unity's own logging and assertion types, and
                    // MonoBehaviour.print, keep their signature but get no location, so
                    // UnityLogAppender's link rewriting leaves them as they are.
                    if (!(type.Name == "Debug" && type.Namespace == "UnityEngine") &&
                        !(type.Name == "Logger" && type.Namespace == "UnityEngine") &&
                        !(type.Name == "DebugLogHandler" && type.Namespace == "UnityEngine") &&
                        !(type.Name == "Assert" && type.Namespace == "UnityEngine.Assertions") &&
                        !(method.Name == "print" && type.Name == "MonoBehaviour" && type.Namespace == "UnityEngine"))
                    {
                        builder.Append(" (at ");
                        // The prefix test runs on a backslash-to-slash copy, but the cut is taken
                        // from the original path by length. For example, projectPath 'C:/Proj/'
                        // and file 'C:\Proj\Assets\A.cs' give 'Assets\A.cs'. The comparison is
                        // case-sensitive.
                        if (!string.IsNullOrEmpty(projectPath) && filePath.Replace(@"\", "/").StartsWith(projectPath))
                            filePath = filePath.Substring(projectPath.Length, filePath.Length - projectPath.Length);
                        builder.Append(filePath);
                        builder.Append(":");
                        builder.Append(frame.GetFileLineNumber());
                        builder.Append(")");
                    }
                }
                builder.Append("\n");
            }

            string formattedStackTrace = builder.ToString();
            return formattedStackTrace;
        }
        /// <summary>
        /// Resolves to a Logs folder in the parent directory of Application.dataPath, with a file
        /// named after the assembly that declares UMLogger plus '.log'.
        /// </summary>
        public static string LogPath => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(UnityEngine.Application.dataPath), "Logs", $"{ typeof(UMLogger).Assembly.GetName().Name }.log");
    }

    public struct AppendContext
    {
        public string[] Tags { get; set; }
    }

    public static class LoggingTags
    {
        private static string tagText = string.Empty;
        private static HashSet<string> tagHash = new HashSet<string>();
        private static string[] tags = new string[0];

        public static string Tag
        {
            get
            {
                return tagText;
            }
            set
            {
                if (value == null) throw new System.ArgumentNullException(nameof(value));
                // Assigning the current text does nothing, so the set is rebuilt only when the
                // text really changes.
                if (tagText == value)
                    return;
                tagText = value;
                UpdateHash();
            }
        }
        /// <summary>
        /// Returns the internal array itself. That array is replaced, not modified, when Tag
        /// changes.
        /// </summary>
        public static string[] Tags => tags;
        /// <summary>
        /// Off by default, and CanUse rejects every entry while it is off.
        /// </summary>
        private static bool isTagsEnabled = false;
        public static bool IsTagsEnabled
        {
            get { return isTagsEnabled; }
            set { isTagsEnabled = value; }
        }

        public static bool Contains(string[] tags)
        {
            foreach (var item in tags)
            {
                if (tagHash.Contains(item))
                    return true;
            }
            return false;
        }

        private static void UpdateHash()
        {
            // 'Mesh; UV;;Mesh' becomes the set {Mesh, UV}: empty pieces are dropped, the rest are
            // trimmed and duplicates are removed.
            var distinct = tagText.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).Select(item => item.Trim()).Distinct();
            tagHash.Clear();
            foreach (var item in distinct)
            {
                tagHash.Add(item);
            }
            tags = tagHash.ToArray();
        }
    }
}
