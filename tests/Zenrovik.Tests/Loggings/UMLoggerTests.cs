/*
 * UMLogger delivers entries to a FileAppender on the thread it was initialized on; the appender
 * drops entries below its level, writes tags before the message and an exception's type and
 * message after the entry line. The editor bootstrap registers the console's appender, which
 * prints each entry's line until the bootstrap is released.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;
using Zenrovik.Tests.CyneZa;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Loggings.Appenders;

namespace Zenrovik.Tests.Loggings
{
    public class UMLoggerTests
    {
        [Fact]
        public void FileAppenderWritesEntriesAtOrAboveItsLevel()
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            string fileName = Path.Combine(directory, "test.log");
            var appender = new FileAppender(directory, fileName) { Level = UMLogLevel.Information };

            // Initialize is non-public and static, so it is reached by reflection. Calling it here
            // binds delivery to the test thread, so the entries below are written before the file
            // is read.
            typeof(UMLogger).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            UMLogger.Appenders.Add(appender);
            try
            {
                UMLogger.Debug("hidden debug entry");
                UMLogger.Information("shown information entry");
                // Both tags are joined with a comma inside one bracket, after the level and before
                // the message.
                UMLogger.Critical("shown critical entry", "tag1", "tag2");
                UMLogger.ErrorException(new InvalidOperationException("broken state"));
                appender.Level = UMLogLevel.Debug;
                // The filter option is written in brackets like a tag: "[Debug] [ComputeShader]
                // picker entry".
                UMLogger.Debug("picker entry", UMLogFilterOption.ComputeShader);
            }
            finally
            {
                // Removing the appender in finally keeps it from receiving other tests' entries,
                // even when a log call throws.
                UMLogger.Appenders.Remove(appender);
            }

            // The file is read only after the appender is removed, so no further entries can reach
            // it.
            string text = File.ReadAllText(fileName);
            Assert.DoesNotContain("hidden debug entry", text);
            Assert.Contains("[Information] shown information entry", text);
            Assert.Contains("[Critical] [tag1,tag2] shown critical entry", text);
            Assert.Contains("InvalidOperationException: broken state", text);
            Assert.Contains("[Debug] [ComputeShader] picker entry", text);
            Directory.Delete(directory, true);
        }

        [Fact]
        public void EditorConsolePrintsEntriesWhileTheBootstrapRuns()
        {
            var console = new StringWriter();
            var previous = Console.Out;
            // Console.Out is swapped for a StringWriter to capture what the console appender
            // prints. The old writer is put back in finally.
            Console.SetOut(console);
            try
            {
                // Disposing the bootstrap at the end of the using block releases its console
                // appender.
                using (new ModelerEditor())
                {
                    UMLogger.Warning("shown warning", "tag");
                    UMLogger.ErrorException(new InvalidOperationException("broken state"));
                }
                // This is logged after release, so it must not appear in the captured text.
                UMLogger.Warning("released warning");
            }
            finally
            {
                Console.SetOut(previous);
            }

            // The console form is "Level: [tag] message" with no brackets around the level, unlike
            // the file's form. The trailing NewLine checks that each entry ends its own line.
            Assert.Contains("Warning: [tag] shown warning" + Environment.NewLine, console.ToString());
            Assert.Contains("Error: InvalidOperationException: broken state" + Environment.NewLine, console.ToString());
            Assert.DoesNotContain("released warning", console.ToString());
        }
    }
}
