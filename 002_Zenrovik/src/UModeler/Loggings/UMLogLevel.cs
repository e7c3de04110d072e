/*
 * The levels of a log entry, from the most detailed to the most severe. The values rise with the
 * severity, so an appender drops an entry whose level is below its own with a plain < comparison.
 * None is the highest: an appender set to None lets only entries logged through UMLogger.None pass.
 */
namespace Zenrovik.UModeler.Loggings
{
    /// <summary>
    /// 로깅 이벤트의 수준을 나타냅니다.
    /// </summary>
    public enum UMLogLevel
    {
        /// <summary>
        /// 추적 수준입니다.
        /// </summary>
        Trace,

        /// <summary>
        /// 디버그 수준입니다.
        /// </summary>
        Debug,

        /// <summary>
        /// 정보 수준입니다.
        /// </summary>
        Information,

        /// <summary>
        /// 경고 수준입니다.
        /// </summary>
        Warning,

        /// <summary>
        /// 오류 수준입니다.
        /// </summary>
        Error,

        /// <summary>
        /// 치명적 수준입니다.
        /// </summary>
        Critical,

        /// <summary>
        /// 수준 없음입니다.
        /// </summary>
        None
    }
}
