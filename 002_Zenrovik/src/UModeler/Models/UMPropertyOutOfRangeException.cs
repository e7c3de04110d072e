using System;
using System.Runtime.Serialization;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// プロパティの値が有効な範囲外であることを示す例外。
	/// </summary>
	[Serializable]
	public class UMPropertyOutOfRangeException : UMPropertyException, ISerializable {
		/// <summary>
		/// 範囲外を示すメッセージのテキスト。
		/// </summary>
		private static volatile string rangeMessage;

		/// <summary>
		/// プロパティの実際の値。
		/// </summary>
		private object actualValue;

		/// <summary>
		/// 既定のメッセージでクラスの新しいインスタンスを初期化する。
		/// </summary>
		public UMPropertyOutOfRangeException() : base(RangeMessage) {
		}

		/// <summary>
		/// パラメーターに指定されたプロパティ名でクラスのインスタンスを初期化する。
		/// </summary>
		/// <param name="propertyName">プロパティの名前。</param>
		public UMPropertyOutOfRangeException(string propertyName) : base(RangeMessage, propertyName) {
		}

		/// <summary>
		/// パラメーターに指定されたプロパティ名とメッセージでクラスのインスタンスを初期化する。
		/// </summary>
		/// <param name="propertyName">プロパティの名前。</param>
		/// <param name="message">実行中のエラーを記述しているメッセージ。</param>
		public UMPropertyOutOfRangeException(string propertyName, string message) : base(message, propertyName) {
		}

		/// <summary>
		/// パラメーターに指定されたメッセージと内部例外でクラスのインスタンスを初期化する。
		/// </summary>
		/// <param name="message">エラーを記述しているメッセージ。</param>
		/// <param name="innerException">現在の例外の原因である例外。</param>
		public UMPropertyOutOfRangeException(string message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// パラメーターに指定されたプロパティ名、実際の値、メッセージでクラスのインスタンスを初期化する。
		/// </summary>
		/// <param name="propertyName">プロパティの名前。</param>
		/// <param name="actualValue">実際の値。</param>
		/// <param name="message">実行中のエラーを記述しているメッセージ。</param>
		public UMPropertyOutOfRangeException(string propertyName, object actualValue, string message) : base(message, propertyName) {
			this.actualValue = actualValue;
		}

		/// <summary>
		/// シリアライズされたデータからクラスのインスタンスを初期化する。
		/// </summary>
		/// <param name="info">シリアライズされたオブジェクトデータを保持するオブジェクト。</param>
		/// <param name="context">転送元または転送先に関するコンテキスト情報。</param>
		protected UMPropertyOutOfRangeException(SerializationInfo info, StreamingContext context) : base(info, context) {
			actualValue = info.GetValue(nameof(actualValue), typeof(object));
		}

		/// <summary>
		/// この例外がシリアライズ化されているときに呼ばれ、この例外内のすべてのオブジェクトデータでparamを満たします。
		/// </summary>
		/// <param name="info">この例外をシリアライズ化的に必要なデータを含む、オブジェクト。</param>
		/// <param name="context">この直列化の文脈上のStreamingContext。</param>
		/// <exception cref="ArgumentNullException">infoがnullです。</exception>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			if (info == null) {
				throw new ArgumentNullException(nameof(info));
			}

			base.GetObjectData(info, context);

			info.AddValue(nameof(actualValue), actualValue, typeof(object));
		}

		public override string Message {
			get {
				var text = base.Message;
				if (actualValue != null) {
					var valueMessage = $"Actual value was: '{actualValue}'";
					if (text == null) {
						return valueMessage;
					}

					return $"{text}{Environment.NewLine}{valueMessage}";
				}

				return text;
			}
		}

		/// <summary>
		/// 実際の取得値。
		/// </summary>
		public virtual object ActualValue => actualValue;

		/// <summary>
		/// 範囲外を示すテキスト。
		/// </summary>
		private static string RangeMessage => rangeMessage ?? "Specified argument was out of the range of valid values.";
	}
}
