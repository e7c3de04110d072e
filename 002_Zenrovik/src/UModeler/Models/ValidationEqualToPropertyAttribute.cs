/*
 * Validation attribute requiring a property's value to equal the value found by following
 * PropertyPath from the same instance, or to differ from it when Inverse is set. The path is split
 * once in the constructor and resolved on every OnCorrect call. The value is never altered, only
 * returned or rejected with UMPropertyException.
 */
using System;
using System.Reflection;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// 他のプロパティと一致することを検証するための属性。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ValidationEqualToPropertyAttribute : ValidationAttribute {
		/// <summary>
		/// 比較プロパティのパス。
		/// </summary>
		private readonly object[] propertyPaths = null;

		/// <summary>
		/// クラスの新しいインスタンスを初期化する。
		/// </summary>
		/// <param name="propertyPath">比較プロパティのパス。</param>
		public ValidationEqualToPropertyAttribute(string propertyPath) {
			PropertyPath = propertyPath ?? throw new ArgumentNullException(nameof(propertyPath));
			propertyPaths = BindingUtility.SplitSourcePath(propertyPath);
		}

		/// <summary>
		/// <see cref="PropertyPath"/>と不一致だったら許可するかどうか。
		/// </summary>
		public bool Inverse { get; set; } = false;

		/// <summary>
		/// 比較プロパティのパス。
		/// </summary>
		public string PropertyPath { get; }

		/// <summary>
		/// 値に対する補正操作を実行する。
		/// </summary>
		/// <param name="instance">プロパティが属するインスタンス。</param>
		/// <param name="propertyInfo">プロパティメタデータ。</param>
		/// <param name="value">現在の値。</param>
		/// <returns>補正された値。</returns>
		protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value) {
			var entity = BindingUtility.GetValue(instance, propertyPaths);
			// Static Equals treats two nulls as equal and otherwise uses the value's own Equals,
			// so a boxed 1 and a boxed 1L compare unequal and the check fails.
			var equal = Equals(value, entity);
			if (Inverse) {
				if (equal) {
					throw new UMPropertyException($"The value of Property '({instance.GetType().FullName}):{propertyInfo.Name}' must be different from the value of Property '({instance.GetType().FullName}):{PropertyPath}'.", propertyInfo.Name);
				}
			} else {
				if (!equal) {
					throw new UMPropertyException($"The value of Property '({instance.GetType().FullName}):{propertyInfo.Name}' must be the same as the value of Property '({instance.GetType().FullName}):{PropertyPath}'.", propertyInfo.Name);
				}
			}

			// Reaching here means the rule held; the incoming value is returned unchanged.
			return value;
		}
	}
}
