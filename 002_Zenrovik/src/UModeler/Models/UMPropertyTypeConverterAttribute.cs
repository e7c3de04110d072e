using System;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 속성의 값을 저장, 로딩하기 위한 타입 컨버터 입니다.<br />
    /// 대상 값이 <see cref="UnityEngine.Object"/> 일 경우 <see cref="UM.UMPropertyTypeAttribute"/> 를 사용해 별도의 Json <br />
    /// 파일을 생성해 각 값들을 별도로 저장하지만, <see cref="UM.UMPropertyTypeConverterAttribute"/> 가 적용된 경우<br />
    /// 해당 속성이 저장되는 Json 파일에 각 값이 인라인 형태로 저장됩니다.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UMPropertyTypeConverterAttribute : Attribute
    {
        public UMPropertyTypeConverterAttribute(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            Type = type ?? throw new ArgumentNullException();
        }

        public Type Type { get; }
    }
}
