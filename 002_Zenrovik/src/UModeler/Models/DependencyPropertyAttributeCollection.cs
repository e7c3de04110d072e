/*
 * Caches one DependencyPropertyAttribute collection per type and checks each entry against the
 * member it decorates. Get builds a type's collection only after building its base type's, so each
 * instance is linked to its parent through the shared static dictionary. The OnValidate override
 * first checks the attribute's source field or property. For methods it also checks the signature
 * and logs naming and access warnings. Rule failures throw ValidationException, while naming and
 * access issues are only logged through UMLogger and can be silenced per method or per attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// <see cref="DependencyPropertyAttribute"/>を保持するコレクション。
	/// </summary>
	internal sealed class DependencyPropertyAttributeCollection : DependencyAttributeCollectionBase<DependencyPropertyAttribute> {
		/// <summary>
		/// クラスの新しいインスタンスを初期化する。
		/// </summary>
		/// <param name="type">コレクションを構築するための対象 <see cref="Type"/>.</param>
		/// <param name="parent">親属性のコレクション。</param>
		private DependencyPropertyAttributeCollection(Type type, DependencyPropertyAttributeCollection parent) : base(type, parent) {
		}

		/// <summary>
		/// 指定された型のインスタンスを取得する。
		/// </summary>
		/// <param name="type">型。</param>
		/// <returns>型に対応するオブジェクト。</returns>
		public static DependencyPropertyAttributeCollection Get(Type type) {
			// The recursive Get on the base type runs before construction, so the parent chain up
			// to object is cached first. For Derived : Base, Get(object) builds a root with a null
			// parent, then Base, then Derived. Each type is built once and reused afterwards.
			if (!instanceByType.ContainsKey(type)) {
				var parent = type.BaseType != null ? Get(type.BaseType) : null;
				var instance = new DependencyPropertyAttributeCollection(type, parent);
				instanceByType.Add(type, instance);
			}

			return instanceByType[type];
		}

		/// <summary>
		/// 属性を検証する。
		/// </summary>
		/// <param name="attribute">検証対象の属性です。</param>
		/// <param name="memberInfo">検証にメンバーの情報を使用されます。</param>
		/// <exception cref="ValidationException">属性の検証に失敗した場合にスローされる例外です。</exception>
		protected override void OnValidate(DependencyPropertyAttribute attribute, MemberInfo memberInfo) {
			// Source checks apply to every decorated member; the signature checks below apply only
			// when the member is a method.
			Validate(attribute, memberInfo);

			// メソッドにかかっている属性の場合
			if (memberInfo is MethodInfo methodInfo) {
				ValidateMethodInfo(attribute, methodInfo);
			}
		}

		/// <summary>
		/// 属性を検証する。
		/// </summary>
		/// <param name="attribute">検証対象の属性です。</param>
		/// <param name="memberInfo">定義対象メンバー。</param>
		/// <exception cref="ValidationException">属性の検証に失敗した場合にスローされる例外です。</exception>
		private static void Validate(DependencyPropertyAttribute attribute, MemberInfo memberInfo) {
			// Only instance fields and properties of the declaring type, public or not, are
			// searched, so a static field or property named by SourceName is not found.
			var objectType = memberInfo.DeclaringType;
			var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

			// Source checks run only when no StaticType is set and SourceName is non-empty;
			// otherwise nothing is checked here.
			if (attribute.StaticType == null && attribute.SourceName != string.Empty) {
				// フィールド名が指定されている場合
				var fieldInfo = objectType.GetField(attribute.SourceName, flags);
				// A field wins over a property of the same name. A matching field must be
				// readonly, must carry DependencySourceAttribute and must have a type implementing
				// INotifyPropertyChanged, checked in that order.
				if (fieldInfo != null) {
					var fullName = $"{fieldInfo.DeclaringType.FullName}.{fieldInfo.Name}";

					// フィールドは読み取り専用である必要がある
					if (!fieldInfo.IsInitOnly) {
						throw new ValidationException($"Field '{fullName}' must be readonly.");
					}

					if (Attribute.GetCustomAttribute(fieldInfo, typeof(DependencySourceAttribute)) == null) {
						throw new ValidationException($"Field '{fullName}' does not have Attribute '{typeof(DependencySourceAttribute)}' defined.");
					}

					if (!typeof(INotifyPropertyChanged).IsAssignableFrom(fieldInfo.FieldType)) {
						throw new ValidationException($"Field '{fullName}' does not have interface '{nameof(INotifyPropertyChanged)}' implemented.");
					}
				} else {
					// フィールドが見つからない場合はプロパティを探す
					var propertyInfo = objectType.GetProperty(attribute.SourceName, flags);
					// The property fallback only has to exist; none of the field rules apply to
					// it.
					if (propertyInfo == null) {
						throw new ValidationException($"Property or Field '{attribute.SourceName}' not found for Type '{objectType.FullName}'.");
					}
				}
			}
		}

		/// <summary>
		/// メソッドに適用された属性を検証する。
		/// </summary>
		/// <param name="attribute">検証対象の属性です。</param>
		/// <param name="methodInfo">検証にメンバーの情報を使用されます。</param>
		/// <exception cref="ValidationException">属性の検証に失敗した場合にスローされる例外です。</exception>
		private static void ValidateMethodInfo(DependencyPropertyAttribute attribute, MethodInfo methodInfo) {
			// 引数リスト。
			var parameters = methodInfo.GetParameters();

			var name = $"{methodInfo.DeclaringType.FullName}.{methodInfo.Name}";

			// 引数リストが空である必要があります。
			if (parameters.Length != 0) {

				throw new ValidationException($"Method '{name}' must have 0 parameters.");
			}

			// メソッドの戻り値の型はvoidである必要があります。
			if (methodInfo.ReturnType != typeof(void)) {
				throw new ValidationException($"Method '{name}' must have a return type of '{typeof(void)}'.");
			}

			// 静的な方法は、サポートされていません。
			if (methodInfo.IsStatic) {
				throw new ValidationException($"Method '{name}' is static, so Attribute '{nameof(DependencyPropertyAttribute)}' is not available.");
			}

			// Warnings are suppressed if either the method has SupressWarningAttribute or the
			// attribute's own SupressWarning flag is set; the three errors above are never
			// suppressed.
			var supressWarning = Attribute.GetCustomAttribute(methodInfo, typeof(SupressWarningAttribute)) != null || attribute.SupressWarning;

			// 推奨されるメソッド名と一致しない場合は警告する。
			var preferredMethodName = GetPreferredMethodName(attribute);
			// With SourceName "model" and PropertyName "Size", the preferred name is
			// Model_SizeChanged, so a method named OnSizeChanged logs a rename warning.
			if (methodInfo.Name != preferredMethodName && !supressWarning) {
				UMLogger.Warning($"Please rename Method '{name}' to '{preferredMethodName}'.");
			}

			// publicなメソッドの場合は警告する。
			if (methodInfo.IsPublic && !supressWarning) {
				UMLogger.Warning($"Please change the Access Modifiers for Method '{name}' to preferably 'private (not public)'.");
			}
		}

		/// <summary>
		/// 推奨されるメソッド名を取得する。
		/// </summary>
		/// <param name="attribute">メソッドが適用されている属性です。</param>
		/// <returns>推奨されるメソッド名。</returns>
		private static string GetPreferredMethodName(DependencyPropertyAttribute attribute) {
			// Priority is StaticType, then SourceName, then neither. A StaticType named Settings
			// with PropertyName Size gives Settings_SizeChanged, and with no source the result is
			// OnSizeChanged.
			if (attribute.StaticType != null) {
				return attribute.StaticType.Name + "_" + attribute.PropertyName + "Changed";
			}

			// Only a leading lowercase ASCII letter is raised, so "model" becomes "Model" while
			// "_model" stays unchanged.
			if (attribute.SourceName != string.Empty) {
				// 名前の先頭を大文字にして Pascal Casing
				var pascal = Regex.Replace(attribute.SourceName, "^[a-z]", match => match.Value.ToUpper());

				return pascal + "_" + attribute.PropertyName + "Changed";
			}

			return "On" + attribute.PropertyName + "Changed";
		}

		/// <summary>
		/// 型ごとのインスタンスの辞書。
		/// </summary>
		private static readonly Dictionary<Type, DependencyPropertyAttributeCollection> instanceByType = new Dictionary<Type, DependencyPropertyAttributeCollection>();
	}
}
