using System;
using System.ComponentModel;
using System.Globalization;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// Utility for processing for Type (これもType名で処理を行います).
	/// </summary>
	public static class TypeUtility {
		/// <summary>
		/// 静的コンストラクター。
		/// </summary>
		static TypeUtility() {
			UMPropertyDescriptor.Initialize();
		}

		/// <summary>
		/// Type名からTypeを取得してくる。
		/// </summary>
		/// <param name="typeName">型の名前。</param>
		/// <returns>Type。</returns>
		/// <exception cref="ArgumentNullException">typeName is null.</exception>
		public static Type GetType(string typeName) {
			if (typeName == null) {
				throw new ArgumentNullException(nameof(typeName));
			}

			return Type.GetType(typeName);
		}

		/// <summary>
		/// 型からType名を取得されます。
		/// </summary>
		/// <param name="type">型です。</param>
		/// <returns>Type名（Nullではありません）。</returns>
		public static string GetTypeName(Type type) {
			return type != null ? type.AssemblyQualifiedName : string.Empty;
		}

		/// <summary>
		/// Typeとインスタンスからテキストを文字列として取得します。
		/// TypeConverter.ConvertToStringによる値を文字列化されます。
		/// </summary>
		/// <param name="type">型。</param>
		/// <param name="value">インスタンスです。</param>
		/// <returns>文字列として取得したテキストです。</returns>
		public static string GetString(Type type, object value) {
			var converter = TypeDescriptor.GetConverter(type);
			return converter.ConvertToString(null, CultureInfo.CurrentCulture, value);
		}

		/// <summary>
		/// テキストと型からインスタンスを取得します。
		/// TypeConverter.ConvertFromStringによる値を構造化されます。
		/// </summary>
		/// <param name="type">型情報です。</param>
		/// <param name="text">インスタンスとして取得したテキストです。</param>
		/// <returns>インスタンス。</returns>
		/// <remarks>Textが型と合わなければ例外となります。</remarks>
		public static object GetValue(Type type, string text) {
			var converter = TypeDescriptor.GetConverter(type);
			return converter.ConvertFromString(null, CultureInfo.CurrentCulture, text);
		}
	}
}
