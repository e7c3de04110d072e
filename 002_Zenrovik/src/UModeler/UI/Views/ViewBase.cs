/*
 * Lets a view find descendant controls by name: the first FindChild call walks the content tree
 * through per-type collectors and caches every named element in a dictionary, and a content change
 * discards that cache so the next lookup rebuilds it.
 */
using System;
using System.Collections.Generic;
using Zenrovik.UModeler.UI.Controls;

namespace Zenrovik.UModeler.UI.Views
{
	/// <summary>
	/// 다른 컨트롤을 담을 수 있는 단일 항목 컨텐츠 컨트롤을 나타냅니다.
	/// </summary>
	[KeyboardContainer]
	public abstract class ViewBase : ContentControl
	{
		/// <summary>
		/// <see cref="ViewBase.ContentProperty"/>의 값이 변경될 때 발생합니다.
		/// </summary>
		protected override void OnContentChanged(UIElementEventArgs e)
		{
			base.OnContentChanged(e);
			// This is the only place the cache is cleared; changes below the content that do not
			// replace it are not seen by FindChild until then.
			this.childs = null;
		}

		/// <summary>
		/// 지정한 이름을 가진 자식 컨트롤을 찾습니다.
		/// </summary>
		/// <param name="name">찾을 자식의 이름</param>
		/// <returns>지정한 이름을 가진 자식, 찾지 못하면 null</returns>
		protected FrameworkElement FindChild(string name)
		{
			if (this.childs == null)
				this.childs = CollectRecursive(this);

			if (this.childs.ContainsKey(name))
				return this.childs[name];
			return null;
		}

		#region ChildCollection 클래스

		private class ChildCollection : Dictionary<string, FrameworkElement>
		{
		}

		#endregion
		#region CollectRecursive(ViewBase)

		private static ChildCollection CollectRecursive(ViewBase viewBase)
		{
			var childs = new ChildCollection();

			// The view itself is not added by name; only the elements its collector returns and
			// their descendants are indexed.
			var collector = EnsureCollector(viewBase.GetType());
			foreach (var child in collector.GetElements(viewBase))
				CollectRecursive(childs, child);
			return childs;
		}

		#endregion
		#region CollectRecursive(ChildCollection, FrameworkElement)

		private static void CollectRecursive(ChildCollection childs, FrameworkElement frameworkElement)
		{
			// Elements with an empty Name are skipped but still descended into; two elements
			// sharing a name make Dictionary.Add throw ArgumentException.
			if (frameworkElement.Name != String.Empty)
				childs.Add(frameworkElement.Name, frameworkElement);

			var collector = EnsureCollector(frameworkElement.GetType());
			foreach (var child in collector.GetElements(frameworkElement))
				CollectRecursive(childs, child);
		}

		#endregion
		#region EnsureCollector(Type)

		private static ViewBaseElementCollector EnsureCollector(Type elementType)
		{
			// Collectors are built once per runtime type and shared by all views through this
			// static map.
			if (!collectorByType.ContainsKey(elementType))
				collectorByType.Add(elementType, new ViewBaseElementCollector(elementType));
			return collectorByType[elementType];
		}

		#endregion

		private static readonly Dictionary<Type, ViewBaseElementCollector> collectorByType = new Dictionary<Type, ViewBaseElementCollector>();
		private ViewBase.ChildCollection childs;
		private bool isCollecting;
	}
}
