using System;

namespace Zenrovik.UModeler.UI.Views
{
	/// <summary>
	/// 모델 뷰의 정형 구문법을 위해 소스를 수집할 프로퍼티 이름을 지정하는 특성입니다.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ViewBaseScopeAttribute : Attribute
	{
		/// <summary>
		/// Scope 특성의 제 인스턴스를 초기화합니다.
		/// </summary>
		/// <param name="propertyName">정형 구문법을 위해 소스를 수집할 프로퍼티</param>
		public ViewBaseScopeAttribute(string propertyName)
		{
			this.PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
		}

		/// <summary>
		/// 정형 구문법을 위해 소스를 수집할 프로퍼티를 가져옵니다.
		/// </summary>
		public string PropertyName { get; }
	}
}
