using System;

namespace Zenrovik.UModeler.UI.Media
{
	/// <summary>
	/// <see cref="Animation.Completed"/> 이벤트에 대한 데이터를 제공합니다.
	/// </summary>
	public class AnimationEventArgs : EventArgs
	{
		/// <summary>
		/// AnimationEventArgs 클래스의 제 인스턴스를 초기화합니다.
		/// </summary>
		/// <param name="frameworkElement">애니메이션이 완료된 프레임워크 요소</param>
		/// <param name="property">애니메이션이 연결된 프로퍼티</param>
		public AnimationEventArgs(FrameworkElement frameworkElement, UIElementProperty property)
		{
			this.FrameworkElement = frameworkElement ?? throw new ArgumentNullException(nameof(frameworkElement));
			this.Property = property ?? throw new ArgumentNullException(nameof(property));
		}

		/// <summary>
		/// 애니메이션이 완료된 프레임워크 요소를 가져옵니다.
		/// </summary>
		public FrameworkElement FrameworkElement { get; }

		/// <summary>
		/// 애니메이션이 연결된 프로퍼티를 가져옵니다.
		/// </summary>
		public UIElementProperty Property { get; }
	}
}
