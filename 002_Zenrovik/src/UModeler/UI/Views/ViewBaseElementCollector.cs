/*
 * Resolves, once per element type, the properties named by ViewBaseScopeAttribute on that type or
 * its base types, then reads them on demand to list the child elements that name lookup descends
 * into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenrovik.UModeler.UI.Views
{
	/// <summary>
	/// 모델 뷰의 정형 구문법을 위해 대상이 되는 UI 요소를 수집하는 컬렉터
	/// </summary>
	internal class ViewBaseElementCollector
	{
		private readonly PropertyInfo[] propertyInfos;

		public ViewBaseElementCollector(Type elementType)
		{
			if (elementType == null)
				throw new ArgumentNullException(nameof(elementType));

			var viewBaseScopeAttributes = elementType.GetCustomAttributes(typeof(ViewBaseScopeAttribute), true);
			var propertyInfos = new List<PropertyInfo>(viewBaseScopeAttributes.Length);
			foreach (var viewBaseScopeAttribute in viewBaseScopeAttributes.Cast<ViewBaseScopeAttribute>())
			{
				var propInfo = elementType.GetProperty(viewBaseScopeAttribute.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
				// A name that matches no public or non-public instance property fails
				// construction, so in ViewBase the error surfaces on the first FindChild that
				// reaches this type.
				if (propInfo == null)
					throw new ArgumentException($"Property '{viewBaseScopeAttribute.PropertyName}' does not exist in '{elementType}'.");

				propertyInfos.Add(propInfo);
			}

			this.ElementType = elementType;
			this.propertyInfos = propertyInfos.ToArray();
		}

		public Type ElementType { get; }

		/// <summary>
		/// 뷰에서 정형 구문법을 위해 대상이 되는 UI 요소를 가져옵니다.
		/// </summary>
		public IEnumerable<FrameworkElement> GetElements(FrameworkElement frameworkElement)
		{
			foreach (var property in this.propertyInfos)
			{
				var value = property.GetValue(frameworkElement);

				// A property may hold one element or a sequence of elements; null or any other
				// value adds nothing. Values are read lazily, as the caller enumerates.
				if (value is FrameworkElement targetElement)
					yield return targetElement;
				else if (value is IEnumerable<FrameworkElement> elements)
				{
					foreach (var element in elements)
						yield return element;
				}
			}
		}
	}
}
