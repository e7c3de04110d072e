namespace Zenrovik.UModeler.UI.Views
{
	/// <summary>
	/// 팝업 대화 상자를 표시하기위한 컨트롤을 나타냅니다.
	/// </summary>
	[Style(typeof(PopupViewBase))]
	public abstract class PopupViewBase : ViewBase
	{
		#region Title

		/// <summary>
		/// Title 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty TitleProperty =
			UIElementProperty.RegisterString<PopupViewBase>(nameof(Title));

		/// <summary>
		/// 이 컨트롤의 제목을 가져오거나 설정합니다.
		/// </summary>
		public string Title
		{
			get { return (string)this.GetValue(TitleProperty); }
			set { this.SetValue(TitleProperty, value); }
		}

		#endregion
		#region HorizontalOffset

		/// <summary>
		/// HorizontalOffset 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty HorizontalOffsetProperty =
			UIElementProperty.Register<PopupViewBase, float>(nameof(HorizontalOffset));

		/// <summary>
		/// <see cref="PopupViewBase.Anchor" />에서 수평 오프셋을 가져오거나 설정합니다.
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
			UIElementProperty.Register<PopupViewBase, float>(nameof(VerticalOffset));

		/// <summary>
		/// <see cref="PopupViewBase.Anchor" />에서 수직 오프셋을 가져오거나 설정합니다.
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
			UIElementProperty.Register<PopupViewBase, Anchor>(nameof(TargetAnchor), UI.Anchor.Middle);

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
			UIElementProperty.Register<PopupViewBase, object>(nameof(Anchor), UI.Anchor.Middle);

		/// <summary>
		/// 이 컨트롤이 고정되는 영역을 나타내는 값을 가져오거나 설정합니다.
		/// </summary>
		public Anchor Anchor
		{
			get { return (Anchor)this.GetValue(AnchorProperty); }
			set { this.SetValue(AnchorProperty, value); }
		}

		#endregion
		#region DefaultFocus

		/// <summary>
		/// DefaultFocus 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty DefaultFocusProperty =
			UIElementProperty.Register<PopupViewBase, FrameworkElement>(nameof(DefaultFocus));

		/// <summary>
		/// 기본적으로 포커스를 둘 컨트롤을 가져오거나 설정합니다.
		/// </summary>
		public FrameworkElement DefaultFocus
		{
			get { return (FrameworkElement)this.GetValue(DefaultFocusProperty); }
			set { this.SetValue(DefaultFocusProperty, value); }
		}

		#endregion
		#region StaysOpen

		/// <summary>
		/// StaysOpen 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty StaysOpenProperty =
			UIElementProperty.Register<PopupViewBase, bool>(nameof(StaysOpen));

		/// <summary>
		/// 사용자가 이 컨트롤 밖을 클릭할 때 이 컨트롤을 계속 표시할지 여부를 가져오거나 설정합니다.
		/// </summary>
		public bool StaysOpen
		{
			get { return (bool)this.GetValue(StaysOpenProperty); }
			set { this.SetValue(StaysOpenProperty, value); }
		}

		#endregion
		#region ResizeMode

		/// <summary>
		/// ResizeMode 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty ResizeModeProperty =
			UIElementProperty.Register<PopupViewBase, ResizeMode>(nameof(ResizeMode), UI.ResizeMode.NoResize);

		/// <summary>
		/// 사용자가 이 컨트롤을 조정할 수 있는 방법을 나타내는 값을 가져오거나 설정합니다.
		/// </summary>
		public ResizeMode ResizeMode
		{
			get { return (ResizeMode)this.GetValue(ResizeModeProperty); }
			set { this.SetValue(ResizeModeProperty, value); }
		}

		#endregion
		#region SizeToContent

		/// <summary>
		/// SizeToContent 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty SizeToContentProperty =
			UIElementProperty.Register<PopupViewBase, SizeToContent>(nameof(SizeToContent));

		/// <summary>
		/// 이 컨트롤의 크기를 자동으로 조절하는 방식에 대한 지침을 가져오거나 설정합니다.
		/// </summary>
		public SizeToContent SizeToContent
		{
			get { return (SizeToContent)this.GetValue(SizeToContentProperty); }
			set { this.SetValue(SizeToContentProperty, value); }
		}

		#endregion

		#region PopupViewBase()

		/// <summary>
		/// PopupViewBase 클래스의 새 인스턴스를 초기화합니다.
		/// </summary>
		protected PopupViewBase()
		{
		}

		#endregion
	}
}
