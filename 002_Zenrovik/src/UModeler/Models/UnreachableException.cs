using System;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// 実行環境はそこに到達することのできないコードの行を表す例外。
	/// </summary>
	public sealed class UnreachableException : Exception {
		/// <summary>
		/// クラスの新しいインスタンスを初期化する。
		/// </summary>
		public UnreachableException() {
		}

		/// <summary>
		/// パラメーターに指定されたメッセージで当該クラスのインスタンスを初期化する。
		/// </summary>
		/// <param name="message">エラーを記述しているメッセージ。</param>
		public UnreachableException(string message) : base(message) {
		}

		/// <summary>
		/// パラメーターに指定されたメッセージと内部例外で当該クラスのインスタンスを初期化する。
		/// </summary>
		/// <param name="message">エラーを記述しているメッセージ。</param>
		/// <param name="innerException">現在の例外の原因である例外。</param>
		public UnreachableException(string message, Exception innerException) : base(message, innerException) {
		}
	}
}
