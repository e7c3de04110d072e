using System;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// DependencyEventAttribute 에서 이벤트를 수신 대기하기 위한 대상을 지정하기 위해 사용됩니다.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DependencySourceAttribute : DependencyAttributeBase
    {
        public DependencySourceAttribute()
        {
        }
    }
}
