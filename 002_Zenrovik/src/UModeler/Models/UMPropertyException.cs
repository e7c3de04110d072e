/*
 * The error raised when a value is refused for a property. It carries the name of the property
 * besides the message.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrovik.UModeler.Models
{
    [Serializable]
    public class UMPropertyException : Exception
    {
        public UMPropertyException()
        {
        }

        public UMPropertyException(string message)
            : base(message)
        {
        }

        public UMPropertyException(string message, string propertyName)
            : base(message)
        {
            this.PropertyName = propertyName;
        }

        public UMPropertyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UMPropertyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// 값이 거부된 Property의 이름을 가져옵니다.
        /// </summary>
        public string PropertyName { get; }
    }
}
