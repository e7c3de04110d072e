/*
 * Validation attribute that accepts an int only if it is a valid index into a collection reached
 * from the owning instance through a property path. The path is split once, in the constructor,
 * and resolved on every check.
 */
using System;
using System.Collections;
using System.Reflection;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ValidationIndexAttribute : ValidationAttribute
    {
        private readonly object[] propertyPaths;

        public ValidationIndexAttribute(string propertyPath)
        {
            PropertyPath = propertyPath ?? throw new ArgumentNullException(nameof(propertyPath));
            propertyPaths = BindingUtility.SplitSourcePath(propertyPath);
        }

        public string PropertyPath { get; }

        /// <summary>
        /// Example: if the path resolves to a list of 3 items, the values 0 to 2 are returned
        /// unchanged and 3 or -1 throws UMPropertyOutOfRangeException. A non-int value, including
        /// null, throws UMPropertyException, and so does a path whose value is not IEnumerable.
        /// </summary>
        protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value)
        {
            if (value is int index)
            {
                IEnumerable enumerable = BindingUtility.GetValue(instance, propertyPaths) as IEnumerable;

                if (enumerable == null)
                {
                    throw new UMPropertyException($"Property '({instance.GetType().FullName}):{PropertyPath}' must have Interface '{typeof(IEnumerable)}' implemented.", propertyInfo.Name);
                }

                int count = GetCount(enumerable);
                if (index < 0 || index >= count)
                {
                    throw new UMPropertyOutOfRangeException("value");
                }

                return value;
            }

            throw new UMPropertyException($"Property '({instance.GetType().FullName}):{propertyInfo.Name}' 의 값은 열거형 값 '({instance.GetType().FullName}):{PropertyPath}' 내에 존재하지 않은 항목입니다.", propertyInfo.Name);
        }

        /// <summary>
        /// ICollection supplies Count directly; any other sequence is counted by enumerating it
        /// once.
        /// </summary>
        private static int GetCount(IEnumerable enumerable)
        {
            if (enumerable is ICollection collection)
            {
                return collection.Count;
            }

            int count = 0;
            foreach (object _ in enumerable)
            {
                unchecked
                {
                    count++;
                }
            }

            return count;
        }
    }
}
