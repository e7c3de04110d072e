/*
 * Holds an ordered list of TriggerAction objects that the owner object given at construction can
 * freeze. Lock and Unlock must be called with an object equal to that owner, and the two calls
 * must alternate. While the list is locked, Add, Clear and Remove throw, but Contains, the
 * indexer, Count and enumeration keep working.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// 型<see cref="TargetType"/>と<see cref="TriggerAction"/>のリストに格納されるにあるオブジェクトです。
    /// </summary>
    public sealed class ActionCollection : IEnumerable<TriggerAction> {
        private readonly Type elementType;
        /// <summary>
        /// This owner token is compared with object.Equals in Lock and Unlock, so only a caller
        /// passing an equal object can change the lock state.
        /// </summary>
        private readonly object obj;
        private readonly List<TriggerAction> actionList = new List<TriggerAction>();

        /// <summary>
        /// Starts false, so a new collection can be edited until its owner locks it.
        /// </summary>
        private bool isLocked;

        /// <summary>  
        /// 指定した要素型を使用して<see cref="ActionCollection"/>クラスの新しいインスタンスを初期化します。  
        /// </summary>  
        /// <param name="elementType">コレクションに含むことができる<see cref="TriggerAction"/>の<see cref="Type"/>。elementTypeと<see cref="TriggerAction"/>が同じでない場合、<see cref="TriggerAction.TargetType"/>が<paramref name="elementType"/>に割り当てれないと<see cref="TriggerAction"/>を追加できません。</param>  
        /// <param name="obj">このコレクションの作成者を識別する<see cref="object"/>(通常は、コレクションが作成された<see cref="FrameworkElement.TriggerActions"/>オブジェクト)。</param>
        public ActionCollection(Type elementType, object obj) {
            this.elementType = elementType ?? throw new ArgumentNullException("elementType");
            this.obj = obj ?? throw new ArgumentNullException("obj");
        }

        /// <summary>
        /// <see cref="FrameworkElement"/>を変更したときの<see cref="TriggerAction"/>リストが変わらないようにロックします。
        /// </summary>
        public void Lock(object obj) {
            // A second Lock without an Unlock between them throws, so lock calls cannot nest.
            if (isLocked) {
                throw new InvalidOperationException("already locked");
            }

            // The owner is checked after the state test, so calling Lock twice with a wrong owner
            // reports the state error first.
            if (!Equals(this.obj, obj)) {
                throw new ArgumentException("invalid obj", "obj");
            }

            isLocked = true;
        }

        /// <summary>
        /// <see cref="FrameworkElement"/>を変更して配下の子要素で<see cref="TriggerAction"/>の<see cref="TriggerAction.TargetType"/>と<see cref="ActionCollection"/>と一致する要素があるかを確認するパースが始まった時に<see cref="TriggerAction"/>を集める<see cref="ActionCollection"/>のロックを解除します。
        /// </summary>
        public void Unlock(object obj) {
            if (!isLocked) {
                throw new InvalidOperationException("already unlocked");
            }

            if (!Equals(this.obj, obj)) {
                throw new ArgumentException("invalid obj", "obj");
            }

            isLocked = false;
        }

        /// <summary>
        /// リストに<see cref="TriggerAction"/>を追加を行います。
        /// </summary>
        /// <param name="action">追加したい<see cref="TriggerAction"/>。リストに<see cref="TriggerAction"/>はすでに追加されていないことが推奨されます。</param>
        public void Add(TriggerAction action) {
            if (isLocked) {
                throw new InvalidOperationException("locked");
            }

            if (action == null) {
                throw new ArgumentNullException("action");
            }

            // Duplicates are accepted: the same action added twice appears at two indices and is
            // enumerated twice.
            actionList.Add(action);
        }

        /// <summary>
        /// リストを空にします。
        /// </summary>
        public void Clear() {
            if (isLocked) {
                throw new InvalidOperationException("locked");
            }

            actionList.Clear();
        }

        /// <summary>
        /// リストに指定した<see cref="TriggerAction"/>があるかを返します。
        /// </summary>
        /// <param name="action">検索する<see cref="TriggerAction"/>。</param>
        /// <returns>
        /// <paramref name="action"/>が見つかった場合はtrue、見つからない場合はfalseが返されます。
        /// </returns>
        public bool Contains(TriggerAction action) {
            return actionList.Contains(action);
        }

        /// <summary>
        /// リストから<see cref="TriggerAction"/>を削除します。
        /// </summary>
        /// <param name="action">削除したい<see cref="TriggerAction"/>のインスタンス。</param>
        public void Remove(TriggerAction action) {
            // Checks the lock but not null. An action that is not present is ignored without
            // error, and when an action was added more than once only its first occurrence is
            // removed.
            if (isLocked) {
                throw new InvalidOperationException("locked");
            }

            actionList.Remove(action);
        }

        /// <summary>
        /// 指定したインデックスの要素を取得します。
        /// <para>インデックスは要素を挿入した順;最後に挿入した要素は一番大きいインデックスになる。</para>
        /// </summary>
        public TriggerAction this[int index] {
            // Indices follow insertion order, shifted down by earlier removals. An index out of
            // range throws from the underlying List.
            get { return actionList[index]; }
        }

        /// <summary>
        /// リストに要素の数を取得します。
        /// </summary>
        public int Count {
            get { return actionList.Count; }
        }

        /// <summary>
        /// <see cref="TriggerAction"/>リストがロックされているかを取得します。
        /// </summary>
        public bool IsLocked {
            get { return isLocked; }
        }

        /// <summary>
        /// Enumerates the list directly, so adding or removing during a foreach makes the List
        /// enumerator throw on its next step.
        /// </summary>
        IEnumerator<TriggerAction> IEnumerable<TriggerAction>.GetEnumerator() {
            foreach (var item in actionList) {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            foreach (var item in actionList) {
                yield return item;
            }
        }
    }
}
