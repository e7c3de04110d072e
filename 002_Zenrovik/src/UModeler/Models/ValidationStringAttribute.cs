using System;
using System.Reflection;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// 文字列を検証するための属性。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ValidationStringAttribute : ValidationAttribute {
		/// <summary>
		/// 当該値が空の文字列を許容するか。
		/// falseに設定すると空の文字列は無効です。
		/// </summary>
		public bool AllowEmpty { get; set; } = true;

		/// <summary>
		/// そのnull値を許可するかどうか。
		/// falseに設定するとnull値は無効です。
		/// </summary>
		public bool AllowNull { get; set; } = false;

		/// <summary>
		/// クラスの新しいインスタンスを初期化する。
		/// </summary>
		public ValidationStringAttribute() {
		}

		/// <summary>
		/// 値の修正動作を実行します。
		/// </summary>
		/// <param name="instance">プロパティが属しているエンティティ。</param>
		/// <param name="propertyInfo">プロパティメタデータ。</param>
		/// <param name="value">現在の値。</param>
		/// <returns>修正後の値。</returns>
		/// <exception cref="UMPropertyNullException" />
		/// <exception cref="UMPropertyException" />
		protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value) {
			// nullの場合
			if (value == null) {
				if (!AllowNull) {
					throw new UMPropertyNullException(nameof(value));
				}

				return value;
			}

			// 文字列の場合
			if (value is string str) {
				if (str == string.Empty && !AllowEmpty) {
					throw new UMPropertyException("An empty string is not available for Property '(" + instance.GetType().FullName + $"):{propertyInfo.Name}'.", propertyInfo.Name);
				}

				return value;
			}

			throw new UMPropertyException(string.Format("Value '{0}' is not available for Property '({1}):{2}'.", value, instance.GetType().FullName, propertyInfo.Name), propertyInfo.Name);
		}
	}
}
