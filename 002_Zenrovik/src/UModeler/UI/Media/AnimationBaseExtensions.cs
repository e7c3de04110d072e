namespace Zenrovik.UModeler.UI.Media
{
	/// <summary>
	/// <see cref="AnimationBase"/>의 확장 메서드를 제공합니다.
	/// </summary>
	public static class AnimationBaseExtensions
	{
		#region AnimationBase

		/// <summary>
		/// 지정한 요소와 속성을 정지합니다.
		/// </summary>
		/// <param name="animationBase">확장 메서드 대상인 애니메이션 베이스</param>
		/// <param name="frameworkElement">정지할 요소</param>
		/// <param name="property">정지할 속성</param>
		/// <returns>정지했으면 true, 그렇지 않으면 false를 반환합니다.</returns>
		public static bool TryStop(this AnimationBase animationBase, FrameworkElement frameworkElement, UIElementProperty property)
		{
			if (animationBase.IsPlaying(frameworkElement, property))
			{
				animationBase.Stop(frameworkElement, property);
				return true;
			}

			return false;
		}

		/// <summary>
		/// 지정한 요소와 속성을 정지합니다.
		/// </summary>
		/// <param name="animationBase">확장 메서드 대상인 애니메이션 베이스</param>
		/// <param name="frameworkElement">정시할 요소</param>
		/// <param name="propertyKey">정지할 속성 키</param>
		/// <returns>정지했으면 true, 그렇지 않으면 false를 반환합니다.</returns>
		public static bool TryStop(this AnimationBase animationBase, FrameworkElement frameworkElement, UIElementPropertyKey propertyKey)
		{
			if (animationBase.IsPlaying(frameworkElement, propertyKey))
			{
				animationBase.Stop(frameworkElement, propertyKey);
				return true;
			}

			return false;
		}

		#endregion
	}
}
