using System;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Media
{
	/// <summary>
	/// <see cref="FrameworkElement"/>의 <see cref="UIElementProperty"/>를 <see cref="ThemeColor"/> 타입의 값으로 <see cref="AnimationCurve"/>에 의하여 애니메이션 합니다.
	/// 시작 값과 끝 값을 지정해 이들 범위 안의 값을 <see cref="AnimationCurve"/>에 의하여 보간한 결과를 이용합니다.
	/// </summary>
	[AnimationCurve(nameof(Curve))]
	public class ThemeColorAnimation : AnimationBase<ThemeColor>
	{
		#region Curve

		/// <summary>
		/// 애니메이션 곡선을 가져오거나 설정합니다.
		/// </summary>
		public AnimationCurve Curve
		{
			get { return this.Curves[nameof(this.Curve)]; }
			set { this.Curves[nameof(this.Curve)] = value; }
		}

		#endregion
		#region From

		/// <summary>
		/// 애니메이션 곡선의 입력된 값에 따른 값을 결정할 때 시작 값을 가져오거나 설정합니다.
		/// </summary>
		public ThemeColor From { get; set; }

		#endregion
		#region To

		/// <summary>
		/// 애니메이션 곡선의 입력된 값에 따른 값을 결정할 때 끝 값을 가져오거나 설정합니다.
		/// </summary>
		public ThemeColor To { get; set; }

		#endregion

		#region OnEvaluateValue(FrameworkElement, float)

		/// <summary>
		/// 주어진 시간에 대한 애니메이션 값을 계산합니다.
		/// </summary>
		/// <param name="frameworkElement">애니메이션이 수행될 프레임워크 요소입니다.</param>
		/// <param name="time">시간</param>
		/// <returns>
		/// 주어진 시간에 대한 애니메이션 값
		/// </returns>
		protected override ThemeColor OnEvaluateValue(FrameworkElement frameworkElement, float time)
		{
			var ratio = this.Curve.Evaluate(time);
			var darkA = Mathf.Lerp(this.From.Dark.ScA, this.To.Dark.ScA, ratio);
			var darkR = Mathf.Lerp(this.From.Dark.ScR, this.To.Dark.ScR, ratio);
			var darkG = Mathf.Lerp(this.From.Dark.ScG, this.To.Dark.ScG, ratio);
			var darkB = Mathf.Lerp(this.From.Dark.ScB, this.To.Dark.ScB, ratio);
			var lightA = Mathf.Lerp(this.From.Light.ScA, this.To.Light.ScA, ratio);
			var lightR = Mathf.Lerp(this.From.Light.ScR, this.To.Light.ScR, ratio);
			var lightG = Mathf.Lerp(this.From.Light.ScG, this.To.Light.ScG, ratio);
			var lightB = Mathf.Lerp(this.From.Light.ScB, this.To.Light.ScB, ratio);
			return new ThemeColor(
				new ValueTuple<float, float, float, float>(darkA, darkR, darkG, darkB),
				new ValueTuple<float, float, float, float>(lightA, lightR, lightG, lightB));
		}

		#endregion
	}
}
