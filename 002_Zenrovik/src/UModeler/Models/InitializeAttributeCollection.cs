/*
 * Caches, per type, the members marked with a ManagedAttribute that Predicate admits
 * (CanInitialize set), and runs their initialization on a PropertyInstance. Each cached collection
 * keeps an array of the collections along its parent chain, and Invoke runs every level's members
 * in that array's order. A marked method is invoked with no arguments, and a marked field's value
 * gets BeginInit then EndInit, directly or on each list element. Invoke returns an IDisposable
 * whose Dispose hands the same instance to DisposeAttributeCollection.Invoke, pairing setup with
 * cleanup. Problems with field values are logged rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// 初期化対象の属性を保持するコレクション。
	/// </summary>
	internal sealed class InitializeAttributeCollection : DependencyAttributeCollectionBase<ManagedAttribute> {
		/// <summary>
		/// 型の階層ごとのコレクション。
		/// </summary>
		private readonly InitializeAttributeCollection[] items;

		/// <summary>
		/// クラスの新しいインスタンスを初期化する。
		/// </summary>
		/// <param name="type">コレクションを構築するための対象 <see cref="Type"/>.</param>
		/// <param name="parent">親属性のコレクション。</param>
		private InitializeAttributeCollection(Type type, InitializeAttributeCollection parent) : base(type, parent) {
			// The array has one slot per Depth from 0 to this collection's Depth. Initialize fills
			// it by walking the Parent chain, so this collection lands in the last slot.
			var array = new InitializeAttributeCollection[Depth + 1];
			items = Initialize(array, this);
		}

		/// <summary>
		/// 指定された型のインスタンスを取得する。
		/// </summary>
		/// <param name="type">型。</param>
		/// <returns>型に対応するオブジェクト。</returns>
		public static InitializeAttributeCollection Get(Type type) {
			// The base type is built first through the recursive Get, so its collection exists to
			// serve as parent; each type is constructed once.
			if (!instanceByType.ContainsKey(type)) {
				var parent = type.BaseType != null ? Get(type.BaseType) : null;
				var instance = new InitializeAttributeCollection(type, parent);
				instanceByType.Add(type, instance);
			}

			return instanceByType[type];
		}

		/// <summary>
		/// 指定されたインスタンスの初期化を実行します。
		/// </summary>
		/// <param name="instance">初期化するインスタンス。</param>
		/// <returns>破棄時に後処理を行う<see cref="IDisposable"/>。</returns>
		public static IDisposable Invoke(PropertyInstance instance) {
			var collections = Get(instance.Type);
			// items is ordered by Depth index, so members of collections with a lower Depth run
			// before those of this type.
			foreach (var collection in collections.items) {
				collection.InvokMethod(instance);
			}

			// Dispose on the returned Initializer passes the same instance to
			// DisposeAttributeCollection.Invoke, so a using block around the instance's lifetime
			// pairs initialization with cleanup.
			return new Initializer(instance);
		}

		/// <summary>
		/// 属性が初期化対象かどうかを判定する。
		/// </summary>
		/// <param name="attribute">属性。</param>
		/// <returns>初期化対象でない場合は、false。</returns>
		protected override bool Predicate(ManagedAttribute attribute) => attribute.CanInitialize;

		/// <summary>
		/// 属性を検証する。
		/// </summary>
		/// <param name="attribute">検証対象の属性です。</param>
		/// <param name="memberInfo">検証にメンバーの情報を使用されます。</param>
		/// <exception cref="ValidationException">属性の検証に失敗した場合にスローされる例外です。</exception>
		protected override void OnValidate(ManagedAttribute attribute, MemberInfo memberInfo) {
			// Members that are neither fields nor methods pass without checks.
			if (memberInfo is FieldInfo fieldInfo) {
				// フィールドに適用される
				ValidateFieldInfo(attribute, fieldInfo);
			} else if (memberInfo is MethodInfo methodInfo) {
				// メソッドに適用される
				ValidateMethodInfo(attribute, methodInfo);
			}
		}

		/// <summary>
		/// フィールドに適用された属性を検証する。
		/// </summary>
		/// <param name="attribute">検証対象の属性です。</param>
		/// <param name="fieldInfo">検証にフィールドの情報を使用されます。</param>
		/// <exception cref="ValidationException">属性の検証に失敗した場合にスローされる例外です。</exception>
		private static void ValidateFieldInfo(ManagedAttribute attribute, FieldInfo fieldInfo) {
			// Fieldの型。
			var fieldType = fieldInfo.FieldType;

			var name = $"{fieldInfo.DeclaringType.FullName}.{fieldInfo.Name}";
			var tagName = attribute.GetType().Name;

			// 配列の場合
			if (fieldType.IsArray) {
				var elementType = fieldType.GetElementType();
				if (!typeof(ISupportInitialize).IsAssignableFrom(elementType)) {
					throw new ValidationException($"Field '{name}' is an array, but ElementType '{elementType}' is not of type '{typeof(IList<ISupportInitialize>)}', so Attribute '{tagName}' is not available.");
				}
			}
			// IListかつISupportInitializeで無い
			else if (typeof(IList).IsAssignableFrom(fieldType) && !typeof(ISupportInitialize).IsAssignableFrom(fieldType)) {
				if (fieldType.GenericTypeArguments.Length != 1) {
					throw new ValidationException($"Field '{name}' does not have a GenericType of 1, so Attribute '{tagName}' is not available.");
				}

				if (!typeof(ISupportInitialize).IsAssignableFrom(fieldType.GenericTypeArguments[0])) {
					throw new ValidationException($"Field '{name}' 's GenericType '{fieldType.GenericTypeArguments[0]}' is not of type '{typeof(IList<ISupportInitialize>)}', so Attribute '{tagName}' is not available.");
				}
			} else if (!typeof(ISupportInitialize).IsAssignableFrom(fieldType)) {
				throw new ValidationException($"Field '{name}' does not implement Interface '{typeof(ISupportInitialize)}', so Attribute '{tagName}' is not available.");
			}

			// Every accepted shape must also be a readonly field, checked last.
			if (!fieldInfo.IsInitOnly) {
				// フィールドは読み取り専用である必要があります。
				throw new ValidationException($"Field '{name}' is not read-only, so Attribute '{tagName}' is not available.");
			}
		}

		/// <summary>
		/// メソッドに適用された属性を検証する。
		/// </summary>
		/// <param name="attribute">検証対象の属性です。</param>
		/// <param name="methodInfo">検証にメンバーの情報を使用されます。</param>
		/// <exception cref="ValidationException">属性の検証に失敗した場合にスローされる例外です。</exception>
		private static void ValidateMethodInfo(ManagedAttribute attribute, MethodInfo methodInfo) {
			// 引数リスト。
			var parameters = methodInfo.GetParameters();
			// Method rules here are only no parameters and a void return; no name or access
			// warnings are logged.
			var name = $"{methodInfo.DeclaringType.FullName}.{methodInfo.Name}";

			// 引数リストが空である必要があります。
			if (parameters.Length != 0) {
				throw new ValidationException($"Method '{name}' must have 0 parameters.");
			}

			// メソッドの戻り値の型はvoidである必要があります。
			if (methodInfo.ReturnType != typeof(void)) {
				throw new ValidationException($"Method '{name}' must have a return type of '{typeof(void)}'.");
			}
		}

		/// <summary>
		/// 型の階層ごとのコレクションを、基本型のものから順に配列へ格納する。
		/// </summary>
		/// <param name="array">階層の深さ+1の長さの配列。</param>
		/// <param name="collection">最も派生した型のコレクション。</param>
		/// <returns>格納した配列。</returns>
		private static InitializeAttributeCollection[] Initialize(InitializeAttributeCollection[] array, InitializeAttributeCollection collection) {
			// The as cast ends the walk when Parent is null or is not an
			// InitializeAttributeCollection. Each item is placed at its own Depth index.
			for (var item = collection; item != null; item = item.Parent as InitializeAttributeCollection) {
				array[item.Depth] = item;
			}

			return array;
		}

		/// <summary>
		/// 属性が適用されている全メンバーの初期化を実行する。
		/// </summary>
		/// <param name="instance">実行対象インスタンス。</param>
		private void InvokMethod(PropertyInstance instance) {
			// this[i].Item2 is the member the attribute is applied to; members run in the
			// collection's index order.
			for (var i = 0; i < Count; i++) {
				var memberInfo = this[i].Item2;
				InvokMethod(instance, memberInfo);
			}
		}

		/// <summary>
		/// member<see cref="MemberInfo"/>が<see cref="MethodInfo"/>、<see cref="FieldInfo"/>の場合にメソッドを実行します。
		/// </summary>
		/// <param name="instance">実行対象インスタンス。</param>
		/// <param name="memberInfo">被査定対象のメンバー。</param>
		private void InvokMethod(PropertyInstance instance, MemberInfo memberInfo) {
			// メソッドにかかっている場合
			if (memberInfo is MethodInfo methodInfo) {
				// Methods are invoked through the PropertyInstance with no arguments, matching the
				// zero-parameter rule in ValidateMethodInfo.
				instance.Invoke(methodInfo);
				return;
			}

			// フィールドにかかる場合
			if (memberInfo is FieldInfo fieldInfo) {
				var fullName = $"{fieldInfo.DeclaringType.FullName}.{fieldInfo.Name}";
				var value = instance.GetValue(fieldInfo);

				// ISupportInitializeを実装している場合は初期化を行う
				if (value is ISupportInitialize supportInitialize) {
					supportInitialize.BeginInit();
					supportInitialize.EndInit();
					return;
				}

				// Arrays whose element class implements ISupportInitialize match this branch
				// through array covariance. A List<Foo> does not, because IList<T> is invariant,
				// and falls through to the non-generic IList branch below.
				if (value is IList<ISupportInitialize> itemsArray) {
					for (var i = 0; i < itemsArray.Count; i++) {
						var item = itemsArray[i];
						// A null element is logged and skipped; the remaining elements are still
						// initialized.
						if (item != null) {
							item.BeginInit();
							item.EndInit();
						} else {
							UMLogger.Warning($"The '{i}'th value '{value}' of Field '{fullName}' is null.");
						}
					}

					return;
				}

				// Elements are checked one by one: implementers are initialized, nulls warn, and
				// any other element logs an error without stopping the loop.
				if (value is IList items) {
					for (var i = 0; i < items.Count; i++) {
						var item = items[i];
						if (item is ISupportInitialize supportInitializeItem) {
							supportInitializeItem.BeginInit();
							supportInitializeItem.EndInit();
						} else if (item == null) {
							UMLogger.Warning($"The '{i}'th value '{value}' of Field '{fullName}' is null.");
						} else {
							UMLogger.Error($"The '{i}' th value '{value}' of Field '{fullName}' does not implement Interface '{nameof(ISupportInitialize)}'.");
						}
					}

					return;
				}

				// Every type test above fails for null, so an unassigned field ends here with a
				// warning.
				if (value == null) {
					UMLogger.Warning($"Field '{fullName}' is null.");
					return;
				}

				// Any other value is logged as an error; nothing is thrown, so the remaining
				// members still run.
				UMLogger.Error($"Field '{fullName}' does not implement Interface '{nameof(ISupportInitialize)}'.");
			}
		}

		/// <summary>
		/// 型ごとのインスタンスの辞書。
		/// </summary>
		private static readonly Dictionary<Type, InitializeAttributeCollection> instanceByType = new Dictionary<Type, InitializeAttributeCollection>();

		/// <summary>
		/// 初期化の完了時に後処理を行う<see cref="IDisposable"/>実装。
		/// </summary>
		private class Initializer:IDisposable {
			/// <summary>
			/// 対象のインスタンス。
			/// </summary>
			private readonly PropertyInstance instance;

			/// <summary>
			/// コンストラクタ。
			/// </summary>
			public Initializer(PropertyInstance instance) {
				this.instance = instance;
			}

			/// <summary>
			/// 後処理を実行する。
			/// </summary>
			public void Dispose() {
				// Cleanup uses the PropertyInstance captured when Invoke created this object.
				DisposeAttributeCollection.Invoke(instance);
			}
		}
	}
}
