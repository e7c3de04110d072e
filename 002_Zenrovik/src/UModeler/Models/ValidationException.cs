/*
 * Exception for validation failures, carrying a message and optionally the exception that caused
 * it.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    public class ValidationException : System.SystemException
    {
        public ValidationException(string message) : base(message) { }
        public ValidationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
