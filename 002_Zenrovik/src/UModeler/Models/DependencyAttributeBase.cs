/*
 * Base of the attributes that tie a member to a dependency: property and event dependencies,
 * property callbacks, scope affections and the managed members. Order sorts the members that one
 * dependency invokes, and SupressWarning silences the naming and access warnings that the
 * attribute collections log for the member.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 의존성 특성(Attribute)의 기본 클래스입니다.
    /// </summary>
    public abstract class DependencyAttributeBase : Attribute
    {
        /// <summary>
        /// 같은 의존성에 묶인 멤버들의 호출 순서입니다.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// 멤버의 이름과 접근 한정자에 대한 경고를 출력하지 않을지의 여부입니다.
        /// </summary>
        public bool SupressWarning { get; set; }
    }
}
