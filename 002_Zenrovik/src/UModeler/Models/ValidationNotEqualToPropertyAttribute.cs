/*
 * Property attribute that reuses ValidationEqualToPropertyAttribute with the given property path
 * and sets the inherited Inverse flag to true.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 부정문
    /// 같지 않음
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ValidationNotEqualToPropertyAttribute : ValidationEqualToPropertyAttribute
    {
        public ValidationNotEqualToPropertyAttribute(string propertyPath) : base(propertyPath)
        {
            Inverse = true;
        }
    }
}
