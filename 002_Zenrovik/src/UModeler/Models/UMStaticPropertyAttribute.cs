using System;
using System.Linq;

using Zenrovik.UModeler.Loggings;

using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 정적 <see cref="UMPropertyDescriptor"/>을 통해 정적 Property 정보를 Editor측에 전달합니다.
    /// 
    /// 대상 타입 'StaticType'는 정적 클래스(Static Class)이어야 합니다.
    /// </summary>
    /// <remarks>
    /// <para>Editor에서 <see cref="NonUMappedPropertyAttribute"/>를 이용한 기능 구현이 되어있지 않으면 이 특성(Attribute)을 사용할 수 없음.</para>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class UMStaticPropertyAttribute : Attribute
    {
        /// <summary>
        /// 새로운 <see cref="UMStaticPropertyAttribute"/> 객체를 순차적으로 전달할 <see cref="UMPropertyDescriptor"/> 인자 초기화합니다.
        /// </summary>
        /// <param name="typeName">
        /// 이 형식의 어셈블리 정규화된 이름입니다.
        /// 지정된 형식이 현재 어셈블리에 없으면 이름에 어셈블리 이름을 포함할 수 있습니다.
        /// 어셈블리가 서명된 경우 지정된 형식이 서명받지 않은 어셈블리에 없으면 이름은 강력한 이름을 포함해야 합니다.
        /// </param>
        /// <param name="propertyNames">
        /// 타입에서 선언한 Property들의 이름으로 형식은 <see cref="string"/>입니다.
        /// </param>
        public UMStaticPropertyAttribute(string typeName, params string[] propertyNames)
            : this(Type.GetType(typeName), propertyNames)
        {
        }

        /// <summary>
        /// 새로운 <see cref="UMStaticPropertyAttribute"/> 객체를 순차적으로 전달할 <see cref="UMPropertyDescriptor"/> 인자 초기화합니다.
        /// </summary>
        /// <param name="staticType">
        /// 정적 클래스 타입을 지정합니다.
        /// </param>
        /// <param name="propertyNames">
        /// 타입에서 선언한 Property들의 이름으로 형식은 <see cref="string"/>입니다.
        /// </param>
        public UMStaticPropertyAttribute(Type staticType, params string[] propertyNames)
        {
            if (staticType == null)
            {
                throw new ArgumentNullException(nameof(staticType));
            }

            if (staticType.GetConstructor(Type.EmptyTypes) == null && staticType.IsAbstract && staticType.IsSealed)
            {
                this.StaticType = staticType;
                this.TypeName = staticType.AssemblyQualifiedName;
            }
            else
            {
                throw new ArgumentException($"Type '{staticType}' must be static.");
            }

            this.PropertyNames = propertyNames;
        }

        /// <summary>
        /// 타입의 어셈블리 정규화된 이름을 가져옵니다.
        /// </summary>
        public string TypeName { get; }

        /// <summary>
        /// 타입에서 선언한 Property들의 이름입니다.
        /// </summary>
        public string[] PropertyNames { get; }

        internal bool Verify(UMPropertyDescriptor descriptor)
        {
            return this.PropertyNames.Any() == false || this.PropertyNames.Contains(descriptor.Name);
        }

        internal Type StaticType { get; }
    }
}
