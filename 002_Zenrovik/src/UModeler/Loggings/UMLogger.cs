/*
 * A static logger that queues entries and pushes them to every registered appender. Each level
 * method builds a UMLogInfo with time, caller stack, file and line, and enqueues it under
 * lockedObject. When called on the thread recorded by Initialize, it flushes at once; entries from
 * other threads wait in the queue until the next log call or Flush on that thread. Flush drains
 * the whole queue under the same lock, shares one AppendContext across the pass, and reports each
 * appender failure through AppendExceptionOccured instead of stopping.
 */
namespace Zenrovik.UModeler.Loggings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;

    using Extensions;

    /// <summary>
    /// 로깅 관련 함수들을 제공합니다.
    /// </summary>
    public static class UMLogger
    {
        #region Fields and Properties

        // 동기화에 사용될 개체
        private static readonly object lockedObject = new object();

        // 로깅 큐
        private static Queue<UMLogInfo> logQueue = new Queue<UMLogInfo>();

        // 로거 리스트
        private static readonly List<ILogAppender> appenderList = new List<ILogAppender>();

        // 로깅 처리 Thread ID
        private static int threadID;

        /// <summary>
        /// 등록된 로그 출력기 목록을 가져옵니다.
        /// </summary>
        public static IList<ILogAppender> Appenders => appenderList;

        #endregion

        #region Events

        /// <summary>
        /// <see cref="ILogAppender.Append"/> 중 예외가 발생했을 때 발생합니다.
        /// </summary>
        public static event EventHandler<AppendExceptionEventArgs> AppendExceptionOccured;
        #endregion

        #region Methods

        /// <summary>
        /// <see cref="UMLogger" />를 초기화합니다.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static void Initialize()
        {
            // This must run on the thread meant to deliver logs, because Flush refuses every other
            // thread and the enqueue methods flush only on this one.
            threadID = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// 출력기에 큐에 대기 중인 로그를 모두 출력하고 큐를 비웁니다.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static void Flush()
        {
            if (Thread.CurrentThread.ManagedThreadId != threadID)
            {
                // Flush is bound to this thread, so appenders always run on the Initialize thread.
                throw new InvalidOperationException();
            }


            IsFlushing = true;

            // Holding the lock for the whole drain makes logging calls from other threads wait at
            // their enqueue until delivery ends.
            lock (lockedObject)
            {

                // One context, with LoggingTags.Tags read once, serves every entry and appender in
                // this pass.
                var context = new AppendContext
                {
                    Tags = LoggingTags.Tags
                };

                while (TryDequeueLogInfo(out var logInfo))
                {
                    // 로거에 로깅 이벤트를 전송한다.
                    foreach (var logger in appenderList)
                    {
                        // One appender throwing doesn't stop the others or later entries. The
                        // failure goes to AppendExceptionOccured with a null sender and is dropped
                        // if nothing subscribes.
                        try
                        {
                            logger.Append(logInfo, context);
                        }
                        catch (Exception ex)
                        {
                            AppendExceptionOccured?.Invoke(
                                null, new AppendExceptionEventArgs(logger, logInfo, ex));
                        }
                    }
                }
            }
            IsFlushing = false;
        }

        /// <summary>
        /// 로깅의 추적 수준 메시지를 출력합니다.
        /// </summary>
        /// <param name="message">로깅할 메시지 정보입니다.</param>
        /// <param name="tags">로깅 시 사용될 추가 태그 정보입니다.</param>
        public static void Trace(object message, params string[] tags)
        {
            // Like the other level methods, this differs only in the UMLogLevel it passes. Omitted
            // tags give an empty array, stored as given.
            EnqueueLogInfo(UMLogLevel.Trace, message, tags);
        }

        /// <summary>
        /// 로깅의 디버그 수준 메시지를 출력합니다.
        /// </summary>
        /// <param name="message">로깅할 메시지 정보입니다.</param>
        /// <param name="tags">로깅 시 사용될 추가 태그 정보입니다.</param>
        public static void Debug(object message, params string[] tags)
        {
            EnqueueLogInfo(UMLogLevel.Debug, message, tags);
        }

        /// <summary>
        /// 로깅의 디버그 수준 메시지를 분류 태그와 함께 출력합니다.
        /// </summary>
        /// <param name="message">로깅할 메시지 정보입니다.</param>
        /// <param name="logFilterOptions">메시지의 분류이며, 각 분류의 이름이 태그가 됩니다.</param>
        public static void Debug(object message, UMLogFilterOption logFilterOptions)
        {
            var tags = logFilterOptions == UMLogFilterOption.None ? new string[0] : $"{logFilterOptions}".Split(new[] { ", " }, StringSplitOptions.None);
            EnqueueLogInfo(UMLogLevel.Debug, message, tags);
        }

        /// <summary>
        /// 로깅의 정보 수준 메시지를 출력합니다.
        /// </summary>
        /// <param name="message">로깅할 메시지 정보입니다.</param>
        /// <param name="tags">로깅 시 사용될 추가 태그 정보입니다.</param>
        public static void Information(object message, params string[] tags)
        {
            EnqueueLogInfo(UMLogLevel.Information, message, tags);
        }

        /// <summary>
        /// 로깅의 경고 수준 메시지를 출력합니다.
        /// </summary>
        /// <param name="message">로깅할 메시지 정보입니다.</param>
        /// <param name="tags">로깅 시 사용될 추가 태그 정보입니다.</param>
        public static void Warning(object message, params string[] tags)
        {
            EnqueueLogInfo(UMLogLevel.Warning, message, tags);
        }

        /// <summary>
        /// 로깅의 오류 수준 메시지를 출력합니다.
        /// </summary>
        /// <param name="message">로깅할 메시지 정보입니다.</param>
        /// <param name="tags">로깅 시 사용될 추가 태그 정보입니다.</param>
        public static void Error(object message, params string[] tags)
        {
            EnqueueLogInfo(UMLogLevel.Error, message, tags);
        }

        /// <summary>
        /// 로깅의 오류 수준 메시지와 함께 예외 정보를 출력합니다.
        /// </summary>
        /// <param name="exception">로깅 할 예외 정보입니다.</param>
        /// <param name="tags">로깅 시 사용될 추가 태그 정보입니다.</param>
        public static void ErrorException(Exception exception, params string[] tags)
        {
            // The message comes from exception.Message, and the file and line come from where the
            // exception was thrown.
            EnqueueExceptionInfo(UMLogLevel.Error, exception, tags);
        }

        /// <summary>
        /// 로깅의 치명적 수준 메시지를 출력합니다.
        /// </summary>
        /// <param name="message">로깅할 메시지 정보입니다.</param>
        /// <param name="tags">로깅 시 사용될 추가 태그 정보입니다.</param>
        public static void Critical(object message, params string[] tags)
        {
            EnqueueLogInfo(UMLogLevel.Critical, message, tags);
        }

        /// <summary>
        /// 로깅의 치명적 수준 메시지와 함께 예외 정보를 출력합니다.
        /// </summary>
        /// <param name="exception">로깅 할 예외 정보입니다.</param>
        /// <param name="tags">로깅 시 사용될 추가 태그 정보입니다.</param>
        public static void CriticalException(Exception exception, params string[] tags)
        {
            EnqueueExceptionInfo(UMLogLevel.Critical, exception, tags);
        }

        /// <summary>
        /// 로깅을 출력합니다.
        /// </summary>
        /// <param name="message">로깅할 메시지 정보입니다.</param>
        /// <param name="tags">로깅 시 사용될 추가 태그 정보입니다.</param>
        public static void None(object message, params string[] tags)
        {
            EnqueueLogInfo(UMLogLevel.None, message, tags);
        }

        // 큐에서 로깅 정보를 가져온다.
        private static bool TryDequeueLogInfo(out UMLogInfo logInfo)
        {
            // 큐에 대기 중인 로깅 이벤트가 있다면 정보를 하나 가져온다.
            if (logQueue.Count > 0)
            {
                // This isn't locked itself; Flush calls it while holding lockedObject.
                logInfo = logQueue.Dequeue();
                return true;
            }

            // default leaves every field at its zero value, and Flush stops on the false result
            // without reading it.
            logInfo = default(UMLogInfo);
            return false;
        }

        // 로깅 이벤트를 요청한다.
        private static void EnqueueLogInfo(UMLogLevel logLevel, object message, params string[] tags)
        {
            var now = DateTime.Now;
            // Skipping one frame drops EnqueueLogInfo itself, so frame 0 is the level method and
            // frame 1 is its caller, whose file and line are recorded. GetFileName yields null
            // when no symbol information is available.
            var stackTrace = new StackTrace(1, true);
            var frame = stackTrace.FrameCount >= 2 ? stackTrace.GetFrame(1) : null;

            // Interpolation stores the message's string form rather than the object, and a null
            // message becomes an empty string.
            var logInfo = new UMLogInfo
            {
                DateTime = now,
                LogLevel = logLevel,
                StackTrace = stackTrace,
                Tags = tags,
                Message = $"{message}",
                FileName = frame != null ? frame.GetFileName() : string.Empty,
                LineNumber = frame != null ? frame.GetFileLineNumber() : -1
            };

            // 로깅 큐에 로깅 이벤트를 추가한다.
            lock (lockedObject)
            {
                logQueue.Enqueue(logInfo);
            }

            // 로거 스레드 ID와 요청한 스레드의 ID가 같다면 즉시 로깅 큐를 처리한다.
            if (Thread.CurrentThread.ManagedThreadId == threadID)
            {
                // On the logger thread, the caller waits until every appender has received the
                // entry.
                Flush();
            }
        }

        // 예외 정보 로깅 이벤트를 요청합니다.
        private static void EnqueueExceptionInfo(UMLogLevel logLevel, Exception exception, params string[] tags)
        {
            var now = DateTime.Now;
            // This trace starts where the exception was thrown, with frame 0 as the throwing
            // method. An exception that was never thrown has no frames, which gives an empty file
            // name and line -1. A null exception makes this constructor throw
            // ArgumentNullException.
            var stackTrace = new StackTrace(exception, true);
            var frame = stackTrace.FrameCount >= 1 ? stackTrace.GetFrame(0) : null;

            // StackTrace here is a fresh trace of the logging call, so it and FileName/LineNumber
            // describe different places.
            var logInfo = new UMLogInfo
            {
                DateTime = now,
                LogLevel = logLevel,
                StackTrace = new StackTrace(1, true),
                Tags = tags,
                Message = exception.Message,
                Exception = exception,
                FileName = frame != null ? frame.GetFileName() : string.Empty,
                LineNumber = frame != null ? frame.GetFileLineNumber() : -1
            };

            // 로깅 큐에 로깅 이벤트를 추가한다.
            lock (lockedObject)
            {
                logQueue.Enqueue(logInfo);
            }

            // 로거 스레드 ID와 요청한 스레드의 ID가 같다면 즉시 로깅 큐를 처리한다.
            if (Thread.CurrentThread.ManagedThreadId == threadID)
            {
                Flush();
            }
        }

        #endregion

        /// <summary>
        /// <see cref="UMLogger" />가 플러싱 중인지의 여부를 반환합니다.
        /// </summary>
        internal static bool IsFlushing { get; private set; }
    }
}
