using System;
using System.Reflection;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// プロパティの値を検証する属性のための基本クラスです。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public abstract class ValidationAttribute : Attribute {
		/// <summary>
		/// 値の修正動作を実行します。
		/// </summary>
		/// <param name="instance">プロパティが属しているエンティティ。</param>
		/// <param name="propertyInfo">プロパティメタデータ。</param>
		/// <param name="value">現在の値。</param>
		/// <returns>修正後の値。</returns>
		protected abstract object OnCorrect(object instance, PropertyInfo propertyInfo, object value);

		/// <summary>
		/// インスタンスとプロパティの情報、値を指定して修正動作を行います。
		/// </summary>
		/// <param name="instance">プロパティが属しているエンティティ。</param>
		/// <param name="propertyInfo">プロパティメタデータ。</param>
		/// <param name="value">現在の値。</param>
		/// <returns>修正後の値。</returns>
		internal object Correct(object instance, PropertyInfo propertyInfo, object value) {
			if (instance is IPropertySource source) {
				return OnCorrect(source, propertyInfo, value);
			}

			return OnCorrect(instance, propertyInfo, value);
		}
	}
}
