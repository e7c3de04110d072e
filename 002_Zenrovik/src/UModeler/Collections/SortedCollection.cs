/*
 * Keeps its items ordered by a caller-supplied comparison, stored in an inner ObservableCollection
 * whose change events are re-raised with this collection as sender. Add finds the insertion point
 * by scanning from the end, and Move re-positions an item whose sort key has changed. The indexer
 * is read-only, so order only changes through these methods. Lookup, removal and containment use
 * the inner list's default equality, not the comparison.
 */
namespace Zenrovik.UModeler.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>
    /// 정렬된 <see cref="ICollection{T}" /> 컬렉션을 나타냅니다.
    /// </summary>
    /// <typeparam name="T">컬렉션 요소의 형식입니다.</typeparam>
    public class SortedCollection<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Fields

        // 비교에 사용될 함수
        private readonly Comparison<T> comparison;

        // 정렬된 목록
        private readonly ObservableCollection<T> itemList = new ObservableCollection<T>();

        #endregion
        
        #region Constructors

        /// <summary>
        /// <see cref="SortedCollection{T}" />의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="comparison">요소를 비교하는 데 사용하는 비교 함수입니다.</param>
        public SortedCollection(Comparison<T> comparison)
        {
            // A null comparison fails here rather than at the first Add.
            this.comparison = comparison ?? throw new ArgumentNullException(nameof(comparison));

            this.itemList.CollectionChanged += (s, e) =>
            {
                this.CollectionChanged?.Invoke(this, e);
            };

            // ObservableCollection implements INotifyPropertyChanged explicitly, so its event is
            // reached through the interface.
            if (this.itemList is INotifyPropertyChanged notifyPropertyChanged)
            {
                notifyPropertyChanged.PropertyChanged += (s, e) =>
                {
                    this.PropertyChanged?.Invoke(this, e);
                };
            }
        }

        #endregion

        #region Properties

        // 컬렉션에 포함된 개체의 수를 가져옵니다.
        public int Count => itemList.Count;

        #endregion

        #region Indexers

        /// <summary>
        /// 지정된 인덱스에 있는 요소를 가져옵니다.
        /// </summary>
        /// <param name="index">가져올 요소의 인덱스입니다.</param>
        /// <returns>지정된 인덱스에 있는 <typeparamref name="T" />입니다.</returns>
        public T this[int index] => this.itemList[index];

        #endregion

        #region Events

        /// <summary>
        /// 컬렉션이 변경되었을 때 발생합니다.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// 컬렉션의 속성이 변경되었을 때 발생합니다.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region ICollection 멤버

        // 지정된 요소를 추가합니다.
        public void Add(T item)
        {
            // 리스트 끝에서부터 요소를 오름차순으로 체크한다.
            var index = this.itemList.Count;
            // The insertion point moves left past every item that compares greater and stops at
            // the first item that is less or equal, so equal items keep their arrival order.
            // Example: adding 3 to [1,3,5] checks 5 (index becomes 2), then 3 (compare is 0,
            // stop), giving [1,3,3,5]. An empty list inserts at 0.
            for (var i = this.itemList.Count - 1; i >= 0; i--)
            {
                var listItem = this.itemList[i];
                if (this.comparison(item, listItem) >= 0)
                {
                    break;
                }

                index = i;
            }

            this.itemList.Insert(index, item);
        }

        // 지정된 요소의 인덱스를 반환합니다.
        public int IndexOf(T item)
        {
            return this.itemList.IndexOf(item);
        }

        // 지정된 요소를 제거합니다.
        public bool Remove(T item)
        {
            // Removes the first entry that is equal by default equality. The comparison plays no
            // part, and the remaining items stay in order.
            return this.itemList.Remove(item);
        }

        /// <summary>
        /// 지정된 요소를 정렬 순서에 맞는 위치로 이동합니다.
        /// </summary>
        /// <param name="item">이동할 요소입니다.</param>
        public void Move(T item)
        {
            var index = this.itemList.IndexOf(item);
            var newIndex = this.itemList.Count - 1;
            // The item itself is skipped by Equals so it can't stop the scan, and it must already
            // be in the list, since IndexOf returns -1 otherwise. Example: in [1,4,2,8], where 2
            // came from a changed key, the scan passes 8, the item and 4, then stops at 1, and
            // Move(2, 1) gives [1,2,4,8].
            for (var i = newIndex; i >= 0; i--)
            {
                var listItem = this.itemList[i];
                if (!Equals(item, listItem) && this.comparison(item, listItem) >= 0)
                {
                    break;
                }

                newIndex = i > index ? i - 1 : i;
            }

            if (index != newIndex)
            {
                this.itemList.Move(index, newIndex);
            }
        }

        /// <summary>
        /// 지정된 요소가 컬렉션에 있는지 여부를 결정합니다.
        /// </summary>
        /// <param name="item">
        /// <see cref="ICollection{T}" />에서 찾을 개체입니다.
        /// </param>
        /// <returns>
        /// <paramref name="item" />을(를) 찾으면 true이고, 그렇지 않은 경우
        /// false입니다.
        /// </returns>
        public bool Contains(T item)
        {
            return this.itemList.Contains(item);
        }

        /// <summary>
        /// 모든 요소를 제거합니다.
        /// </summary>
        public void Clear()
        {
            this.itemList.Clear();
        }

        #endregion

        #region Ignore Member

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            this.itemList.CopyTo(array, arrayIndex);
        }

        bool ICollection<T>.IsReadOnly => false;

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // Enumeration runs over the inner list, so changing the collection mid-loop throws
            // InvalidOperationException.
            foreach (var item in this.itemList)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in this.itemList)
            {
                yield return item;
            }
        }

        #endregion
    }
}
