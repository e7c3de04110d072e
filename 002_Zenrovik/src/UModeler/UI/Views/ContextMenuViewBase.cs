namespace Zenrovik.UModeler.UI.Views
{
	/// <summary>
	/// 컨텍스트 메뉴를 표시하기위한 컨트롤을 나타냅니다.
	/// </summary>
	[Style(typeof(ContextMenuViewBase))]
	public abstract class ContextMenuViewBase : ViewBase
	{
		#region HorizontalOffset

		/// <summary>
		/// HorizontalOffset 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty HorizontalOffsetProperty =
			UIElementProperty.Register<ContextMenuViewBase, float>(nameof(HorizontalOffset));

		/// <summary>
		/// <see cref="ContextMenuViewBase.Anchor" />에서 수평 오프셋을 가져오거나 설정합니다.
		/// </summary>
		public float HorizontalOffset
		{
			get { return (float)this.GetValue(HorizontalOffsetProperty); }
			set { this.SetValue(HorizontalOffsetProperty, value); }
		}

		#endregion
		#region VerticalOffset

		/// <summary>
		/// VerticalOffset 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty VerticalOffsetProperty =
			UIElementProperty.Register<ContextMenuViewBase, float>(nameof(VerticalOffset));

		/// <summary>
		/// <see cref="ContextMenuViewBase.Anchor" />에서 수직 오프셋을 가져오거나 설정합니다.
		/// </summary>
		public float VerticalOffset
		{
			get { return (float)this.GetValue(VerticalOffsetProperty); }
			set { this.SetValue(VerticalOffsetProperty, value); }
		}

		#endregion
		#region TargetAnchor

		/// <summary>
		/// TargetAnchor 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty TargetAnchorProperty =
			UIElementProperty.Register<ContextMenuViewBase, Anchor>(nameof(TargetAnchor), UI.Anchor.Middle);

		/// <summary>
		/// 대상 요소에 고정되는 영역을 나타내는 값을 가져오거나 설정합니다.
		/// </summary>
		public Anchor TargetAnchor
		{
			get { return (Anchor)this.GetValue(TargetAnchorProperty); }
			set { this.SetValue(TargetAnchorProperty, value); }
		}

		#endregion
		#region Anchor

		/// <summary>
		/// Anchor 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty AnchorProperty =
			UIElementProperty.Register<ContextMenuViewBase, object>(nameof(Anchor), UI.Anchor.Middle);

		/// <summary>
		/// 이 컨트롤이 고정되는 영역을 나타내는 값을 가져오거나 설정합니다.
		/// </summary>
		public Anchor Anchor
		{
			get { return (Anchor)this.GetValue(AnchorProperty); }
			set { this.SetValue(AnchorProperty, value); }
		}

		#endregion

		#region ContextMenuViewBase()

		/// <summary>
		/// ContextMenuViewBase 클래스의 새 인스턴스를 초기화합니다.
		/// </summary>
		protected ContextMenuViewBase()
		{
		}

		#endregion
	}
}
