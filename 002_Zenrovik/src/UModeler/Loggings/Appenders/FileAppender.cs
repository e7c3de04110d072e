/*
 * Appends log entries as plain text to a file. ILogAppender.Append drops entries whose level is
 * below Level and then picks one of two writers. An entry without an exception becomes one line
 * with the time, the level and the tag-prefixed message. An entry with an exception gets a header
 * line, then a block with the source location, the exception type and message, and the exception's
 * own stack trace. The block continues with the capture-time stack trace, formatted by
 * UMLoggerUtility with paths trimmed against projectPath, and then every inner exception.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Zenrovik.UModeler.Loggings.Appenders
{
    public sealed class FileAppender : ILogAppender
    {
        private readonly string projectPath;
        private readonly string fileName;

        public FileAppender(string projectPath, string fileName)
        {
            if (projectPath == null) throw new ArgumentNullException(nameof(projectPath));
            // The project directory must already exist; it is only used to shorten file paths in
            // the formatted stack trace.
            if (!Directory.Exists(projectPath)) throw new ArgumentException($"Path '{projectPath}' does not exist.", nameof(projectPath));
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));
            // The name goes to File.AppendAllText unchanged, so a relative name resolves against
            // the process working directory.
            if (fileName == string.Empty) throw new ArgumentException("An empty string is not allowed.", nameof(fileName));
            this.projectPath = projectPath;
            this.fileName = fileName;
        }
        public UMLogLevel Level { get; set; }

        private void PrintExceptionInfo(UMLogInfo logInfo, AppendContext appendContext, string projectPath)
        {
            var tags = logInfo.Tags;
            var dateTime = logInfo.DateTime;
            var stackTrace = logInfo.StackTrace;
            var exception = logInfo.Exception;

            var formattedStackTrace = UMLoggerUtility.ExtractFormattedStackTrace(stackTrace, projectPath);

            var builder = new StringBuilder(512);
            // The embedded \n plus AppendLine leaves a blank line between the location line and
            // the exception text.
            builder.AppendLine($"(Filename: {logInfo.FileName} Line: {logInfo.LineNumber})\n");
            builder.AppendLine($"{exception.GetType().Name}: {exception.Message}");
            builder.AppendLine($"{exception.StackTrace}\n{formattedStackTrace}");
            // Each inner exception is written through its ToString, which carries its message and
            // stack trace, after a blank line.
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                builder.AppendLine();
                builder.AppendLine($"{inner.GetType().Name}: {inner}");
            }
            // The header repeats time and level but no message text: with tags ['A'] it ends in
            // '[A] ', and with no tags nothing follows the level.
            File.AppendAllText(fileName, $"[{dateTime}] [{logInfo.LogLevel}] {UMLoggerUtility.GenerateMessage(string.Empty, tags)}\n");
            File.AppendAllText(fileName, $"{builder.ToString()}");
        }
        private void PrintLogInfo(UMLogInfo logInfo, AppendContext appendContext)
        {
            var tags = logInfo.Tags;
            var message = logInfo.Message;
            var dateTime = logInfo.DateTime;

            var formattedMessage = UMLoggerUtility.GenerateMessage(message, tags);
            File.AppendAllText(fileName, $"[{dateTime}] [{logInfo.LogLevel}] {formattedMessage}\n");
        }

        void ILogAppender.Append(UMLogInfo logInfo, AppendContext appendContext)
        {
            // Only the level threshold filters here; the tag check in UMLoggerUtility.CanUse is
            // not consulted by this appender.
            if (logInfo.LogLevel < Level) return;
            var projectPath = this.projectPath;

            if (logInfo.Exception != null)
            {
                PrintExceptionInfo(logInfo, appendContext, projectPath);
            }
            else
            {
                PrintLogInfo(logInfo, appendContext);
            }
        }
    }
}
