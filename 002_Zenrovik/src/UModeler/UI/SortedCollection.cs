/*
 * Keeps items in ascending order by a caller-supplied Comparison. The items are stored in an
 * ObservableCollection, and its change notifications are raised again with this collection as
 * sender. Add inserts at the sorted position, and Move re-sorts one item after its sort key has
 * changed. The collection does not watch its items, so the caller must call Move after changing
 * one. Lookup, removal and containment use the item's equality, not the comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// オブジェクト自身の状態を変更した際に、要素を並び替える機能を備えたコレクションを表します。
    /// </summary>
    public class SortedCollection<T> : IEnumerable<T>, INotifyCollectionChanged, INotifyPropertyChanged {
        private readonly Comparison<T> comparison;
        private readonly ObservableCollection<T> itemList = new ObservableCollection<T>();

        /// <summary>
        /// 指定した比較子を使用して<see cref="SortedCollection{T}"/>クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="comparison">
        /// 比較に使用する<see cref="Comparison{T}"/>。
        /// </param>
        public SortedCollection(Comparison<T> comparison) {
            // A null comparison fails here rather than at the first Add.
            this.comparison = comparison ?? throw new ArgumentNullException("comparison");

            itemList.CollectionChanged += (s, e) => OnCollectionChanged(e);

            // ObservableCollection exposes PropertyChanged publicly only through the interface, so
            // the subscription goes through this cast.
            if (itemList is INotifyPropertyChanged instance) {
                instance.PropertyChanged += (s, e) => OnPropertyChanged(e);
            }
        }

        /// <summary>
        /// このインスタンスのコレクションが変化したときに実行されます。
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// プロパティの値が変更されると発生します。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// このインスタンスへ<typeparamref name="T"/>を追加します。
        /// </summary>
        public void Add(T item) {
            // Scans from the end and stops at the last item that is not greater than the new one,
            // so equal items keep their insertion order. For [1, 3, 5] and a new 3, the 5 moves
            // index to 2, the existing 3 stops the scan, and the result is [1, 3, 3, 5]. An empty
            // list inserts at 0.
            var index = itemList.Count;

            for (var i = itemList.Count - 1; i >= 0; i--) {
                var other = itemList[i];

                if (comparison(item, other) >= 0) {
                    break;
                }

                index = i;
            }

            itemList.Insert(index, item);
        }

        /// <summary>
        /// 指定された項目の最初の出現を<see cref="SortedCollection{T}"/>全体から検索します。
        /// </summary>
        /// <param name="item">
        /// <see cref="SortedCollection{T}"/>に探す<typeparamref name="T"/>。
        /// </param>
        /// <returns>
        /// 指定したオブジェクトの最初の場所の0以上のインデックス。
        /// <paramref name="item"/><typeparamref name="T"/>が見つからない場合は、-1。
        /// </returns>
        public int IndexOf(T item) {
            return itemList.IndexOf(item);
        }

        /// <summary>
        /// このインスタンスから<typeparamref name="T"/>を削除します。
        /// </summary>
        /// <param name="item">
        /// <see cref="SortedCollection{T}"/>から削除する<typeparamref name="T"/>。
        /// </param>
        /// <returns>
        /// <paramref name="item"/><typeparamref name="T"/>があった場合はtrue、なかった場合falseが返されます。
        /// </returns>
        public bool Remove(T item) {
            return itemList.Remove(item);
        }

        /// <summary>
        /// 指定された項目をコレクション内の正しい位置に移動します。
        /// </summary>
        /// <param name="item">
        /// <see cref="SortedCollection{T}"/>内で正しい位置に移動する<typeparamref name="T"/>。
        /// </param>
        public void Move(T item) {
            // The item's own slot never stops the scan, because the Equals test skips it. Example:
            // in [1, 4, 5, 7] the 5 is changed to 2. Scanning 7, the item itself and 4 moves
            // newIndex down to 1, the 1 stops the scan, and Move(2, 1) yields [1, 2, 4, 7].
            var oldIndex = itemList.IndexOf(item);
            var newIndex = itemList.Count - 1;

            for (var i = newIndex; i >= 0; i--) {
                var other = itemList[i];

                if (!Equals(item, other) && (comparison(item, other) >= 0)) {
                    break;
                }
                newIndex = i > oldIndex ? i - 1 : i;
            }

            // When the item is already in place, the Move and its change notification are skipped.
            if (oldIndex != newIndex) {
                itemList.Move(oldIndex, newIndex);
            }
        }

        /// <summary>
        /// 指定した項目がコレクション内に存在するかどうかを確認します。
        /// </summary>
        /// <param name="item">
        /// <see cref="SortedCollection{T}"/>内を調べる<typeparamref name="T"/>。
        /// </param>
        /// <returns>
        /// <paramref name="item"/><typeparamref name="T"/>が見つかった場合はtrue、見つからない場合falseが返されます。
        /// </returns>
        public bool Contains(T item) {
            return itemList.Contains(item);
        }

        /// <summary>
        /// 指定したインデックスにある要素を取得します。
        /// </summary>
        /// <returns>
        /// コレクション内の指定されたインデックスにある要素。
        /// </returns>
        public T this[int index] {
            get { return itemList[index]; }
        }

        /// <summary>
        /// 要素の数を取得します。
        /// </summary>
        /// <returns>
        /// コレクション内に存在する要素の数。
        /// </returns>
        public int Count {
            get { return itemList.Count; }
        }

        /// <summary>
        /// <see cref="CollectionChanged"/>を発生させます。
        /// </summary>
        /// <param name="e">
        /// イベント データを格納している<see cref="NotifyCollectionChangedEventArgs"/> 。
        /// </param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// <see cref="PropertyChanged"/>を発生させます。
        /// </summary>
        /// <param name="e">
        /// イベント データを格納している<see cref="PropertyChangedEventArgs"/> 。
        /// </param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
            PropertyChanged?.Invoke(this, e);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            foreach (var item in itemList) {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            foreach (var item in itemList) {
                yield return item;
            }
        }
    }
}
