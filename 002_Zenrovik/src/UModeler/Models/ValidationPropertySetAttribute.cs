/*
 * Validation-set attribute whose items come from another property of the same object, named in the
 * constructor.
 */
using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 두 이상의 Property들이 지정한 제약 조건들을 만족하도록 검증 범위를 설정합니다.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ValidationPropertySetAttribute : ValidationSetAttribute
    {
        private readonly string propertyName;

        /// <summary>
        /// 새로운 <see cref="ValidationPropertySetAttribute"/>를 초기화합니다.
        /// </summary>
        /// <param name="propertyName">검증 범위 내의 다른 Property 객체의 Property 이름</param>
        public ValidationPropertySetAttribute(string propertyName)
        {
            // Null and empty names are rejected at construction rather than when validation runs.
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (propertyName == string.Empty)
            {
                throw new ArgumentException("An empty string is not allowed.", nameof(propertyName));
            }

            this.propertyName = propertyName;
        }

        protected override IEnumerable OnGetItems(object instance, string propertyName)
        {
            if (instance is Type)
            {
                // A Type passed as instance is logged as an error, and processing continues.
                Debug.LogError(instance);
            }

            // Reads the property named in the constructor, not the propertyName parameter, from
            // the runtime type of instance, searching public and non-public members. Its value is
            // returned when it is IEnumerable; otherwise, including a null value,
            // NotImplementedException is thrown.
            var value = instance.GetType().GetProperty(this.propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(instance);
            if (value is IEnumerable items)
            {
                return items;
            }

            throw new NotImplementedException();
        }
    }
}
