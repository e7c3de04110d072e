/*
 * Places a Window inside the runtime application as a render context. On creation it measures the
 * window against the screen, applies the SizeToContent rule and the startup location, and stores
 * the resulting render rect. A maximized window reports the whole screen rect while its stored
 * rect is kept. When a window is activated, the static Current becomes its context, deactivating
 * the old one and activating the new one. Disposal removes the event handlers that construction
 * added.
 */
using System;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Runtimes
{
//============================================================================
// ■ RuntimeWindowRenderContext
//============================================================================
    internal class RuntimeWindowRenderContext : RuntimeRenderContext
    {
    //========================================================================
    // ● 필드
    //========================================================================
        private static RuntimeWindowRenderContext current;

    //========================================================================
    // ● 생성자
    //========================================================================
        public RuntimeWindowRenderContext(Window window) : base(window)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));

            this.Window = window;
            // FitSize needs Window to be set first, because it throws when Window is null.
            this.FitSize();

            this.Window.Activated += this.Window_Activated;
            this.Window.PropertyChanged += this.Window_PropertyChanged;
        }

    //========================================================================
    // ● 내부 메소드
    //========================================================================
        // 크기 맞추기
        private void FitSize()
        {
            if (this.Window == null) throw new InvalidOperationException();

            var window = this.Window;
            var location = window.Location;
            var screenRect = RuntimeApplication.Current.ScreenRect;
            // Measures against the screen size, then lets RuntimeWindowUtility apply the window's
            // SizeToContent setting to the measured size.
            var size = RuntimeWindowUtility.MeasureSize(this.Measure(screenRect.Size), window.SizeToContent);
            // The startup location is worked out from the window's own Location, the final size
            // and its StartupLocation setting.
            var startupLocation = RuntimeWindowUtility.GetStartupLocation(location, size, window.StartupLocation);

            this.RenderRect = new Rect(startupLocation, size);
        }

    //========================================================================
    // ● 추가화된 Rect(Location, Size)
    //========================================================================
        public override Rect RenderRect
        {
            get
            {
                // A maximized window covers the whole screen. The setter below still writes the
                // base rect, so the stored rect comes back when the window is no longer maximized.
                if (this.Window.WindowState == WindowState.Maximized) return RuntimeApplication.Current.ScreenRect;
                else return base.RenderRect;
            }
            set => base.RenderRect = value;
        }

    //========================================================================
    // ● 속성
    //========================================================================
        public override bool Topmost => this.Window.Topmost;
        public new RuntimeApplication Application => base.Application as RuntimeApplication;

        //====================================================================
        // ○ 창
        //====================================================================
        public Window Window { get; }

    //========================================================================
    // ● 변경 처리
    //========================================================================
        private void Window_PropertyChanged(object sender, UIElementPropertyChangedEventArgs args)
        {
            // Responds only to changes of Left or Top. Other property changes are ignored.
            if (args.Property == Window.LeftProperty || args.Property == Window.TopProperty)
            {
                this.UpdateRenderRect();
            }
        }

        //====================================================================
        // ○ 속성 : 활성화된 창 렌더 컨텍스트  
        //====================================================================
        public static RuntimeWindowRenderContext Current
        {
            get => current;
            set
            {
                // Setting the same context again does nothing. Otherwise the previous context is
                // deactivated before the new one is activated, and either one may be null.
                if (current != value)
                {
                    current?.Deactivate();
                    current = value;
                    current?.Activate();
                }
            }
        }

    //========================================================================
    // ● 해제됨
    //========================================================================
        protected override void OnDisposed(EventArgs e)
        {
            // Removes both handlers added in the constructor, so a disposed context no longer
            // reacts to its window.
            this.Window.Activated -= this.Window_Activated;
            this.Window.PropertyChanged -= this.Window_PropertyChanged;
            base.OnDisposed(e);
        }

        private void UpdateRenderRect()
        {
        }

    //========================================================================
    // ● 창 이벤트 처리
    //========================================================================
        private void Window_Activated(object sender, UIElementEventArgs args)
        {
            // Activating the window makes this context the shared active window context. That
            // setter switches IsActive between the old and new contexts.
            Current = this;
        }

    //========================================================================
    // ● 내부 메소드
    //========================================================================
        private void Activate()
        {
            this.IsActive = true;
        }

        private void Deactivate()
        {
            this.IsActive = false;
        }
    }
}
