using System;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// プロパティのグループを指定する属性。
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class UMPropertyGroupAttribute : Attribute {
		/// <summary>
		/// <see cref="Name"/>を空文字列で初期化します。
		/// </summary>
		public UMPropertyGroupAttribute() : this(string.Empty) {
		}

		/// <summary>
		/// グループの識別名。
		/// </summary>
		public string Name { get; } = string.Empty;

		/// <summary>
		/// グループのカテゴリー。
		/// </summary>
		public string Category { get; set; } = string.Empty;

		/// <summary>
		/// インスタンスを新規作成して初期化します。
		/// </summary>
		/// <param name="name">プロパティグループの識別名。</param>
		public UMPropertyGroupAttribute(string name) {
			Name = name ?? throw new ArgumentNullException(nameof(name));
		}

		/// <summary>
		/// インスタンスの作成、<see cref="Name"/>を<see cref="Type.FullName"/>を設定する。
		/// </summary>
		/// <param name="type">クラスのタイプ。</param>
		public UMPropertyGroupAttribute(Type type) {
			if (type == null) {
				throw new ArgumentNullException(nameof(type));
			}

			Name = type.FullName;
		}
	}
}
