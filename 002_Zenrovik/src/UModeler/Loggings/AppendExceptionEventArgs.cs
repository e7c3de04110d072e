/*
 * Carries one failed delivery for the logger's error event: the appender that threw, the log entry
 * it was given and the exception it raised.
 */
namespace Zenrovik.UModeler.Loggings
{
    using System;

    /// <summary>
    /// <see cref="ILogAppender.Append"/> 중 예외가 발생했을 때의 이벤트 정보를 제공합니다. 이 클래스는 상속할 수 없습니다.
    /// </summary>
    public sealed class AppendExceptionEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// <see cref="AppendExceptionEventArgs" />의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="appender"><see cref="ILogAppender" />입니다.</param>
        /// <param name="logInfo">로깅 이벤트 정보입니다.</param>
        /// <param name="exception">로깅 이벤트의 예외입니다.</param>
        public AppendExceptionEventArgs(ILogAppender appender, UMLogInfo logInfo, Exception exception)
        {
            // Appender and exception must be non-null. logInfo is a struct, so its fields are
            // copied, though its Tags array, StackTrace and Exception remain shared references.
            this.Appender = appender ?? throw new ArgumentNullException(nameof(appender));
            this.LogInfo = logInfo;
            this.Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }

        #endregion

        #region Properties

        /// <summary>
        /// 로깅에서 예외가 발생한 <see cref="ILogAppender" />를 가져옵니다.
        /// </summary>
        public ILogAppender Appender { get; }

        /// <summary>
        /// 로깅 이벤트 정보를 가져옵니다.
        /// </summary>
        public UMLogInfo LogInfo { get; }

        /// <summary>
        /// 로깅 이벤트의 예외를 가져옵니다.
        /// </summary>
        public Exception Exception { get; }

        #endregion
    }
}
