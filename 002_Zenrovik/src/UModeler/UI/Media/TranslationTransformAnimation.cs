using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Media
{
	/// <summary>
	/// <see cref="FrameworkElement"/>의 <see cref="UIElementProperty"/>를 <see cref="TranslationTransform"/> 타입의 값으로 <see cref="AnimationCurve"/>에 의하여 애니메이션 합니다.
	/// </summary>
	[AnimationCurve(nameof(X))]
	[AnimationCurve(nameof(Y))]
	public class TranslationTransformAnimation : AnimationBase<Transform>
	{
		#region X

		/// <summary>
		/// X축 애니메이션 곡선을 가져오거나 설정합니다.
		/// </summary>
		public AnimationCurve X
		{
			get { return this.Curves[nameof(X)]; }
			set { this.Curves[nameof(X)] = value; }
		}

		#endregion
		#region Y

		/// <summary>
		/// Y축 애니메이션 곡선을 가져오거나 설정합니다.
		/// </summary>
		public AnimationCurve Y
		{
			get { return this.Curves[nameof(Y)]; }
			set { this.Curves[nameof(Y)] = value; }
		}

		#endregion

		#region OnEvaluateValue(FrameworkElement, float)

		/// <summary>
		/// 주어진 시간에 대한 애니메이션 값을 계산합니다.
		/// </summary>
		/// <param name="frameworkElement">애니메이션이 수행될 프레임워크 요소입니다.</param>
		/// <param name="time">시간</param>
		protected override Transform OnEvaluateValue(FrameworkElement frameworkElement, float time)
		{
			var transform = this.GetTransform(frameworkElement);
			transform.X = this.X.Evaluate(time);
			transform.Y = this.Y.Evaluate(time);
			return transform;
		}

		#endregion

		private TranslationTransform GetTransform(FrameworkElement frameworkElement)
		{
			return transformByElement.GetValue(frameworkElement, key => new TranslationTransform());
		}

		private static readonly ConditionalWeakTable<FrameworkElement, TranslationTransform> transformByElement =
			new ConditionalWeakTable<FrameworkElement, TranslationTransform>();
	}
}
