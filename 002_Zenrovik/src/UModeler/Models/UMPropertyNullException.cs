/*
 * Exception for a null property value, built on UMPropertyException. Its constructors supply the
 * default message "Value cannot be null." or a custom one, with an optional property name.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrovik.UModeler.Models
{
    [Serializable]
    public class UMPropertyNullException : UMPropertyException
    {
        public UMPropertyNullException()
            :base("Value cannot be null.")
        {
        }

        public UMPropertyNullException(string propertyName)
            : base("Value cannot be null.", propertyName)
        {
        }

        public UMPropertyNullException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The property name comes first here but is passed to the base after the message, unlike
        /// the (message, innerException) overload.
        /// </summary>
        public UMPropertyNullException(string propertyName, string message)
            : base(message, propertyName)
        {
        }

        protected UMPropertyNullException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
