using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Color = Zenrovik.UModeler.UI.Data.Color;

namespace Zenrovik.UModeler.UI.Media
{
	/// <summary>
	/// <see cref="FrameworkElement"/>의 <see cref="UIElementProperty"/>를 <see cref="Color"/> 타입의 값으로 <see cref="AnimationCurve"/>에 의하여 애니메이션 합니다.
	/// </summary>
	[AnimationCurve(nameof(A))]
	[AnimationCurve(nameof(R))]
	[AnimationCurve(nameof(G))]
	[AnimationCurve(nameof(B))]
	public class ColorAnimation : AnimationBase<Color>
	{
		#region A

		/// <summary>
		/// 알파값의 애니메이션 곡선을 가져오거나 설정합니다.
		/// </summary>
		public AnimationCurve A
		{
			get { return this.Curves[nameof(this.A)]; }
			set { this.Curves[nameof(this.A)] = value; }
		}

		#endregion
		#region R

		/// <summary>
		/// 빨강의 애니메이션 곡선을 가져오거나 설정합니다.
		/// </summary>
		public AnimationCurve R
		{
			get { return this.Curves[nameof(this.R)]; }
			set { this.Curves[nameof(this.R)] = value; }
		}

		#endregion
		#region G

		/// <summary>
		/// 녹색의 애니메이션 곡선을 가져오거나 설정합니다.
		/// </summary>
		public AnimationCurve G
		{
			get { return this.Curves[nameof(this.G)]; }
			set { this.Curves[nameof(this.G)] = value; }
		}

		#endregion
		#region B

		/// <summary>
		/// 파란색의 애니메이션 곡선을 가져오거나 설정합니다.
		/// </summary>
		public AnimationCurve B
		{
			get { return this.Curves[nameof(this.B)]; }
			set { this.Curves[nameof(this.B)] = value; }
		}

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
		protected override Color OnEvaluateValue(FrameworkElement frameworkElement, float time)
		{
			var a = this.A.Evaluate(time);
			var r = this.R.Evaluate(time);
			var g = this.G.Evaluate(time);
			var b = this.B.Evaluate(time);
			return Color.FromScArgb(a, r, g, b);
		}

		#endregion
	}
}
