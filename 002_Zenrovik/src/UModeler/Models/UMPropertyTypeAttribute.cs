/*
 * Class attribute that names the type used to save and load a property's value; the constructor
 * rejects a null type.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 속성의 값을 저장, 로딩하기 위한 타입을 지정합니다.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UMPropertyTypeAttribute : Attribute
    {
        public UMPropertyTypeAttribute(Type propertyType)
        {
            if (propertyType == null)
            {
                throw new ArgumentNullException(nameof(propertyType));
            }

            PropertyType = propertyType;
        }

        public Type PropertyType { get; }
    }
}
