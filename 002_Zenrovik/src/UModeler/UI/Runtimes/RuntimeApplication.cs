/*
 * Runs the single runtime (non-editor) UI application on top of Unity's immediate-mode GUI.
 * Initialize creates the one static instance and Release tears it down, so the two must be called
 * in that order. Windows, topmost popups and context menus are each kept in their own list of
 * render contexts. RefreshRenderList joins these lists, bottom to top, into renderList. On each
 * Unity GUI event, OnGUI handles dragging, resizing and closing context menus on a left click. It
 * then renders or dispatches through renderList, and finally disposes the contexts that Remove and
 * CloseWindow only queued. Editor-only members such as gizmo snapping, asset paths and dirty flags
 * are fixed values, pass-throughs or do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.Runtimes
{
//============================================================================
// ■ RuntimeApplication
//============================================================================
    public class RuntimeApplication : Zenrovik.UModeler.UI.Application
    {
    //========================================================================
    // ● 클래스 생성자
    //========================================================================
        static RuntimeApplication()
        {
        }

    //========================================================================
    // ● 필드
    //========================================================================
        private static RuntimeApplication current;
        /// <summary>
        /// Each of the three owned lists has a matching remove queue. Removals are only queued
        /// while events are running, and OnGUI drains the queues after rendering, so a context that
        /// closes during its own event is disposed after the pass ends.
        /// </summary>
        private readonly List<RuntimeRenderContext> windowList = new List<RuntimeRenderContext>();
        private readonly List<RuntimeRenderContext> windowRemoveList = new List<RuntimeRenderContext>();
        private readonly List<RuntimeRenderContext> topmostList = new List<RuntimeRenderContext>();
        private readonly List<RuntimeRenderContext> topmostRemoveList = new List<RuntimeRenderContext>();
        private readonly List<RuntimeRenderContext> contextMenuList = new List<RuntimeRenderContext>();
        private readonly List<RuntimeRenderContext> contextMenuRemoveList = new List<RuntimeRenderContext>();
        /// <summary>
        /// Holds all live contexts in draw order, bottom to top: windows, then topmost popups, then
        /// context menus. Both hit testing and rendering depend on this order.
        /// </summary>
        private readonly List<RuntimeRenderContext> renderList = new List<RuntimeRenderContext>();
        private RuntimeRenderContext activeContext;
        /// <summary>
        /// Drag state: the context being moved plus its location and the mouse point captured on
        /// mouse down. A non-null downContext means a drag is in progress.
        /// </summary>
        private RuntimeRenderContext downContext;
        private Point downRenderLocation;
        private Point downPoint;
        /// <summary>
        /// Resize state captured on mouse down. Every drag event recomputes the rect from these
        /// snapshots instead of adding to the current rect, so small errors do not pile up.
        /// </summary>
        private ResizeFlags resizeType;
        private RuntimeRenderContext resizeContext;
        private Rect resizeRenderRect;
        private Point resizePoint;

    //========================================================================
    // ● 생성자
    //========================================================================
        protected RuntimeApplication()
        {
            // If none of the three platforms matches, Platform keeps its default value. A get-only
            // auto property can only be assigned here in the constructor.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) this.Platform = OSPlatform.Windows;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) this.Platform = OSPlatform.OSX;
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) this.Platform = OSPlatform.Linux;

            // Maps control types to the runtime render styles, so runtime context menus, windows
            // and system buttons pick up these looks.
            this.Resources[typeof(ContextMenu)] = RuntimeRenderStyles.ContextMenu;
            this.Resources[typeof(Window)] = RuntimeRenderStyles.Window;
            this.Resources[typeof(Controls.SystemButton)] = RuntimeRenderStyles.SystemButton;
        }

    //========================================================================
    // ● 속성
    //========================================================================
        public new static RuntimeApplication Current
        {
            get
			{
                // Throws rather than returning null, so any access before Initialize or after
                // Release fails right away.
                if (current == null) throw new InvalidOperationException(string.Format("Instance '{0}' does not exist.", typeof(RuntimeApplication)));
                return current;
			}
        }

        public override string Version => "1.0.0";
        public override string DisplayName => "Runtime Version";
        public override string AssetPath => string.Empty;
        public bool RequiresRepaint { get; private set; }
        /// <summary>
        /// Each UI unit takes 2 screen pixels. Mouse positions, the screen rect and high-resolution
        /// texture sizes are all divided by this value.
        /// </summary>
        public override float Scale => 2;
        public override bool IsEditor => false;
        public override float PixelsPerPoint => 1;
        /// <summary>
        /// Gives the screen size in UI units. For example, a 1920x1080 screen with Scale 2 gives a
        /// rect of 960x540 at the origin.
        /// </summary>
        public Rect ScreenRect => new Rect(0, 0, Screen.width / this.Scale, Screen.height / this.Scale);

        //====================================================================
        // ○ Platform
        //====================================================================
        public override OSPlatform Platform { get; }

    //========================================================================
    // ● 공개 메소드
    //========================================================================
        // UApplication 초기화 시
        internal static RuntimeApplication Initialize(IList<object> objectList)
        {
            // Allows only one instance at a time. Release sets current back to null, which makes
            // another Initialize possible.
            if (current != null) throw new InvalidOperationException(string.Format("Only one '{0}' can be created.", typeof(RuntimeApplication)));

            current = new RuntimeApplication();
            // Sets current before the base Initialize runs, so code reached from that call can
            // already use Current.
            current.Initialize(false, false);
            DefaultCurrent = current;

            return current;
        }

        // 프로그램 해제
        internal void Release()
        {
            if (current == null) throw new InvalidOperationException(string.Format("Instance '{0}' does not exist.", typeof(RuntimeApplication)));

            // Loops over copies of the lists, so a list can change while an item is being disposed
            // without breaking the loop.
            foreach (var item in this.windowList.ToArray())
            {
                item.Dispose();
            }
            foreach (var item in this.topmostList.ToArray())
            {
                item.Dispose();
            }
            foreach (var item in this.contextMenuList.ToArray())
            {
                item.Dispose();
            }
            this.windowList.Clear();
            this.topmostList.Clear();
            this.contextMenuList.Clear();
            this.renderList.Clear();

            // Releases the base application first, then clears the static references, so Current
            // still resolves while the base release runs.
            this.Release(false);
            current = null;
            // The render scopes leave the application they restored as Current: clear it too.
            UI.Application.Current = DefaultCurrent = null;
            RuntimeWindowUtility.Reset();
        }

        internal void UpdateInternal(float deltaTime)
        {
            // Windows are updated before the base update runs. Topmost contexts and context menus
            // are not updated in this loop.
            foreach (var item in this.windowList)
            {
                item.UpdateRuntime(deltaTime);
            }

            base.UpdateInternal(deltaTime);
        }

        public override void SetDelayCall(Action delayAction)
        {
        }

        // 스테이지에 게임 오브젝트 추가 시
        internal override void PlaceGameObjectInCurrentStage(GameObject gameObject)
        {
        }

    //========================================================================
    // ● 보호 메소드
    //========================================================================
        internal override string GetAssetPath(UnityEngine.Object assetObject) => string.Empty;

    //========================================================================
    // ● 내부 메소드
    //========================================================================
        // 렌더 컨텍스트 삭제 시
        internal void Remove(RuntimeRenderContext renderContext)
        {
            if (renderContext == null) throw new ArgumentNullException(nameof(renderContext));

            // A topmost context and a normal window go to different remove queues because they
            // live in different owning lists. The queued item is only disposed at the end of the
            // next OnGUI.
            if (renderContext.Topmost)
            {
                this.topmostRemoveList.Add(renderContext);
                return;
            }
            this.windowRemoveList.Add(renderContext);
        }

        // 팝업 메뉴 삭제 시
        internal void Remove(RuntimeContextMenuRenderContext renderContext)
        {
            if (renderContext == null) throw new ArgumentNullException(nameof(renderContext));

            // This overload is picked whenever the argument's static type is the context-menu
            // context, so menus always go to their own queue.
            this.contextMenuRemoveList.Add(renderContext);
        }

        // OnGUI 시
        internal bool OnGUI()
        {
            // Resets the flag on every event, before any handling is done.
            this.RequiresRepaint = false;

            var eventType = Event.current.type;
            // Converts Unity's pixel mouse position into UI units. For example, pixel (200,100)
            // becomes (100,50) with Scale 2.
            var mousePosition = (Point)Event.current.mousePosition / this.Scale;
            var button = Event.current.button;

            if (eventType == EventType.MouseDown && button == 0)
            {
                // Because renderList runs bottom to top, LastOrDefault over the hits below picks
                // the frontmost window or menu under the cursor. The query is lazy and is run once
                // for each OfType call.
                var visualList = this.renderList.Where(item => item.Contains(mousePosition)).Select(item => item.Root);
                var window = visualList.OfType<Window>().LastOrDefault();
                var contextMenu = visualList.OfType<ContextMenu>().LastOrDefault();

                // Activates the clicked window on every left click, or clears the active window to
                // null when the click misses every window.
                this.ActiveWindow = window;

                // 드래그
                if (window != null && window.WindowState == WindowState.Normal && window.ContentTemplate != null)
                {
                    // 드래그 찾기
                    var draggingElement = window.ContentTemplate.Find(window, "Template_DraggingElement");
                    // Dragging is possible only in the Normal state and only when the template has
                    // a dragging element. Maximized and minimized windows do not move.
                    if (draggingElement != null)
                    {
                        var context = RenderContext.GetRenderContext(window) as RuntimeRenderContext;
                        var renderPoint = mousePosition;

                        // 마우스가 드래그 영역 내에 있는지 테스트
                        // 특정 오브젝트 위에가 아닌, 드래그가 불가능한 엘리먼트를 고려해야 한다.
                        var testElements = RenderContext.GetHitTest(window, renderPoint);
                        // Starts a drag only when the topmost hit element is the drag area itself.
                        // A click on a control that sits inside the drag area therefore does not
                        // move the window.
                        if (testElements.FirstOrDefault() == draggingElement)
                        {
                            this.downContext = context;
                            this.downRenderLocation = context.RenderLocation;
                            this.downPoint = mousePosition;
                            Debug.Log("drag begin");
                        }
                    }

                    // 리사이즈
                    var resizeGrip = window.ContentTemplate.Find(window, "Template_ResizeGrip") as ResizeGrip;
                    // Starts a resize only when no drag started on this click, so drag wins when
                    // both could apply. A grip whose ResizeType is None is ignored.
                    if (resizeGrip != null && this.downContext == null && resizeGrip.ResizeType != ResizeFlags.None)
                    {
                        var context = RenderContext.GetRenderContext(window) as RuntimeRenderContext;
                        Debug.Log(resizeGrip.ResizeType);
                        this.resizeContext = context;
                        this.resizeType = resizeGrip.ResizeType;
                        this.resizeRenderRect = context.RenderRect;
                        this.resizePoint = mousePosition;
                    }
                }

                // 컨텍스트 메뉴 체크
                if (contextMenu == null)
                {
                    // A left click that hits no context menu queues every open menu for removal,
                    // which closes menus on an outside click.
                    this.contextMenuRemoveList.AddRange(this.contextMenuList);
                }
            }
            if (eventType == EventType.MouseUp && button == 0)
            {
                // Ends any drag or resize on left mouse up by clearing its captured state.
                if (this.downContext != null)
                {
                    this.downContext = null;
                    this.downRenderLocation = Point.Empty;
                    this.downPoint = Point.Empty;
                    Debug.Log("drag end");
                }

                if (this.resizeContext != null)
                {
                    this.resizeContext = null;
                    this.resizeRenderRect = Rect.Empty;
                    this.resizePoint = Point.Empty;
                }
            }
            if (eventType == EventType.MouseDrag && button == 0)
            {
                if (this.downContext != null)
                {
                    // Moves the window by the total offset from the mouse-down point. For example,
                    // with a down point of (100,50) and a start location of (20,30), the mouse at
                    // (110,55) puts the window at (30,35).
                    var distance = mousePosition - this.downPoint;
                    var renderLocation = this.downRenderLocation + distance;
                    this.downContext.RenderLocation = renderLocation;
                }
                else if (this.resizeContext != null)
                {
                    // Each grip type adds to the rect captured at mouse down both a Size term and
                    // a Point term built from the total mouse offset. For example, a LeftTop drag
                    // with distance (-10,-5) adds Size(10,5) and Point(-10,-5), while Right with
                    // distance (15,0) adds Size(15,0) and no offset. Any other value has no
                    // branch, so the rect stays the same.
                    var distance = mousePosition - this.resizePoint;

                    if (this.resizeType == ResizeFlags.LeftTop) this.resizeContext.RenderRect = this.resizeRenderRect + new Size(-distance.X, -distance.Y) + new Point(distance.X, distance.Y);
                    else if (this.resizeType == ResizeFlags.Top) this.resizeContext.RenderRect = this.resizeRenderRect + new Size(0, -distance.Y) + new Point(0, distance.Y);
                    else if (this.resizeType == ResizeFlags.RightTop) this.resizeContext.RenderRect = this.resizeRenderRect + new Size(distance.X, -distance.Y) + new Point(0, distance.Y);
                    else if (this.resizeType == ResizeFlags.Left) this.resizeContext.RenderRect = this.resizeRenderRect + new Size(-distance.X, 0) + new Point(distance.X, 0);
                    else if (this.resizeType == ResizeFlags.Right) this.resizeContext.RenderRect = this.resizeRenderRect + new Size(distance.X, 0) + new Point(0, 0);
                    else if (this.resizeType == ResizeFlags.LeftBottom) this.resizeContext.RenderRect = this.resizeRenderRect + new Size(-distance.X, distance.Y) + new Point(distance.X, 0);
                    else if (this.resizeType == ResizeFlags.Bottom) this.resizeContext.RenderRect = this.resizeRenderRect + new Size(0, distance.Y) + new Point(0, 0);
                    else if (this.resizeType == ResizeFlags.RightBottom) this.resizeContext.RenderRect = this.resizeRenderRect + new Size(distance.X, distance.Y) + new Point(0, 0);
                }
            }

            if (eventType == EventType.Layout && this.ActiveWindow != null && this.ActiveWindow.IsLoaded)
            {
                var activeWindowRenderContext = RuntimeRenderContext.GetRenderContext(this.ActiveWindow);
                var renderRect = activeWindowRenderContext.RenderRect;
            }

            // Elements lay out in units: drawn at Scale screen pixels a unit, as the events above read them.
            GUI.matrix = Matrix4x4.Scale(new Vector3(this.Scale, this.Scale, 1));
            // Renders a copy of the list. OnGUI handlers can then queue or show contexts while the
            // loop is running.
            RenderGUI(eventType, this.renderList.ToArray());

            // Distinct matters because the same menu can be queued twice in one event, once by the
            // outside-click check and once by the ActiveWindow change handler. Without it, the
            // menu would be disposed twice.
            foreach (var item in this.windowRemoveList.Distinct())
            {
                this.windowList.Remove(item);
                this.renderList.Remove(item);
                item.Dispose();
            }

            foreach (var item in this.topmostRemoveList.Distinct())
            {
                this.topmostList.Remove(item);
                this.renderList.Remove(item);
                item.Dispose();
            }

            foreach (var item in this.contextMenuRemoveList.Distinct())
            {
                this.contextMenuList.Remove(item);
                this.renderList.Remove(item);
                item.Dispose();
            }

            this.windowRemoveList.Clear();
            this.topmostRemoveList.Clear();
            this.contextMenuRemoveList.Clear();

            // After removals, the frontmost remaining context becomes Current. When nothing is
            // left, Current is null.
            RuntimeRenderContext.Current = this.renderList.LastOrDefault();

            // Returns true as soon as any window, popup or menu context reports that it needs
            // another repaint.
            return this.TestRequiresRepaint();
        }

        // 컨텍스트 메뉴 표시 시
        protected override void ShowContextMenu(ContextMenu contextMenu)
        {
            // New menus are added at the end of the menu list, so after the refresh they sit on
            // top of everything else.
            var renderContext = new RuntimeContextMenuRenderContext(contextMenu);
            this.contextMenuList.Add(renderContext);

            // Releases any mouse capture held by the active window's context, so the element that
            // opened the menu does not go on taking mouse input.
            if (this.activeContext != null && this.activeContext.CapturedElement != null)
            {
                this.activeContext.ReleaseCapture();
            }

            this.RefreshRenderList();
        }

        // 팝업 표시 시
        protected override void ShowPopup(Popup popup)
        {
            var renderContext = new RuntimePopupRenderContext(popup);
            this.topmostList.Add(renderContext);
            // A popup goes into the topmost list, and its window becomes the active window.
            this.ActiveWindow = renderContext.Window;

            this.RefreshRenderList();
        }

        // 창 표시 시
        protected override void ShowWindow(Window window, bool isModal)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));

            // A window that already has a render context is rejected, so each window can be shown
            // only once at a time.
            if (RenderContext.GetRenderContext(window) != null)
            {
                throw new ArgumentException(string.Format("이미 사용중이기 때문에 '{0}' 에 추가할 수 없습니다.", typeof(RuntimeApplication)), nameof(window));
            }

            var renderContext = new RuntimeWindowRenderContext(window);
            this.windowList.Add(renderContext);
            // The application's own Activated handler brings the window's context to the front of
            // its list. The context also listens to Activated separately.
            window.Activated += this.Window_Activated;

            this.RefreshRenderList();
        }

        // 창 삭제 시
        protected override void CloseWindow(Window window)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));

            var renderContext = RenderContext.GetRenderContext(window);
            if (renderContext == null)
            {
                throw new ArgumentException(string.Format("사용중인 상태가 아니기 때문에 '{0}' 에서 제거할 수 없습니다.", typeof(RuntimeApplication)), nameof(window));
            }
            // Rejects contexts that are not in windowList, and also contexts already queued for
            // removal, so closing the same window twice before the next OnGUI throws.
            if (this.windowList.Contains(renderContext) == false ||
                this.windowRemoveList.Contains(renderContext) == true)
            {
                throw new ArgumentException(string.Format("'{0}' 에서 관리되는 인스턴스가 아니기 때문에 제거할 수 없습니다.", typeof(RuntimeApplication)), nameof(window));
            }
            // The window is only queued here. It stays in the lists and keeps rendering until the
            // end of the next OnGUI.
            this.windowRemoveList.Add(renderContext as RuntimeWindowRenderContext);
        }

    //========================================================================
    // ● 기즈모
    //========================================================================
        //====================================================================
        // ○ 활성화된 선택 게임오브젝트
        //====================================================================
        internal override GameObject SelectionActiveGameObject { get; set; }

        //====================================================================
        // ○ 증가 스냅 활성화 여부
        //====================================================================
        internal override bool incrementalSnapActive { get; set; }

        //====================================================================
        // ○ 그리드 스냅 활성화 여부
        //====================================================================
        internal override bool gridSnapActive => false;

        //====================================================================
        // ○ 그리드 스냅 활성화 여부
        //====================================================================
        internal override bool gridSnapEnabled { get; set; }

        //====================================================================
        // ○ 회전
        //====================================================================
        internal override float rotate { get; set; }

        //====================================================================
        // ○ 스케일
        //====================================================================
        internal override float scale { get; set; }

        //====================================================================
        // ○ 그리드 크기
        //====================================================================
        internal override Vector3 gridSize { get; set; } = Vector3.zero;

        //====================================================================
        // ○ 이동 값 (그리드 스위치와 SHIFT 키로 조작되는)
        //====================================================================
        internal override Vector3 move { get; set; } = Vector3.zero;

        //====================================================================
        // ○ 그리드화된 월드 좌표 구하기
        //====================================================================
        internal override Vector3 WorldGridPosition(UnityEngine.Transform transform, Vector3 localPosition) => localPosition;

        //====================================================================
        // ○ 크기 스냅하기
        //====================================================================
        internal override Vector3 Snap(Vector3 size) => size;

    //========================================================================
    // ● 관찰 가능 속성 변경 시
    //========================================================================
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs the base handler first, so other subscribers see the change before menus are
            // queued for closing.
            base.OnPropertyChanged(e);

            if (e.PropertyName == nameof(ActiveWindow))
            {
                // Any change of the active window closes every open context menu and updates
                // activeContext to match the new window's context.
                this.contextMenuRemoveList.AddRange(this.contextMenuList);
                this.activeContext = this.ActiveWindow == null ? null : RuntimeRenderContext.GetRenderContext(this.ActiveWindow);
            }
        }

    //========================================================================
    // ● 내부 메소드
    //========================================================================
        // 렌더링 목록 새로 고침
        private void RefreshRenderList()
        {
            // Rebuilds renderList in the fixed order windows, topmost, menus. Anything added later
            // in this order draws on top and is hit-tested first.
            this.renderList.Clear();
            this.renderList.AddRange(this.windowList);
            this.renderList.AddRange(this.topmostList);
            this.renderList.AddRange(this.contextMenuList);

            // The topmost menu takes priority for Current. Without menus, the active window's
            // context is used, and with no active window Current is null.
            if (this.contextMenuList.Any())
            {
                RuntimeRenderContext.Current = this.contextMenuList.LastOrDefault();
            }
            else if (this.ActiveWindow != null)
            {
                RuntimeRenderContext.Current = RenderContext.GetRenderContext(this.ActiveWindow) as RuntimeRenderContext;
            }
            else
            {
                RuntimeRenderContext.Current = null;
            }
        }

        // GUI 출력하기
        private static void RenderGUI(EventType eventType, RuntimeRenderContext[] renderContextList)
        {
            // A Repaint walks from bottom to top, so each later context is drawn over the earlier
            // ones.
            if (eventType == EventType.Repaint)    // 아래 렌더리스트부터 출력 시
            {
                for (int index = 0; index < renderContextList.Length; ++index)
                {
                    renderContextList[index].Render();
                }
            }
            else            // 위 렌더리스트부터 출력
            {
                // Other events walk from top to bottom, so the frontmost context is reached first.
                for (int index = renderContextList.Length - 1; index >= 0; --index)
                {
                    renderContextList[index].Render();
                }
            }
        }

        // 창 활성화 시
        private void Window_Activated(object sender, UIElementEventArgs args)
        {
            var window = sender as Window;
            if (window != null)
            {
                var renderContext = RenderContext.GetRenderContext(window) as RuntimeRenderContext;
                // Moves the activated window's context to the end of its own list. This brings the
                // window to the front among its peers but never above topmost contexts or menus.
                if (this.topmostList.Contains(renderContext))
                {
                    this.topmostList.Remove(renderContext);
                    this.topmostList.Add(renderContext);
                }
                else
                {
                    this.windowList.Remove(renderContext);
                    this.windowList.Add(renderContext);
                }

                this.RefreshRenderList();
            }
        }

        // 다시 출력 요청 여부 테스트
        private bool TestRequiresRepaint()
        {
            // 테스트 : 창
            foreach (var item in this.windowList)
            {
                // Lists are checked in draw order, and the first context that reports a needed
                // repaint ends the search.
                if (item.RequiresRepaint) return true;
            }

            // 테스트 : 팝업
            foreach (var item in this.topmostList)
            {
                if (item.RequiresRepaint) return true;
            }

            // 테스트 : 팝업 메뉴
            foreach (var item in this.contextMenuList)
            {
                if (item.RequiresRepaint) return true;
            }

            return false;
        }
	//========================================================================
	// ● 프로젝트 관련
	//========================================================================
		//====================================================================
		// ○ 오브젝트 수정여부 설정
		//====================================================================
		internal override void SetDirty(UnityEngine.Object assetObject) {
			
		}

		//====================================================================
		// ○ Transform 의 수정된 정보를 갱신한다.
		//====================================================================
		internal override void ApplyTransformModifiedProperties(UnityEngine.Transform transform, Vector3 localPostion, Quaternion localRotation, Vector3 localScale) {
			
		}
    }
}
