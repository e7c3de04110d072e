using Zenrovik.UModeler.UI.Input;

namespace Zenrovik.UModeler.UI.Views
{
	/// <summary>
	/// 모달 대화 상자를 표시하기위한 컨트롤을 나타냅니다.
	/// </summary>
	[Style(typeof(ModalViewBase))]
	public abstract class ModalViewBase : ViewBase
	{
		#region ModalViewBase()

		/// <summary>
		/// ModalViewBase 클래스의 새 인스턴스를 초기화합니다.
		/// </summary>
		protected ModalViewBase()
		{
		}

		#endregion
		#region SizeToContent

		/// <summary>
		/// SizeToContent 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty SizeToContentProperty =
			UIElementProperty.Register<ModalViewBase, SizeToContent>(nameof(SizeToContent));

		/// <summary>
		/// 이 컨트롤의 크기를 자동으로 조절하는 방식에 대한 지침을 가져오거나 설정합니다.
		/// </summary>
		public SizeToContent SizeToContent
		{
			get { return (SizeToContent)this.GetValue(SizeToContentProperty); }
			set { this.SetValue(SizeToContentProperty, value); }
		}

		#endregion
		#region ResizeMode

		/// <summary>
		/// ResizeMode 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty ResizeModeProperty =
			UIElementProperty.Register<ModalViewBase, ResizeMode>(nameof(ResizeMode));

		/// <summary>
		/// 사용자가 이 컨트롤을 조정할 수 있는 방법을 나타내는 값을 가져오거나 설정합니다.
		/// </summary>
		public ResizeMode ResizeMode
		{
			get { return (ResizeMode)this.GetValue(ResizeModeProperty); }
			set { this.SetValue(ResizeModeProperty, value); }
		}

		#endregion
		#region Left

		/// <summary>
		/// Left 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty LeftProperty =
			UIElementProperty.Register<ModalViewBase, float>(
				nameof(Left),
				new FrameworkElementPropertySettings<ModalViewBase, float>(FrameworkElementPropertyFlags.Layout)
				{
					DefaultValue = float.PositiveInfinity,
				});

		/// <summary>
		/// 화면의 왼쪽 위치를 가져오거나 설정합니다.
		/// </summary>
		public float Left
		{
			get { return (float)this.GetValue(LeftProperty); }
			set { this.SetValue(LeftProperty, value); }
		}

		#endregion
		#region Top

		/// <summary>
		/// Top 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty TopProperty =
			UIElementProperty.Register<ModalViewBase, float>(
				nameof(Top),
				new FrameworkElementPropertySettings<ModalViewBase, float>(FrameworkElementPropertyFlags.Layout)
				{
					DefaultValue = float.PositiveInfinity,
				});

		/// <summary>
		/// 화면의 상단 위치를 가져오거나 설정합니다.
		/// </summary>
		public float Top
		{
			get { return (float)this.GetValue(TopProperty); }
			set { this.SetValue(TopProperty, value); }
		}

		#endregion
		#region StartupLocation

		/// <summary>
		/// StartupLocation 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty StartupLocationProperty =
			UIElementProperty.Register<ModalViewBase, StartupLocation>(nameof(StartupLocation));

		/// <summary>
		/// 이 컨트롤이 처음 열릴 때 시작 위치를 가져오거나 설정합니다.
		/// </summary>
		public StartupLocation StartupLocation
		{
			get { return (StartupLocation)this.GetValue(StartupLocationProperty); }
			set { this.SetValue(StartupLocationProperty, value); }
		}

		#endregion
		#region CloseAction

		/// <summary>
		/// CloseAction 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty CloseActionProperty =
			UIElementProperty.Register<ModalViewBase, IAction>(nameof(CloseAction));

		/// <summary>
		/// 이 대화 상자를 닫는 데 사용되는 작업을 가져오거나 설정합니다.
		/// </summary>
		public IAction CloseAction
		{
			get { return (IAction)this.GetValue(CloseActionProperty); }
			set { this.SetValue(CloseActionProperty, value); }
		}

		#endregion

		#region TryClose()

		/// <summary>
		/// CloseAction이 설정된 경우 닫기를 시도합니다.
		/// </summary>
		/// <returns>닫기에 성공했으면 true, 그렇지 않으면 false를 반환합니다.</returns>
		protected bool TryClose()
		{
			if (this.CloseAction != null && this.CloseAction.CanInvoke(null))
			{
				this.CloseAction.Invoke(null);
				return true;
			}

			return false;
		}

		#endregion
	}
}
