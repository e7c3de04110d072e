/*
 * Read-only collection of UMPropertyDescriptor objects, looked up by name or by position. The
 * constructor copies the given array into an OrderedDictionary keyed by each descriptor's Name.
 * Index access and enumeration therefore follow the array's order, and name lookups use the same
 * store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// 全て<see cref="UMPropertyDescriptor"/>のコレクションを表します。
	/// </summary>
	public sealed class UMPropertyDescriptorCollection : IEnumerable<UMPropertyDescriptor> {
		/// <summary>
		/// 名前<see cref="UMPropertyDescriptor"/>辞書。
		/// </summary>
		private readonly OrderedDictionary descriptorByName;

		/// <summary>
		/// 指定したプロパティ記述子でクラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="descriptors">記述子クラスはコレクションに含まれています。</param>
		internal UMPropertyDescriptorCollection(UMPropertyDescriptor[] descriptors) {
			// Add throws for a duplicate or null Name, so every descriptor in the array needs a
			// distinct, non-null name.
			var dictionary = new OrderedDictionary(descriptors.Length);
			foreach (var descriptor in descriptors) {
				dictionary.Add(descriptor.Name, descriptor);
			}

			this.descriptorByName = dictionary;
		}

		/// <summary>
		/// 指定した名前の記述子が含まれているかどうか。
		/// </summary>
		/// <param name="name">キー。</param>
		/// <returns>含まれている場合はtrue。</returns>
		public bool ContainsKey(string name) => descriptorByName.Contains(name);

		/// <summary>
		/// 取得の数。
		/// </summary>
		public int Count => descriptorByName.Count;

		/// <summary>
		/// プロパティ記述子に関する指定されたインデックス。
		/// </summary>
		/// <param name="index">プロパティ記述子の添字。</param>
		/// <returns>指定されたプロパティ。</returns>
		public UMPropertyDescriptor this[int index] {
			get {
				// An index outside 0 to Count - 1 makes OrderedDictionary throw
				// ArgumentOutOfRangeException.
				if (descriptorByName[index] is UMPropertyDescriptor descriptor) {
					return descriptor;
				}

				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// プロパティ記述子の名前を指定します。
		/// </summary>
		/// <param name="name">プロパティ記述子の名前。</param>
		/// <returns>指定されたプロパティ。</returns>
		public UMPropertyDescriptor this[string name] {
			get {
				// OrderedDictionary returns null for a missing key instead of throwing, so the
				// type test fails and KeyNotFoundException is raised here.
				if (descriptorByName[name] is UMPropertyDescriptor descriptor) {
					return descriptor;
				}

				throw new KeyNotFoundException(name);
			}
		}

		/// <summary>
		/// 取得反復子。
		/// </summary>
		/// <returns>反復子。</returns>
		IEnumerator<UMPropertyDescriptor> IEnumerable<UMPropertyDescriptor>.GetEnumerator() {
			// Values are yielded in insertion order, and both enumerators yield the same sequence.
			foreach (var value in descriptorByName.Values) {
				if (value is UMPropertyDescriptor descriptor) {
					yield return descriptor;
				}
			}
		}

		/// <summary>
		/// 取得反復子。
		/// </summary>
		/// <returns>反復子。</returns>
		IEnumerator IEnumerable.GetEnumerator() {
			foreach (var value in descriptorByName.Values) {
				if (value is UMPropertyDescriptor descriptor) {
					yield return descriptor;
				}
			}
		}
	}
}
