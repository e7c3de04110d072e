/*
 * Hosts one child element, either built from a content template or taken from the Content value,
 * and sizes that child inside the control. OnLoaded builds the child, OnUnloaded tears it down,
 * and while the control is loaded the Content and ContentTemplate change callbacks tear down the
 * current child and build a new one. The template wins over Content. A FrameworkElement Content is
 * hosted as-is. Any other non-null Content goes into a lazily created ContentPresenter that is
 * reused. The contentElement, contentTemplate and isLoaded fields hold this state between calls.
 */
using System;
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Zenrovik.UModeler.UI.Views;

namespace Zenrovik.UModeler.UI.Controls
{
    [ViewBaseScope("Content")]
    public class ContentControl : Control
    {
        /// <summary>
        /// Both content alignments default to Center and are registered with the Layout flag.
        /// </summary>
        public static readonly UIElementProperty HorizontalContentAlignmentProperty = UIElementProperty.Register<ContentControl, HorizontalAlignment>(
            nameof(HorizontalContentAlignment),
            HorizontalAlignment.Center,
            FrameworkElementPropertyFlags.Layout);

        public static readonly UIElementProperty VerticalContentAlignmentProperty = UIElementProperty.Register<ContentControl, VerticalAlignment>(
            nameof(VerticalContentAlignment),
            VerticalAlignment.Center,
            FrameworkElementPropertyFlags.Layout);

        /// <summary>
        /// Content has no flags, unlike ContentTemplate. Every change is routed through
        /// ContentPropertyChangedCallback to SetContent, whether or not the control is loaded.
        /// </summary>
        public static readonly UIElementProperty ContentProperty = UIElementProperty.Register<ContentControl, object>(
            nameof(Content),
            ContentPropertyChangedCallback);

        /// <summary>
        /// Each change is checked by ContentTemplatePropertyValidateCallback before
        /// ContentTemplatePropertyChangedCallback swaps the built element in SetContentTemplate.
        /// </summary>
        public static readonly UIElementProperty ContentTemplateProperty = UIElementProperty.Register<ContentControl, ContentTemplate>(
            nameof(ContentTemplate),
            new FrameworkElementPropertySettings<ContentControl, ContentTemplate>(FrameworkElementPropertyFlags.Layout) {
                ChangedCallback = ContentTemplatePropertyChangedCallback,
                ValidateCallback = ContentTemplatePropertyValidateCallback,
            });

        public static readonly UIElementEvent ContentChangedEvent = UIElementEvent.Register(typeof(ContentControl), nameof(ContentChanged));

        public HorizontalAlignment HorizontalContentAlignment {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalContentAlignment {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

        public object Content {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public ContentTemplate ContentTemplate {
            get { return (ContentTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        public event UIElementEventHandler ContentChanged {
            add { AddHandler(ContentChangedEvent, value); }
            remove { RemoveHandler(ContentChangedEvent, value); }
        }

        protected virtual void OnContentChanged(UIElementEventArgs e)
        {
            InvokeEvent(ContentChangedEvent, e);
        }

        /// <summary>
        /// base.OnMeasure always runs, but a measurable content element replaces its result
        /// entirely. With OmitSelfRendering the child does its own drawing, so it gets the whole
        /// available size without this control's Padding.
        /// </summary>
        protected override Size OnMeasure(Size availableSize)
        {
            var desiredSize = base.OnMeasure(availableSize);

            var contentElement = ContentElement;
            if (contentElement != null && contentElement.CanMeasure()) {
                // 自前で描画せず子要素が描画する場合は見た目のマージン、パディング、ボーダーなどを含めない
                if (OmitSelfRendering) {
                    return contentElement.MeasureSize(availableSize);
                }
                else {
                    return contentElement.MeasureSize(availableSize, Padding);
                }
            }

            return desiredSize;
        }

        /// <summary>
        /// Mirrors OnMeasure: the measurable content element decides the arranged size, with
        /// Padding applied only when this control renders itself.
        /// </summary>
        protected override Size OnArrange(Size availableSize)
        {
            var actualSize = base.OnArrange(availableSize);

            var contentElement = this.contentElement;
            if (contentElement != null && contentElement.CanMeasure()) {
                // 自前で描画せず子要素が描画する場合は見た目のマージン、パディング、ボーダーなどを含めない
                if (OmitSelfRendering) {
                    return contentElement.ArrangeSize(availableSize);
                }
                else {
                    return contentElement.ArrangeSize(availableSize, Padding);
                }
            }

            return actualSize;
        }

        /// <summary>
        /// Hook called right after a template-built element is created, given its templated parent
        /// and parented to this control.
        /// </summary>
        protected virtual void OnInitializeContentTemplate()
        {
        }

        /// <summary>
        /// Hook called before a template-built element is unparented and handed to the template's
        /// Destroy.
        /// </summary>
        protected virtual void OnReleaseContentTemplate()
        {
        }

        /// <summary>
        /// Null before load, after unload, and while loaded if Content is null and there is no
        /// template.
        /// </summary>
        protected FrameworkElement ContentElement => contentElement;

        protected override void OnLoaded(UIElementEventArgs e)
        {
            base.OnLoaded(e);

            // コンテンツが属するコントロールの初期化が完了する前にコンテキスト要素の初期化に取りかかると都合の悪いケースが
            // 出てしまう場合があるため、このイベント処理内でコントロールのロードが完了したフラグを建てておくものとする。

            if (ContentTemplate != null) {
                contentTemplate = ContentTemplate;
                contentElement = contentTemplate.Create(this);
                contentElement.SetValue(FrameworkElement.TemplatedParentPropertyKey, this);
                contentElement.VisualParent = this;
                OnInitializeContentTemplate();
            }
            else {
                var newElement = Content as FrameworkElement;
                if (newElement != null) {
                    contentElement = newElement;
                    contentElement.VisualParent = this;
                }
                else if (Content != null) {
                    contentElement = DefaultPresenter;
                    contentElement.SetValue(FrameworkElement.TemplatedParentPropertyKey, this);
                    contentElement.VisualParent = this;
                }
            }
            // From here on, Content and ContentTemplate changes rebuild the child at once. Before
            // this point they only store values for this method to read.
            isLoaded = true;
        }

        protected override void OnUnloaded(UIElementEventArgs e)
        {
            base.OnUnloaded(e);

            // Each teardown branch undoes one creation path. A template element is destroyed
            // through its template. A direct Content element is only unparented. The default
            // presenter is unparented and has its templated parent reset, but is kept for reuse.
            if (contentTemplate != null) {
                OnReleaseContentTemplate();
                contentElement.VisualParent = null;
                contentElement.ResetValue(FrameworkElement.TemplatedParentPropertyKey);
                contentTemplate.Destroy(this, contentElement);
                contentTemplate = null;
                contentElement = null;
            }
            else if (contentElement != null && contentElement != defaultPresenter) {
                contentElement.VisualParent = null;
                contentElement = null;
            }
            else if(contentElement != null && contentElement == defaultPresenter) {
                contentElement.VisualParent = null;
                contentElement.ResetValue(FrameworkElement.TemplatedParentPropertyKey);
                // MEMO: DefaultPresenter はコントロールの子要素なので解放せず再利用する
                contentElement = null;
            }
            // Each branch above nulls contentElement, so an error is logged only if an element is
            // still attached.
            if(contentElement != null) {
                Debug.LogError("321");
            }
            // Back to the unloaded state: later property changes store values without building
            // elements until the next OnLoaded.
            isLoaded = false;
        }

        /// <summary>
        /// Runs in two phases while loaded: remove the element built for the old state, then build
        /// one for newValue. With a template set, a Content change recreates the template element
        /// while the template itself stays in place.
        /// </summary>
        private void SetContent(object oldValue, object newValue)
        {
            // ロード済みなら呼び出し元コンポーネントは事前、事後にコンテンツの取得・生成処理を行うので、それ以前に末尾生成のコンテンツ削除処理を行う
            if (isLoaded) {
                if (contentTemplate != null) {
                    OnReleaseContentTemplate();
                    contentElement.VisualParent = null;
                    contentElement.ResetValue(FrameworkElement.TemplatedParentPropertyKey);
                    contentTemplate.Destroy(this, contentElement);
                    contentElement = null;
                }
                else if (oldValue is FrameworkElement) {
                    contentElement.VisualParent = null;
                    contentElement = null;
                }
                else if (contentElement != null && contentElement == defaultPresenter) {
                    contentElement.VisualParent = null;
                    contentElement.ResetValue(FrameworkElement.TemplatedParentPropertyKey);
                    // MEMO: DefaultPresenter はコントロールの子要素なので解放せず再利用する
                    contentElement = null;
                }
            }
            if (contentElement != null) {
                Debug.LogError("321");
            }
            if (isLoaded) {
                if (contentTemplate != null) {
                    contentElement = contentTemplate.Create(this);
                    contentElement.SetValue(FrameworkElement.TemplatedParentPropertyKey, this);
                    contentElement.VisualParent = this;
                    OnInitializeContentTemplate();
                }
                else {
                    var newElement = newValue as FrameworkElement;
                    if (newElement != null) {
                        contentElement = newElement;
                        contentElement.VisualParent = this;
                    }
                    else if (newValue != null) {
                        contentElement = DefaultPresenter;
                        contentElement.SetValue(FrameworkElement.TemplatedParentPropertyKey, this);
                        contentElement.VisualParent = this;
                    }
                }
            }
            // Raised for every Content change, even before load when no element is built.
            OnContentChanged(UIElementEventArgs.Empty);
        }

        /// <summary>コンテンツの表示テンプレートを差し替えます。</summary>
        private void SetContentTemplate(ContentTemplate oldValue, ContentTemplate newValue)
        {
            // ロード済みなら呼び出し元コンポーネントは事前、事後にコンテンツテンプレートの取得・生成処理を行うので、
            // それ以前にコンテンツテンプレートの削除処理を行う
            if (isLoaded) {
                // Tears down using the stored contentTemplate field, which still holds the old
                // template at this point, before the field is overwritten below.
                if (contentTemplate != null) {
                    OnReleaseContentTemplate();
                    contentElement.VisualParent = null;
                    contentElement.ResetValue(FrameworkElement.TemplatedParentPropertyKey);
                    contentTemplate.Destroy(this, contentElement);
                    contentTemplate = null;
                    contentElement = null;
                }
                else if (Content is FrameworkElement) {
                    contentElement.VisualParent = null;
                    contentElement = null;
                }
                else if(contentElement != null && contentElement == defaultPresenter) {
                    contentElement.VisualParent = null;
                    contentElement.ResetValue(FrameworkElement.TemplatedParentPropertyKey);
                    // MEMO: DefaultPresenter はコントロールの子要素なので解放せず再利用する
                    contentElement = null;
                }
            }
            if (contentElement != null) {
                Debug.LogError("321");
            }
            // Updated even when not loaded. OnLoaded reads ContentTemplate again anyway.
            contentTemplate = newValue;
            if (isLoaded) {
                if (contentTemplate != null) {
                    contentElement = contentTemplate.Create(this);
                    contentElement.SetValue(FrameworkElement.TemplatedParentPropertyKey, this);
                    contentElement.VisualParent = this;
                    OnInitializeContentTemplate();
                }
                else {
                    var newElement = Content as FrameworkElement;
                    if (newElement != null) {
                        contentElement = newElement;
                        contentElement.VisualParent = this;
                    }
                    else if (Content != null) {
                        contentElement = DefaultPresenter;
                        contentElement.SetValue(FrameworkElement.TemplatedParentPropertyKey, this);
                        contentElement.VisualParent = this;
                    }
                }
            }
        }

        private static void ContentPropertyChangedCallback(ContentControl contentControl, object oldValue, object newValue)
        {
            contentControl.SetContent(oldValue, newValue);
        }

        private static void ContentTemplatePropertyChangedCallback(ContentControl contentControl, ContentTemplate oldValue, ContentTemplate newValue)
        {
            contentControl.SetContentTemplate(oldValue, newValue);
        }

        private static void ContentTemplatePropertyValidateCallback(ContentControl contentControl, ContentTemplate value)
        {
            // A null template always passes. A template whose ElementType is ContentControl is
            // accepted for a HeaderedContentControl, because the derived runtime type is
            // assignable to the base type. The reverse pairing throws.
            if (value != null && !value.ElementType.IsAssignableFrom(contentControl.GetType())) {
                throw new ArgumentException($"'{value}' template of type b is not available for '{contentControl}'.", nameof(value));
            }
        }

        /// <summary>
        /// The child currently parented to this control. It is either template-built, taken from
        /// Content, or the default presenter.
        /// </summary>
        private FrameworkElement contentElement;
        /// <summary>
        /// The template that built contentElement, kept so teardown uses the same template's
        /// Destroy even after the ContentTemplate property has changed.
        /// </summary>
        private ContentTemplate contentTemplate;
        private ContentPresenter defaultPresenter;
        /// <summary>
        /// Created on first use and never destroyed. The same presenter is reattached across loads
        /// and content changes.
        /// </summary>
        private ContentPresenter DefaultPresenter {
            get {
                if(defaultPresenter == null) {
                    defaultPresenter = new ContentPresenter();
                }
                return defaultPresenter;
            }
        }
        private bool isLoaded;

    }
}
