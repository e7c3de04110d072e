/*
 * Switches the root between shown as row 0 and held aside in the root field. A collection built
 * from a hierarchy starts with its root shown. Both operations throw InvalidOperationException on
 * a collection made by the key constructor, or when the root is already in the requested state.
 */
using System;

namespace Zenrovik.UModeler.UI
{
	public abstract partial class HierarchyCollection<T>
	{
		/// <summary>
		/// True whenever no root is being held aside, which includes collections that never had
		/// one.
		/// </summary>
		public bool IsRootVisible
		{
			get { return this.root == null; }
		}

		public T Root
		{
			get { return this.root; }
		}

		public void ShowRoot()
		{
			if (this.key != null)
				throw new InvalidOperationException(string.Format("빈 컬렉션에서는 메소드 '{0}' 을(를) 실행할 수 없습니다.", nameof(ShowRoot)));

			if (this.root == null)
				throw new InvalidOperationException(string.Format("이미 루트 객체가 보여짐 상태이기 때문에 '{0}' 을(를) 실행할 수 없습니다.", nameof(ShowRoot)));

			var root = this.root;

			if (!root.IsExpanded)
			{
				this.RemoveChilds(root);
			}

			// The watch on the Childs collection is dropped before the root is inserted, because
			// OnItemAdded attaches it again and the dictionary would reject a duplicate key.
			this.DetachChildsEvent(root);
			this.itemList.Insert(0, root);
			this.OnItemAdded(root);
			this.InvokeCollectionChangedEvent(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
				System.Collections.Specialized.NotifyCollectionChangedAction.Add, root, 0));

			this.root = null;
		}

		public void HideRoot()
		{
			if (this.key != null)
				throw new InvalidOperationException(string.Format("빈 컬렉션에서는 메소드 '{0}' 을(를) 실행할 수 없습니다.", nameof(HideRoot)));

			if (this.root != null)
				throw new InvalidOperationException(string.Format("이미 루트 객체가 가려짐 상태이기 때문에 '{0}' 을(를) 실행할 수 없습니다.", nameof(HideRoot)));

			// Assumes the root is on row 0. OnItemRemoved stops watching its Childs, and
			// AttachChildsEvent then resumes that watch, so changes to its children are still
			// tracked while it is hidden.
			var root = this.itemList[0];

			this.itemList.RemoveAt(0);
			this.OnItemRemoved(root);
			this.InvokeCollectionChangedEvent(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
				System.Collections.Specialized.NotifyCollectionChangedAction.Remove, root, 0));

			this.AttachChildsEvent(root);

			if (!root.IsExpanded)
			{
				this.AddChilds(root);
			}

			this.root = root;
		}
	}
}
