using System;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// クラスがUModelerのユーザー設定であることを示すデザインタイムの属性です。
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class UMSettingsAttribute : Attribute {
		/// <summary>
		/// クラスの新しいインスタンスを初期化する。
		/// </summary>
		public UMSettingsAttribute() {
		}
	}
}
