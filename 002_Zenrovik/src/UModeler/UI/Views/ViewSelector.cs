using System;
using System.Collections.Generic;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.ViewModels;

namespace Zenrovik.UModeler.UI.Views
{
	/// <summary>
	/// <see cref="ViewModelBase"/>에 연관된 <see cref="View"/>를 <see cref="ContentControl"/>에 표시합니다.
	/// </summary>
	public class ViewSelector
	{
		#region ViewSelector

		/// <summary>
		/// ViewSelector 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty ViewSelectorProperty =
			UIElementProperty.RegisterAttached<ViewSelector, ViewSelector, ContentControl>(
				nameof(GetViewSelector),
				ViewSelectorPropertyChangedCallback);

		/// <summary>
		/// 현재 컨텐츠 뷰 선택기를 가져옵니다.
		/// </summary>
		/// <param name="contentControl">컨텐츠 뷰 선택기를 가져올 컨텐츠 컨트롤</param>
		public static ViewSelector GetViewSelector(ContentControl contentControl)
		{
			return (ViewSelector)contentControl.GetValue(ViewSelectorProperty);
		}

		/// <summary>
		/// 현재 컨텐츠 뷰 선택기를 설정합니다.
		/// </summary>
		/// <param name="contentControl">컨텐츠 뷰 선택기를 설정할 컨텐츠 컨트롤</param>
		public static void SetViewSelector(ContentControl contentControl, ViewSelector value)
		{
			contentControl.SetValue(ViewSelectorProperty, value);
		}

		#endregion
		#region AutoFocus

		/// <summary>
		/// AutoFocus 종속성 속성을 나타냅니다.
		/// </summary>
		public static readonly UIElementProperty AutoFocusProperty =
			UIElementProperty.RegisterAttached<ViewSelector, bool, ContentControl>(nameof(GetAutoFocus));

		/// <summary>
		/// 컨텐츠 컨트롤의 자동 포커스 여부를 가져옵니다.
		/// </summary>
		/// <param name="contentControl">자동 포커스 여부를 가져올 컨텐츠 컨트롤</param>
		public static bool GetAutoFocus(ContentControl contentControl)
		{
			return (bool)contentControl.GetValue(AutoFocusProperty);
		}

		/// <summary>
		/// 컨텐츠 컨트롤의 자동 포커스 여부를 설정합니다.
		/// </summary>
		/// <param name="contentControl">자동 포커스 여부를 설정할 컨텐츠 컨트롤</param>
		public static void SetAutoFocus(ContentControl contentControl, bool value)
		{
			contentControl.SetValue(AutoFocusProperty, value);
		}

		#endregion

		#region GetView(object)

		/// <summary>
		/// 주어진 뷰 모델에 연관된 뷰를 가져옵니다.
		/// 이 메서드는 매번 새로운 뷰를 작성하는 것이 아니라, 같은 뷰 모델에 대한 뷰가 이미 작성되어 있다면 그것을 돌려줍니다.
		/// </summary>
		/// <returns>뷰가 성공적으로 생성되면 그 뷰를 반환하고, 그렇지 않으면 null를 반환합니다.</returns>
		public virtual object GetView(object viewModel)
		{
			if (viewModel == null)
				throw new ArgumentNullException(nameof(viewModel));

			// 이미 해당 뷰 모델에 대한 뷰가 생성된 경우에는 재사용합니다.
			if (this.viewByViewModel.ContainsKey(viewModel))
				return this.viewByViewModel[viewModel];

			// 뷰 모델에 연관된 뷰 타입을 가져옵니다.
			var viewType = ViewModelBase.GetViewType(viewModel.GetType());
			if (viewType != null)
			{
				var view = Activator.CreateInstance(viewType);
				this.viewByViewModel.Add(viewModel, view);

				// 뷰 모델이 사라지는 시점을 얻어 뷰를 정리합니다.
				if (viewModel is ViewModelBase viewModelBase)
					viewModelBase.Disposed += this.ViewModelBase_Disposed;
				return view;
			}

			return null;
		}

		#endregion
		#region ViewSelectorPropertyChangedCallback(ContentControl, object, object)

		private static void ViewSelectorPropertyChangedCallback(ContentControl contentControl, object oldValue, object newValue)
		{
			if (oldValue != null)
			{
				contentControl.DataContextChanged -= ContentControl_DataContextChanged;
				contentControl.Loaded -= ContentControl_Loaded;
				contentControl.Unloaded -= ContentControl_Unloaded;

				if (contentControl.IsLoaded)
					contentControl.Content = null;
			}

			if (newValue != null)
			{
				if (contentControl.IsLoaded)
					UpdateView(contentControl);

				contentControl.DataContextChanged += ContentControl_DataContextChanged;
				contentControl.Loaded += ContentControl_Loaded;
				contentControl.Unloaded += ContentControl_Unloaded;
			}
		}

		#endregion
		#region ContentControl_Loaded(object, UIElementEventArgs)

		private static void ContentControl_Loaded(object sender, UIElementEventArgs args)
		{
			if (sender is ContentControl contentControl)
				UpdateView(contentControl);
		}

		#endregion
		#region ContentControl_Unloaded(object, UIElementEventArgs)

		private static void ContentControl_Unloaded(object sender, UIElementEventArgs args)
		{
			if (sender is ContentControl contentControl)
				contentControl.Content = null;
		}

		#endregion
		#region ContentControl_DataContextChanged(object, EventArgs)

		private static void ContentControl_DataContextChanged(object sender, EventArgs e)
		{
			if (sender is ContentControl contentControl && contentControl.IsLoaded)
				UpdateView(contentControl);
		}

		#endregion
		#region UpdateView(ContentControl)

		private static void UpdateView(ContentControl contentControl)
		{
			// WORKAROUND: 이 컨트롤이 어떤 컨테이너의 자식으로 추가되는 과정에서 필요없이 또다시 UpdateView()가 호출되는 일이 있음.
			// 이로 인해 View를 ViewModel에 연결하는 데 문제가 발생하므로 회피책으로 걸러냄.
			if (contentControl.ReadValue(FrameworkElement.DataContextProperty) is DBNull)
				return;

			var renderContext = RenderContext.GetRenderContext(contentControl);
			var viewSelector = GetViewSelector(contentControl);
			if (contentControl.DataContext != null)
			{
				var view = viewSelector.GetView(contentControl.DataContext);
				if (view != null)
				{
					var focusedElement = renderContext?.FocusedElement;
					if (contentControl.Content is FrameworkElement oldView &&
						focusedElement != null && oldView.IsAncestorOf(focusedElement))
					{
						viewSelector.focusByView.Add(oldView, focusedElement);
						renderContext.ReleaseFocus();
					}

					contentControl.Content = view;
					contentControl.UpdateLayout();

					if (view is FrameworkElement newView && viewSelector.focusByView.ContainsKey(newView))
					{
						var lastFocusElement = viewSelector.focusByView[newView];
						viewSelector.focusByView.Remove(newView);

						// SetFocus()를 호출하지 않고 포커스를 직접 설정한 이유는
						// 이벤트 처리 중이 아닌 상태에서 포커스를 준 것처럼 동작시키기 위해서입니다.
						renderContext.Focus(lastFocusElement);
					}
					return;
				}
			}

			contentControl.Content = null;
		}

		#endregion
		#region ViewModelBase_Disposed(object, EventArgs)

		private void ViewModelBase_Disposed(object sender, EventArgs e)
		{
			if (sender is ViewModelBase viewModel)
			{
				var view = this.viewByViewModel[viewModel];
				viewModel.Disposed -= this.ViewModelBase_Disposed;
				this.viewByViewModel.Remove(viewModel);

				if (view is IDisposable disposable)
					disposable.Dispose();
			}
		}

		#endregion

		private readonly Dictionary<object, object> viewByViewModel = new Dictionary<object, object>();
		private readonly Dictionary<FrameworkElement, FrameworkElement> focusByView = new Dictionary<FrameworkElement, FrameworkElement>();
	}
}
