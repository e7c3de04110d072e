using System.Reflection;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// 指定したプロパティの値が変更されたときに呼び出されるメソッドを示す属性。
	/// </summary>
	public sealed class OnPropertyChangedAttribute : OnPropertyEventAttribute {
		/// <summary>
		/// 初期化します。
		/// </summary>
		/// <param name="propertyName">プロパティの名前。</param>
		public OnPropertyChangedAttribute(string propertyName) : base(propertyName) {
		}

		/// <summary>
		/// 推奨されるメソッド名を取得します。
		/// </summary>
		/// <param name="propertyInfo">プロパティメタデータ。</param>
		/// <returns>推奨されるメソッド名。</returns>
		protected override string GetPreferredMethodName(PropertyInfo propertyInfo) {
			return "On" + propertyInfo.Name + "PropertyChanged";
		}
	}
}
