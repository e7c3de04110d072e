using System;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Media
{
	/// <summary>
	/// <see cref="FrameworkElement"/>의 <see cref="UIElementProperty"/>를 <see cref="System.String"/> 타입의 값으로 <see cref="AnimationCurve"/>에 의하여 애니메이션 합니다.
	/// 주의: 이 애니메이션은 사전에 계산하여 값을 생성하므로 검색 기능이 불가능합니다.
	/// </summary>
	[AnimationCurve(nameof(Curve))]
	public class StringAnimation : AnimationBase<String>
	{
		#region Curve

		/// <summary>
		/// 애니메이션 곡선을 가져오거나 설정합니다.
		/// </summary>
		public AnimationCurve Curve
		{
			get { return this.Curves[nameof(Curve)]; }
			set { this.Curves[nameof(Curve)] = value; }
		}

		#endregion
		#region Format

		/// <summary>
		/// 문자열 포맷을 가져오거나 설정합니다.
		/// </summary>
		public String Format
		{
			get { return this.format; }
			set { this.format = value ?? throw new ArgumentNullException(nameof(value)); }
		}

		#endregion
		#region MaxValue

		/// <summary>
		/// 최대값을 가져오거나 설정합니다.
		/// </summary>
		public int MaxValue { get; set; }

		#endregion

		#region OnEvaluateValue(FrameworkElement, float)

		/// <summary>
		/// 주어진 시간에 대한 애니메이션 값을 계산합니다.
		/// </summary>
		/// <param name="frameworkElement">애니메이션이 수행될 프레임워크 요소</param>
		/// <param name="time">시간</param>
		protected override string OnEvaluateValue(FrameworkElement frameworkElement, float time)
		{
			var value = (int)this.Curve.Evaluate(time);
			var maxValue = this.MaxValue;
			return maxValue == 0 ? String.Format(this.Format, value) : String.Format(this.Format, value % maxValue);
		}

		#endregion

		private string format = "{0}";
	}
}
