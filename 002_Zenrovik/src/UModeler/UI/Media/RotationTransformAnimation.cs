using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Media
{
	/// <summary>
	/// <see cref="FrameworkElement"/>의 <see cref="UIElementProperty"/>를 <see cref="RotationTransform"/> 타입의 값으로 <see cref="AnimationCurve"/>에 의하여 애니메이션 합니다.
	/// </summary>
	[AnimationCurve(nameof(Angle))]
	public class RotationTransformAnimation : AnimationBase<Transform>
	{
		#region Angle

		/// <summary>
		/// 회전할 각도의 애니메이션 곡선을 가져오거나 설정합니다.
		/// </summary>
		public AnimationCurve Angle
		{
			get { return this.Curves[nameof(this.Angle)]; }
			set { this.Curves[nameof(this.Angle)] = value; }
		}

		#endregion

		#region OnEvaluateValue(FrameworkElement, float)

		/// <summary>
		/// 주어진 시간에 대한 애니메이션 값을 계산합니다.
		/// </summary>
		/// <param name="frameworkElement">애니메이션이 수행될 프레임워크 요소입니다.</param>
		/// <param name="time">시간</param>
		/// <returns>
		/// 주어진 시간에 대한 애니메이션 값입니다.
		/// </returns>
		protected override Transform OnEvaluateValue(FrameworkElement frameworkElement, float time)
		{
			var transform = this.GetTransform(frameworkElement);
			transform.Angle = this.Angle.Evaluate(time);
			return transform;
		}

		#endregion

		private RotationTransform GetTransform(FrameworkElement frameworkElement)
		{
			return transformByElement.GetValue(frameworkElement, key => new RotationTransform());
		}

		private static readonly ConditionalWeakTable<FrameworkElement, RotationTransform> transformByElement =
			new ConditionalWeakTable<FrameworkElement, RotationTransform>();
	}
}
