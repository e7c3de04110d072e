/*
 * Implements a window element that an Application hosts, with routed Activated, Deactivated,
 * Opened and Closed events and layout properties for title, position, sizing and state. The
 * private application field marks whether the window is open. Show and ShowDialog set that field,
 * raise Opened and then hand the window to the application with a modal flag. Close hands the
 * window back to the application, clears the field and raises Closed. Activate only forwards to
 * Application.ActiveWindow, while the internal SetActivated and SetDeactivated flip IsActive,
 * raise their events and must be called in alternation.
 */
using System;
using System.ComponentModel;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// <see cref="Application"/>にオブジェクトを表示することで、GUI に組み込みクローズボタン、最小化ボタン、タイトルバーなどの基本のウィンドウ要素を含んだウィンドウを表示することができます。
    /// </summary>
    [TemplateItem(Template_DraggingElement, typeof(FrameworkElement))]
    [TemplateItem(Template_ResizeGrip, typeof(ResizeGrip))]
    [KeyboardContainer]
    public class Window : ContentControl {
        /// <summary>
        /// These template part names match the TemplateItem attributes above: one part is expected
        /// as a FrameworkElement and the other as a ResizeGrip.
        /// </summary>
        public const string Template_DraggingElement = "Template_DraggingElement";
        public const string Template_ResizeGrip = "Template_ResizeGrip";

        /// <summary>
        /// Kept private so that only Window code, through the internal IsActive setter, can write
        /// the otherwise read-only IsActive property.
        /// </summary>
        private static readonly UIElementPropertyKey IsActivePropertyKey;

        /// <summary>
        /// ウィンドウのアクティブ状態を表す<see cref="UIElementProperty"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty IsActiveProperty;

        /// <summary>
        /// ウィンドウのキャプションを表示する<see cref="UIElementProperty"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty TitleProperty;

        /// <summary>
        /// ウィンドウの左側部分の開始位置を表す<see cref="UIElementProperty"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty LeftProperty;

        /// <summary>
        /// ウィンドウの上部分の開始位置を表す<see cref="UIElementProperty"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty TopProperty;

        /// <summary>
        /// ウィンドウのサイズをウィンドウのコンテンツに従って変更する方法を定義する<see cref="UIElementProperty"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty SizeToContentProperty;

        /// <summary>
        /// ウィンドウのサイズ変更を行うかどうかを定義する<see cref="UIElementProperty"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty ResizeModeProperty;

        /// <summary>
        /// ウィンドウのサイズを最小化または最大化して表示するかを定義する<see cref="UIElementProperty"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty WindowStateProperty;

        /// <summary>
        /// ウィンドウを初めて表示したときの場所を定義する<see cref="UIElementProperty"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty StartupLocationProperty;

        /// <summary>
        /// <see cref="Window"/>を最前面に表示または最後面に表示するかを定義する<see cref="UIElementProperty"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty TopmostProperty;

        /// <summary>
        /// ウィンドウがアクティブになると発生する<see cref="Window.Activated"/>を識別します。
        /// </summary>
        public static readonly UIElementEvent ActivatedEvent;

        /// <summary>
        /// ウィンドウがアクティブでなくなったときに発生する<see cref="Window.Deactivated"/>を識別します。
        /// </summary>
        public static readonly UIElementEvent DeactivatedEvent;

        /// <summary>
        /// <see cref="Window.Show(Application)"/> または <see cref="Window.ShowDialog(Application)"/> メソッドによって、 Window への表示要求が行われたときに発生する<see cref="Window.Opened"/>を識別します。
        /// </summary>
        public static readonly UIElementEvent OpenedEvent;

        /// <summary>
        /// ウィンドウが閉じられたときに発生する<see cref="Window.Closed"/>を識別します。
        /// </summary>
        public static readonly UIElementEvent ClosedEvent;

        /// <summary>
        /// IsActivePropertyKey must be registered before IsActiveProperty is read from it; the
        /// other registrations do not depend on each other.
        /// </summary>
        static Window() {
            IsActivePropertyKey = UIElementProperty.RegisterReadOnly<Window, bool>(nameof(IsActive), FrameworkElementPropertyFlags.Render);
            IsActiveProperty = IsActivePropertyKey.Property;
            // Title is flagged as affecting layout, while IsActive above is flagged as affecting
            // rendering only.
            TitleProperty = UIElementProperty.RegisterString<Window>(nameof(Title), FrameworkElementPropertyFlags.Layout);
            // Left and Top default to positive infinity rather than 0, so Location reports
            // (PositiveInfinity, PositiveInfinity) for a window whose position was never set.
            LeftProperty = UIElementProperty.Register<Window, float>(nameof(Left),
                new FrameworkElementPropertySettings<Window, float>(FrameworkElementPropertyFlags.Layout) { DefaultValue = float.PositiveInfinity });
            TopProperty = UIElementProperty.Register<Window, float>(nameof(Top),
                new FrameworkElementPropertySettings<Window, float>(FrameworkElementPropertyFlags.Layout) { DefaultValue = float.PositiveInfinity });

            // These five registrations use the overload without settings, so no property flags or
            // explicit defaults are given here.
            SizeToContentProperty = UIElementProperty.Register<Window, SizeToContent>(nameof(SizeToContent));
            ResizeModeProperty = UIElementProperty.Register<Window, ResizeMode>(nameof(ResizeMode));
            WindowStateProperty = UIElementProperty.Register<Window, WindowState>(nameof(WindowState));
            StartupLocationProperty = UIElementProperty.Register<Window, StartupLocation>(nameof(StartupLocation));
            TopmostProperty = UIElementProperty.Register<Window, bool>(nameof(Topmost));

            ActivatedEvent = UIElementEvent.Register(typeof(Window), nameof(Activated));
            DeactivatedEvent = UIElementEvent.Register(typeof(Window), nameof(Deactivated));
            OpenedEvent = UIElementEvent.Register(typeof(Window), nameof(Opened));
            ClosedEvent = UIElementEvent.Register(typeof(Window), nameof(Closed));

            // Windows override the shared IsHitTestVisible default to true.
            IsHitTestVisibleProperty.AddOverride(typeof(Window), new UIElementPropertySettings() { DefaultValue = true });
        }

        /// <summary>
        /// Set by Show or ShowDialog and cleared by Close; every open-state check in this class
        /// tests this field.
        /// </summary>
        private Application application;

        /// <summary>
        /// 指定した<see cref="Application"/>でウィンドウを開きます。
        /// </summary>
        /// <param name="application">
        /// <see cref="Window"/>の所有者である<see cref="Application"/>。
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="application"/>の値がnullとして<see cref="ArgumentNullException"/>が発生します。
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="application"/><see cref="Application"/>で<see cref="Window"/>がすでに開いている場合は<see cref="InvalidOperationException"/>が発生します。
        /// </exception>
        public void Show(Application application) {
            // Null is rejected before the open-state check, so a null argument always reports
            // ArgumentNullException, even on a window that is already open.
            if (application == null) {
                throw new ArgumentNullException("application");
            }

            if (this.application != null) {
                throw new InvalidOperationException(String.Format("'{0}' is already in the shown state, so the Method '{1}' cannot be executed.", this, "Show"));
            }

            // The owner is stored before Opened runs, so an Opened handler that calls Show or
            // ShowDialog again on this window gets the InvalidOperationException above.
            this.application = application;

            this.InvokeEvent(OpenedEvent, new WindowOpenedEventArgs(application));

            // false marks the window as modeless; ShowDialog passes true.
            this.application.ShowWindowInternal(this, false);
        }

        /// <summary>
        /// 指定した<see cref="Application"/>でモーダルウィンドウを開きます。 モーダルは <see cref="Window"/>が閉じるまでユーザーが操作できません。
        /// </summary>
        /// <param name="application">
        /// <see cref="Window"/>の所有者である<see cref="Application"/>。
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="application"/>の値がnullとして<see cref="ArgumentNullException"/>が発生します。
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="application"/><see cref="Application"/>で<see cref="Window"/>がすでに開いている場合は<see cref="InvalidOperationException"/>が発生します。
        /// </exception>
        public void ShowDialog(Application application) {
            if (application == null) {
                throw new ArgumentNullException("application");
            }

            if (this.application != null) {
                throw new InvalidOperationException(String.Format("'{0}' is already in the shown state, so the Method '{1}' cannot be executed.", this, "ShowDialog"));
            }

            this.application = application;

            this.InvokeEvent(OpenedEvent, new WindowOpenedEventArgs(application));

            // Same sequence as Show except for the modal flag, so both methods share the rule that
            // a window is open in only one place at a time.
            this.application.ShowWindowInternal(this, true);
        }

        /// <summary>
        /// <see cref="Window"/>を閉じます  
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// <see cref="Window"/>がすでに閉じられているのをは<see cref="InvalidOperationException"/>が発生します。
        /// </exception>
        public void Close() {
            // Close and Activate use the same field test as the Show methods, so closing a window
            // that was never opened, or is already closed, throws.
            if (application == null) {
                throw new InvalidOperationException(String.Format("'{0}' is not already in the shown state, so the Method '{1}' cannot be executed.", this, "Close"));
            }

            // The application is told first, while the field still refers to it. The field is
            // cleared before Closed is raised, so a Closed handler can reopen the window with Show
            // or ShowDialog.
            application.CloseWindowInternal(this);

            application = null;

            InvokeEvent(ClosedEvent, UIElementEventArgs.Empty);
        }

        /// <summary>
        /// その<see cref="Window"/>を対象にアクティブ入力にして入力を受けられるようにします。
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// <see cref="Window"/>が開かれていないのでアクティブ化に失敗すると<see cref="InvalidOperationException"/>が発生します。
        /// </exception>
        public void Activate() {
            if (application == null) {
                throw new InvalidOperationException(String.Format("'{0}' is not already in the shown state, so the Method '{1}' cannot be executed.", this, "Activate"));
            }

            // Only sets the application's ActiveWindow; IsActive is not changed here directly.
            application.ActiveWindow = this;
        }

        /// <summary>
        /// アプリケーションによるウィンドウの制御を制限する枠の上にある、ウィンドウのキャプションを表示するテキストを取得または設定します。
        /// </summary>
        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// ウィンドウの開始位置を示す<see cref="Location"/>を<see cref="Left"/>と<see cref="Top"/>を使用して取得します。
        /// </summary>
        public Point Location {
            // Built from Left and Top on every read; it has no backing property of its own and no
            // setter.
            get { return new Point(Left, Top); }
        }

        /// <summary>
        /// ウィンドウの起動時の左側の幅を取得または設定します。
        /// </summary>
        public float Left {
            get { return (float)GetValue(LeftProperty); }
            set { SetValue(LeftProperty, value); }
        }

        /// <summary>
        /// ウィンドウの起動時の上部の幅を取得または設定します。
        /// </summary>
        public float Top {
            get { return (float)GetValue(TopProperty); }
            set { SetValue(TopProperty, value); }
        }

        /// <summary>
        /// ウィンドウがアクティブか否かを表すブール値を取得します。
        /// </summary>
        public bool IsActive {
            get { return (bool)GetValue(IsActiveProperty); }
            // Writes through the private key, so only code in this assembly can change the
            // read-only IsActive.
            internal set { SetValue(IsActivePropertyKey, value); }
        }

        /// <summary>
        /// ウィンドウのサイズを、ウィンドウのコンテンツに従って変更する方法を決定する値を取得または設定します。
        /// </summary>
        public SizeToContent SizeToContent {
            get { return (SizeToContent)GetValue(SizeToContentProperty); }
            set { SetValue(SizeToContentProperty, value); }
        }

        /// <summary>
        /// ウィンドウのサイズ変更を許可するかどうかを示す値を取得または設定します。
        /// </summary>
        public ResizeMode ResizeMode {
            get { return (ResizeMode)GetValue(ResizeModeProperty); }
            set { SetValue(ResizeModeProperty, value); }
        }

        /// <summary>
        /// ウィンドウのサイズを最小化または最大化して表示するかを決定する列挙値を取得または設定します。
        /// </summary>
        public WindowState WindowState {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        /// <summary>
        /// ウィンドウを初めて表示したときの場所を決定する列挙値を取得または設定します。
        /// </summary>
        public StartupLocation StartupLocation {
            get { return (StartupLocation)GetValue(StartupLocationProperty); }
            set { SetValue(StartupLocationProperty, value); }
        }

        /// <summary>
        /// ウィンドウを最前面に表示する場合にはtrue、ウィンドウの表示順序を変えない場合はfalseを返す値を取得または設定します
        /// </summary>
        public bool Topmost {
            get { return (bool)GetValue(TopmostProperty); }
            set { SetValue(TopmostProperty, value); }
        }

        /// <summary>
        /// ウィンドウがアクティブ化したときに実行されます。
        /// </summary>
        public event UIElementEventHandler Activated {
            // All four events go through AddHandler and RemoveHandler with their registered
            // UIElementEvent, so handlers are kept by the element's event system, not in a
            // delegate field.
            add { AddHandler(ActivatedEvent, value); }
            remove { RemoveHandler(ActivatedEvent, value); }
        }

        /// <summary>
        /// ウィンドウが非アクティブなときに実行されます。
        /// </summary>
        public event UIElementEventHandler Deactivated {
            add { AddHandler(DeactivatedEvent, value); }
            remove { RemoveHandler(DeactivatedEvent, value); }
        }

        /// <summary>
        /// ウィンドウを開くときに実行されます。
        /// </summary>
        public event UIElementEventHandler<WindowOpenedEventArgs> Opened {
            // Opened handlers receive WindowOpenedEventArgs carrying the application the window is
            // being shown in, while the other three events are raised with
            // UIElementEventArgs.Empty.
            add { this.AddHandler(OpenedEvent, value); }
            remove { this.RemoveHandler(OpenedEvent, value); }
        }

        /// <summary>
        /// ウィンドウが閉じられたときに実行されます。
        /// </summary>
        public event UIElementEventHandler Closed {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        /// <summary>
        /// Hidden from editor code completion by EditorBrowsable and settable only internally;
        /// nothing in this class reads it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal bool IsReloading {
            get;
            set;
        }

        internal void SetActivated() {
            // Activation must alternate with deactivation: activating a window that is already
            // active throws, so the caller must track the state or call SetDeactivated first.
            if (IsActive) {
                throw new InvalidOperationException("Window is already active.");
            }

            // IsActive is set before Activated is raised, so handlers already see the window as
            // active.
            IsActive = true;

            InvokeEvent(ActivatedEvent, UIElementEventArgs.Empty);
        }

        internal void SetDeactivated() {
            if (!IsActive) {
                throw new InvalidOperationException("Window is not active.");
            }

            // Likewise, IsActive is cleared before Deactivated is raised, so handlers see it as
            // false.
            IsActive = false;

            InvokeEvent(DeactivatedEvent, UIElementEventArgs.Empty);
        }
    }
}
