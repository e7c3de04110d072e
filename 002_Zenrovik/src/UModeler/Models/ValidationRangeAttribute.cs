/*
 * Limits float or int properties to a range between Min and Max. The bounds are checked when the
 * attribute is constructed, and values outside them are clamped to the nearest bound.
 */
using System;
using System.Reflection;
using Zenrovik.UModeler.UI.Data;
using RangeInt = Zenrovik.UModeler.UI.Data.RangeInt;
using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ValidationRangeAttribute : ValidationAttribute
    {
        public ValidationRangeAttribute(float min, float max)
        {
            // Equal bounds are rejected as well, so Max is always strictly greater than Min.
            if (min >= max)
            {
                throw new UMPropertyOutOfRangeException("The minimum value 'min' must be less than the maximum value 'max'.", nameof(min));
            }

            this.Min = min;
            this.Max = max;
        }

        public float Min { get; }
        public float Max { get; }

        public static explicit operator RangeInt(ValidationRangeAttribute validationRangeAttribute)   // 명시적 타입 변환
        {
            // The bounds go through their round-trip text and int.Parse, so they must be whole
            // numbers. A bound such as 0.5 produces text that int.Parse rejects with
            // FormatException.
            string SMIN = validationRangeAttribute.Min.ToString("R");
            string SMAX = validationRangeAttribute.Max.ToString("R");
            int min = int.Parse(SMIN);
            int max = int.Parse(SMAX);

            // The second argument is the span, not the upper bound: Min 2 and Max 10 give
            // RangeInt(2, 8).
            return new RangeInt(min, max - min);
        }

        public static explicit operator RangeFloat(ValidationRangeAttribute validationRangeAttribute)   // 명시적 타입 변환
        {
            return new RangeFloat(validationRangeAttribute.Min, validationRangeAttribute.Max - validationRangeAttribute.Min);
        }

        protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value)
        {
            // The int branch rounds the lower bound up and the upper bound down. With Min 1.5 the
            // value 1 is below it and comes back as 2.
            if (value is int _value)
            {
                if (_value < Min)
                {
                    return Mathf.CeilToInt(Min);
                }
                else if (_value > Max)
                {
                    return Mathf.FloorToInt(Max);
                }

                return _value;
            }
            else if (value is float fValue)
            {
                if (fValue < Min)
                {
                    return Min;
                }
                else if (fValue > Max)
                {
                    return Max;
                }

                return value;
            }

            // Any value that is neither int nor float, such as a double, is rejected.
            throw new NotSupportedException();
        }
    }
}
