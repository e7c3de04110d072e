/*
 * The tag names of the UMLogFilterOption categories, for the tags form of the UMLogger methods.
 */
namespace Zenrovik.UModeler.Loggings
{
    /// <summary>
    /// <see cref="UMLogFilterOption" />의 태그 이름을 제공합니다.
    /// </summary>
    public static class LogFilter
    {
        /// <summary>
        /// <see cref="UMLogFilterOption.ComputeShader" />의 태그입니다.
        /// </summary>
        public const string ComputeShader = nameof(UMLogFilterOption.ComputeShader);
    }
}
