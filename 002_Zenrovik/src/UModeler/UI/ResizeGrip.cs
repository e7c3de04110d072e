/*
 * An element whose border band acts as a resize handle. Thickness sets the band width, and
 * ResizeFilter masks which directions are allowed. On each preview mouse move it works out which
 * edge or corner the pointer is over and publishes that through the read-only ResizeType property.
 * Hit testing uses the same computation, so a point that maps to no allowed direction is not a
 * hit.
 */
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI
{
    public class ResizeGrip : FrameworkElement
    {
        public static readonly UIElementProperty ResizeFilterProperty;
        public static readonly UIElementProperty ThicknessProperty;
        /// <summary>
        /// Only this key can write ResizeType, so outside code can read it but not set it.
        /// </summary>
        private static readonly UIElementPropertyKey ResizeTypePropertyKey;
        public static readonly UIElementProperty ResizeTypeProperty;

        static ResizeGrip()
        {
            ResizeFilterProperty = UIElementProperty.Register<ResizeGrip, ResizeFlags>("ResizeFilter", ResizeFlags.All);
            ResizeTypePropertyKey = UIElementProperty.RegisterReadOnly<ResizeGrip, ResizeFlags>("ResizeType");
            ResizeTypeProperty = ResizeTypePropertyKey.Property;
            ThicknessProperty = UIElementProperty.Register<ResizeGrip, Thickness>("Thickness", new Thickness(8));

            // Hit testing is on by default for this type, so the grip receives mouse input without
            // extra setup.
            IsHitTestVisibleProperty.AddOverride(typeof(ResizeGrip), new UIElementPropertySettings() { DefaultValue = true });
        }

        public ResizeFlags ResizeFilter
        {
            get
            {
                return (ResizeFlags)GetValue(ResizeFilterProperty);
            }
            set
            {
                SetValue(ResizeFilterProperty, value);
            }
        }

        public ResizeFlags ResizeType
        {
            get
            {
                return (ResizeFlags)GetValue(ResizeTypeProperty);
            }
        }

        public Thickness Thickness
        {
            get
            {
                return (Thickness)GetValue(ThicknessProperty);
            }
            set
            {
                SetValue(ThicknessProperty, value);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            var point = e.GetPoint(this);
            var filter = ResizeFilter;
            // The filter is a bit mask that clears any direction not set in ResizeFilter. With the
            // default All, every detected direction survives.
            var resizeType = GetResizeType(this, point) & filter;
            SetFinalValue(ResizeTypePropertyKey, resizeType);
        }

        protected override bool HitTest(Point point)
        {
            var filter = ResizeFilter;
            // A point counts as a hit only when at least one allowed direction remains after
            // masking.
            return (GetResizeType(this, point) & filter) != ResizeFlags.None;
        }

        private static ResizeFlags GetResizeType(ResizeGrip resizeGrip, Point point)
        {
            var renderContext = RenderContext.GetRenderContext(resizeGrip);
            // Without an active render context no geometry is evaluated and the result is None, so
            // the grip neither hits nor reports a direction.
            if (renderContext != null && renderContext.IsActive)
            {
                // The outer rect is the element's own size at the origin, matching the local point
                // from e.GetPoint(this). The inner rect is that minus the Thickness band.
                Rect outerRect = new Rect(Point.Empty, resizeGrip.ActualSize);
                Rect innerRect = outerRect - resizeGrip.Thickness;

                return ResizeUtility.GetResizeType(outerRect, innerRect, point);
            }
            else
            {
                return ResizeFlags.None;
            }
        }
    }
}
