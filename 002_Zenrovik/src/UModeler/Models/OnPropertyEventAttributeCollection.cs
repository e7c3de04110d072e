/*
 * Base for collections that link OnPropertyEventAttribute-marked methods to property names and
 * call them when a property event is raised. The constructor groups the base collection's methods
 * by the attribute's PropertyName, so Invoke finds every handler of a property with one lookup.
 * Invoke passes the value to handlers taking one parameter and calls the rest with none.
 * OnValidate requires the named property to exist on the declaring type. The method must return
 * void and take at most one parameter able to receive the property's type, and naming and access
 * warnings are logged unless suppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// <see cref="OnPropertyEventAttribute"/>を保持するコレクション。
	/// </summary>
	/// <typeparam name="T"><see cref="OnPropertyEventAttribute"/>を実装する型。</typeparam>
	internal abstract class OnPropertyEventAttributeCollection<T> : DependencyAttributeCollectionBase<T, MethodInfo> where T : OnPropertyEventAttribute {
		/// <summary>
		/// プロパティ名ごとのメソッドの辞書。
		/// </summary>
		private readonly Dictionary<string, List<MethodInfo>> itemByPropertyName;

		/// <summary>
		/// クラスの新しいインスタンスを初期化する。
		/// </summary>
		/// <param name="type">コレクションを構築するための対象 <see cref="Type"/>.</param>
		/// <param name="parent">親属性のコレクション。</param>
		protected OnPropertyEventAttributeCollection(Type type, OnPropertyEventAttributeCollection<T> parent) : base(type, parent) {
			// Several methods may name the same property; each is appended to that property's list
			// in the order the base collection enumerates them.
			var dictionary = new Dictionary<string, List<MethodInfo>>(Count);

			// 属性と、属性が適用されているメソッドの情報。
			foreach ((T attribute, MethodInfo method) in this) {
				var name = attribute.PropertyName;
				if (!dictionary.ContainsKey(name)) {
					dictionary.Add(name, new List<MethodInfo>());
				}

				dictionary[name].Add(method);
			}

			itemByPropertyName = dictionary;
		}

		/// <summary>
		/// 指定されたインスタンス、値、プロパティによってメソッドを呼び出す。
		/// </summary>
		/// <typeparam name="V">プロパティの種類。</typeparam>
		/// <param name="instance">インスタンス。</param>
		/// <param name="value">値。</param>
		/// <param name="propertyName">プロパティの名前。</param>
		public void Invoke<V>(PropertyInstance instance, V value, string propertyName) {
			// A property name with no handlers does nothing, and the handlers of one property run
			// in list order.
			if (itemByPropertyName.ContainsKey(propertyName)) {
				var methods = itemByPropertyName[propertyName];
				foreach (var method in methods) {
					// 引数が1つの場合は値を渡して呼び出す。
					if (method.GetParameters().Length == 1) {
						instance.Invoke(method, value);
					} else {
						instance.Invoke(method);
					}
				}
			}
		}

		/// <summary>
		/// 属性を検証する。
		/// </summary>
		/// <param name="attribute">検証対象の属性です。</param>
		/// <param name="memberInfo">検証にメンバーの情報を使用されます。</param>
		/// <exception cref="ValidationException">属性の検証に失敗した場合にスローされる例外です。</exception>
		protected override void OnValidate(T attribute, MethodInfo memberInfo) {
			var parentType = memberInfo.DeclaringType;   // メソッドを宣言している型
			// For a static class only static properties are searched, otherwise only instance
			// properties, so a handler on a non-static type cannot name a static property.
			var isStatic = UMUtility.IsStaticClass(parentType);   // 静的クラスかどうか
			var flags = BindingFlags.Public               // public
						| BindingFlags.NonPublic           // non-public
						| (isStatic ? BindingFlags.Static : BindingFlags.Instance); // 静的クラスなら静的、それ以外はインスタンス

			var propertyName = attribute.PropertyName;
			// プロパティ名の場合
			var propertyInfo = parentType.GetProperty(propertyName, flags);
			// A property found under those flags leads to the method checks; a missing property
			// fails with ValidationException.
			if (propertyInfo != null) {
				ValidateMethodInfo(attribute, memberInfo, propertyInfo);
				return;
			}

			throw new ValidationException($"Type '{parentType.FullName}' does not have Property '{propertyName}'.");
		}

		/// <summary>
		/// 属性を検証する。
		/// </summary>
		/// <param name="itemByPropertyName">プロパティ名と属性情報のペア。</param>
		/// <param name="flags">メソッドの検索条件（バインディングフラグ）。</param>
		/// <param name="type">検証対象の型。</param>
		private static void Validate(IReadOnlyDictionary<string, (T attribute, MethodInfo method)[]> itemByPropertyName, BindingFlags flags, Type type) {
			// プロパティ名と属性メタデータのペア。
			foreach (var pair in itemByPropertyName) {
				var propertyName = pair.Key;
				var propertyInfo = type.GetProperty(propertyName, flags);
				if (propertyInfo == null) {
					throw new InvalidOperationException($"Type '{type}' does not have Property '{propertyName}'.");
				}

				foreach (var (attribute, methodInfo) in pair.Value) {
					ValidateMethodInfo(attribute, methodInfo, propertyInfo);
				}
			}
		}

		/// <summary>
		/// 属性を検証する。
		/// </summary>
		/// <param name="attribute">検証対象の属性です。</param>
		/// <param name="methodInfo">検証にメンバーの情報を使用されます。</param>
		/// <param name="propertyInfo">検証に使用するプロパティ情報。</param>
		/// <exception cref="InvalidOperationException">属性の検証に失敗した場合にスローされる例外です。</exception>
		private static void ValidateMethodInfo(T attribute, MethodInfo methodInfo, PropertyInfo propertyInfo) {
			var name = $"{methodInfo.DeclaringType.FullName}.{methodInfo.Name}";

			// 戻り値はvoid
			if (methodInfo.ReturnType != typeof(void)) {
				throw new InvalidOperationException($"Method '{name}' must have a return type of '{typeof(void)}'.");
			}

			// 引数のリスト
			var parameters = methodInfo.GetParameters();
			if (parameters.Length > 1) {
				throw new InvalidOperationException($"The number of parameters in Method '{name}' must be equal to or less than 1.");
			}

			// 引数はプロパティの型を受け取れる必要がある
			var parameter = parameters.FirstOrDefault();
			// The parameter must be able to receive the property's value. An int property accepts
			// a parameter of type object, while an object property rejects a parameter of type
			// int.
			if (parameter != null && !parameter.ParameterType.IsAssignableFrom(propertyInfo.PropertyType)) {
				throw new InvalidOperationException($"Method '{name}' 's first occurrence parameter has type '{parameter.ParameterType}' must be of type '{propertyInfo.PropertyType}'.");
			}

			// 警告を抑止するかどうか
			var supressWarning = Attribute.GetCustomAttribute(methodInfo, typeof(SupressWarningAttribute)) != null || attribute.SupressWarning;

			// 推奨されるメソッド名と一致しない場合は警告する。
			var preferredMethodName = attribute.GetPreferredMethodNameInternal(propertyInfo);
			if (methodInfo.Name != preferredMethodName && !supressWarning) {
				UMLogger.Warning($"Please rename Method '{name}' to '{preferredMethodName}'.");
			}

			// publicなメソッドの場合は警告する。
			if (methodInfo.IsPublic && !supressWarning) {
				UMLogger.Warning($"Please change the Access Modifiers for Method '{name}' to preferably 'private (not public)'.");
			}
		}
	}
}
