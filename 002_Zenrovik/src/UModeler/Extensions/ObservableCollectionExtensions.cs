/*
 * Bulk add, sync and sort helpers for ObservableCollection that change the collection only through
 * Add, RemoveAt and Move, so each step raises its own change notification. Sync removes, then
 * adds, then reorders to match a target list. The comparison-based Sort builds such a target list
 * and reuses the same reordering.
 */
namespace Zenrovik.UModeler.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// <see cref="ObservableCollection{T}" /> <see langword="class" />를 확장합니다.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        #region Methods

        /// <summary>
        /// 지정된 컬렉션 요소를 컬렉션 끝에 추가합니다.
        /// </summary>
        /// <typeparam name="T">요소의 형식입니다.</typeparam>
        /// <param name="collection">대상 컬렉션입니다.</param>
        /// <param name="enumerable">컬렉션에 추가할 요소입니다.</param>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> enumerable)
        {
            foreach (var item in enumerable)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// 컬렉션의 요소와 순서를 지정된 목록과 같게 맞춥니다.
        /// </summary>
        /// <typeparam name="T">요소의 형식입니다.</typeparam>
        /// <param name="collection">대상 컬렉션입니다.</param>
        /// <param name="itemList">컬렉션이 따를 요소 목록입니다.</param>
        public static void Sync<T>(this ObservableCollection<T> collection, IList<T> itemList)
        {
            // Walking backwards keeps RemoveAt from shifting items not yet visited. Example:
            // collection [A,B,C] with itemList [C,D,A] loses B and gains D to give [A,C,D], and
            // the final Sort moves the items to [C,D,A].
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                var item = collection[i];

                if (!itemList.Contains(item))
                {
                    collection.RemoveAt(i);
                }
            }

            foreach (var item in itemList)
            {
                if (!collection.Contains(item))
                {
                    collection.Add(item);
                }
            }

            collection.Sort(itemList);
        }

        /// <summary>
        /// 지정된 <see cref="ObservableCollection{T}" />을 정렬합니다.
        /// </summary>
        /// <typeparam name="T">요소의 형식입니다.</typeparam>
        /// <param name="collection">대상 컬렉션입니다.</param>
        /// <param name="comparison">요소를 비교하기 위한 정렬 함수입니다.</param>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            // The copy is sorted with List.Sort, which isn't stable, and the result is then
            // applied as Move calls.
            var sortedList = collection.ToList();

            sortedList.Sort(comparison);

            collection.Sort(sortedList);
        }

        /// <summary>
        /// 지정된 <see cref="ObservableCollection{T}" />을 정렬합니다.
        /// </summary>
        /// <typeparam name="T">요소의 형식입니다.</typeparam>
        /// <param name="collection">대상 컬렉션입니다.</param>
        /// <param name="sortList">요소가 정렬된 목록입니다.</param>
        public static void Sort<T>(this ObservableCollection<T> collection, IList<T> sortList)
        {
            foreach (var item in sortList)
            {
                // Items are placed front to back, so earlier positions are already final when a
                // later item moves. Every item of sortList must be in the collection, or IndexOf
                // yields -1 and Move throws.
                var oldIndex = collection.IndexOf(item);
                var newIndex = sortList.IndexOf(item);

                if (oldIndex != newIndex)
                {
                    collection.Move(oldIndex, newIndex);
                }
            }
        }

        #endregion
    }
}
