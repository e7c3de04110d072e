/*
 * Marks a property as one that a property context loads, stores and shows. Every named argument
 * is optional: an empty Name, DisplayName, Category, Comment, ShortcutID or Key lets UMUtility and
 * UMPropertyDescriptor fall back to one taken from the property or its class, and DBNull as
 * DefaultValue means the property has no default.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 속성(Property)을 <see cref="UMPropertyContext"/>가 저장, 로딩하는 대상으로 지정합니다.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UMPropertyAttribute : Attribute
    {
        /// <summary>
        /// Property의 이름입니다. 비어 있으면 Property 자신의 이름을 사용합니다.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// 화면에 표시할 이름입니다. 비어 있으면 이름에서 만듭니다.
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// 분류입니다. 비어 있으면 클래스의 <see cref="UMPropertyGroupAttribute.Category"/>를 사용합니다.
        /// </summary>
        public string Category { get; set; } = string.Empty;

        /// <summary>
        /// 설명입니다.
        /// </summary>
        public string Comment { get; set; } = string.Empty;

        /// <summary>
        /// 단축키 ID입니다.
        /// </summary>
        public string ShortcutID { get; set; } = string.Empty;

        /// <summary>
        /// 저장 키입니다. 비어 있으면 'Context.Category.Name'을 사용합니다.
        /// </summary>
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// 값을 옮겨 올 이전 저장 키입니다.
        /// </summary>
        public string OtherKey { get; set; } = string.Empty;

        /// <summary>
        /// 기본값입니다. <see cref="DBNull.Value"/>이면 기본값이 없습니다.
        /// </summary>
        public object DefaultValue { get; set; } = DBNull.Value;

        /// <summary>
        /// 초기화 순서입니다.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// 값을 생성자가 끝난 뒤에 로딩할지의 여부입니다.
        /// </summary>
        public bool IsLazy { get; set; }

        /// <summary>
        /// 먼저 초기화되어야 하는 Property들의 이름입니다.
        /// </summary>
        public string[] DepenencyProperties { get; set; }

        /// <summary>
        /// <see cref="UMPropertyDescriptor"/>를 상속하는 Descriptor 타입의 어셈블리 정규화된 이름입니다.
        /// </summary>
        public string DescriptorTypeName { get; set; }

        /// <summary>
        /// <see cref="DescriptorTypeName"/>의 타입이며, 없으면 'null'입니다.
        /// </summary>
        public Type DescriptorType => DescriptorTypeName == null ? null : Type.GetType(DescriptorTypeName);
    }
}
