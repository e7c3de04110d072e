/*
 * Forwards entries straight to the public UnityEngine.Debug log methods by level, with no tag
 * filter, level threshold or stack formatting.
 */
using System;

namespace Zenrovik.UModeler.Loggings.Appenders
{
    public sealed class UnityPureAppender : ILogAppender
    {
        void ILogAppender.Append(UMLogInfo logInfo, AppendContext appendContext)
        {
            var message = logInfo.Message;
            switch (logInfo.LogLevel)
            {
                // Any level not listed in the switch throws ArgumentOutOfRangeException.
                default: throw new ArgumentOutOfRangeException();
                case UMLogLevel.Trace:
                case UMLogLevel.Debug:
                case UMLogLevel.Information:
                    UnityEngine.Debug.Log(message);
                    break;
                case UMLogLevel.Warning:
                    UnityEngine.Debug.LogWarning(message);
                    break;
                case UMLogLevel.Error:
                case UMLogLevel.Critical:
                    {
                        var exceptionInfo = logInfo.Exception;
                        // When an exception is present only the exception is logged, and the
                        // entry's message text is not written.
                        if (exceptionInfo != null)
                        {
                            UnityEngine.Debug.LogException(exceptionInfo);
                        }
                        else
                        {
                            UnityEngine.Debug.LogError(message);
                        }
                    }
                    break;
                // None is accepted and writes nothing.
                case UMLogLevel.None:
                    break;
            }
        }
    }
}
