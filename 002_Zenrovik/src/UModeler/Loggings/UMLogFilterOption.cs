/*
 * The optional categories of log entries. An entry logged with one carries the category's name as
 * a tag, so LoggingTags selects it like any other tag.
 */
namespace Zenrovik.UModeler.Loggings
{
    using System;

    /// <summary>
    /// 로깅 이벤트의 선택적 분류를 나타냅니다.
    /// </summary>
    [Flags]
    public enum UMLogFilterOption
    {
        /// <summary>
        /// 분류 없음입니다.
        /// </summary>
        None = 0,

        /// <summary>
        /// Compute Shader 관련 로그입니다.
        /// </summary>
        ComputeShader = 1 << 0
    }
}
