namespace Zenrovik.UModeler.Loggings
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// 로깅 이벤트 정보에 대한 추가 정보를 제공합니다.
    /// </summary>
    public struct UMLogInfo
    {
        #region Properties

        /// <summary>
        /// 로깅 이벤트의 <see cref="UMLogLevel" />을 가져오거나 설정합니다.
        /// </summary>
        public UMLogLevel LogLevel { get; set; }

        /// <summary>
        /// 로깅이 시작된 위치에 대한 스택 추적 정보를 가져오거나 설정합니다.
        /// </summary>
        public StackTrace StackTrace { get; set; }

        /// <summary>
        /// 로깅이 시작된 위치에 대한 파일 이름을 가져오거나 설정합니다.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 로깅이 시작된 위치에 대한 파일 라인 번호를 가져오거나 설정합니다.
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// 로깅이 실행된 위치에 대한 태그 정보를 가져오거나 설정합니다.
        /// </summary>
        public string[] Tags { get; set; }

        /// <summary>
        /// 로깅 이벤트에 표시되는 메시지를 가져오거나 설정합니다.
        /// </summary>
        public object Message { get; set; }

        /// <summary>
        /// 로깅 이벤트의 예외를 가져오거나 설정합니다.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// 로깅 이벤트가 발생한 날짜와 시간 정보를 가져오거나 설정합니다.
        /// </summary>
        public DateTime DateTime { get; set; }

        #endregion
    }
}
