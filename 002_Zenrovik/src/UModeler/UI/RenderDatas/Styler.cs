/*
 * Keeps a pair of Unity GUIStyles in sync for one element. The layout style holds unscaled units,
 * while the render style has its fixed sizes, margins, padding and font size multiplied by the
 * application scale. The constructor hands both styles to the caller through out parameters and
 * keeps them itself, so every Update method changes objects the caller already holds.
 * GenerateBackground builds a bordered, rounded texture through TextureGenerator and applies it to
 * all eight style states, together with the border insets it returns. The scale is read once, at
 * construction, so a later change to Application.Scale does not reach this instance.
 */
using System;
using System.Reflection;
using Zenrovik.UModeler.UI.Data;
using UEGUIStyleState = UnityEngine.GUIStyleState;
using UEPixelPerfectTexture = Zenrovik.UModeler.UI.RenderDatas.TextureGenerator;
using UETexture2D = UnityEngine.Texture2D;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    public sealed class Styler
    {
        private readonly Application application;
        private readonly UnityEngine.GUIStyle layoutStyle;
        private readonly UnityEngine.GUIStyle renderStyle;
        /// <summary>
        /// The application scale captured at construction; it is multiplied into render-style
        /// values only.
        /// </summary>
        private readonly float scale;

        public Styler(Application application, out UnityEngine.GUIStyle layoutStyle, out UnityEngine.GUIStyle renderStyle)
        {
            // A null application throws at once, because later background calls read its IsEditor
            // and PixelsPerPoint.
            this.application = application ?? throw new System.ArgumentNullException("application");
            // Both styles start as copies of GUIStyle.none and stretch in both directions until an
            // alignment update or GenerateBackground turns that off.
            var layoutStyle1 = new UnityEngine.GUIStyle(UnityEngine.GUIStyle.none);
            layoutStyle1.stretchHeight = true;
            layoutStyle1.stretchWidth = true;
            layoutStyle = layoutStyle1;
            this.layoutStyle = layoutStyle1;
            var renderStyle1 = new UnityEngine.GUIStyle(UnityEngine.GUIStyle.none);
            renderStyle1.stretchHeight = true;
            renderStyle1.stretchWidth = true;
            renderStyle = renderStyle1;
            this.renderStyle = renderStyle1;
            this.scale = application.Scale;
        }
        public void UpdateFixedWidth(float width)
        {
            // Positive infinity means no fixed size and is stored as 0, which GUIStyle treats as
            // unfixed. Otherwise a width of 12 at scale 2 gives 12 for layout and 24 for
            // rendering.
            layoutStyle.fixedWidth = (float.IsPositiveInfinity(width) ? 0 : width);
            renderStyle.fixedWidth = (float.IsPositiveInfinity(width) ? 0 : width * scale);
        }
        public void UpdateFixedHeight(float height)
        {
            layoutStyle.fixedHeight = (float.IsPositiveInfinity(height) ? 0 : height);
            renderStyle.fixedHeight = (float.IsPositiveInfinity(height) ? 0 : height * scale);
        }
        public void UpdateMargin(Thickness margin)
        {
            layoutStyle.margin = margin;
            renderStyle.margin = margin * this.scale;
        }
        public void UpdatePadding(Thickness padding)
        {
            layoutStyle.padding = padding;
            renderStyle.padding = padding * scale;
        }
        public void UpdateStretchWidth(HorizontalAlignment horizontalAlignment)
        {
            // Only Stretch enables stretching; Left, Center or Right turn it off in both styles.
            this.layoutStyle.stretchWidth = horizontalAlignment == HorizontalAlignment.Stretch;
            this.renderStyle.stretchWidth = horizontalAlignment == HorizontalAlignment.Stretch;
        }
        public void UpdateStretchHeight(VerticalAlignment verticalAlignment)
        {
            layoutStyle.stretchHeight = verticalAlignment == VerticalAlignment.Stretch;
            renderStyle.stretchHeight = verticalAlignment == VerticalAlignment.Stretch;
        }
        public void UpdateFontStyle(UnityEngine.FontStyle fontStyle)
        {
            layoutStyle.fontStyle = fontStyle;
            renderStyle.fontStyle = fontStyle;
        }
        public void UpdateFontSize(int fontSize)
        {
            layoutStyle.fontSize = fontSize;
            // The scaled size is truncated to an int, so 11 at scale 1.5 gives 16 rather than
            // 16.5.
            renderStyle.fontSize = (int)(fontSize * this.scale);
        }
        public void UpdateRichText(bool value)
        {
            layoutStyle.richText = value;
            renderStyle.richText = value;
        }
        public void UpdateTextAnchor(HorizontalAlignment horizontalAlignment)
        {
            // The vertical alignment defaults to Center, which gives a Middle anchor.
            UpdateTextAnchor(horizontalAlignment, VerticalAlignment.Center);
        }
        public void UpdateTextAnchor(HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            // Stretch is drawn as Center, and only Bottom selects the Lower row. Top falls into
            // Middle like Center, so Right with Top gives MiddleRight.
            var horizontalName = horizontalAlignment != HorizontalAlignment.Stretch ? $"{horizontalAlignment}" : $"{HorizontalAlignment.Center}";
            var verticalName = verticalAlignment == VerticalAlignment.Bottom ? "Lower" : "Middle";
            var textAnchor = (UnityEngine.TextAnchor)Enum.Parse(typeof(UnityEngine.TextAnchor), verticalName + horizontalName);
            this.layoutStyle.alignment = textAnchor;
            this.renderStyle.alignment = textAnchor;
        }
        public void UpdateTextAnchor(UnityEngine.TextAnchor textAnchor)
        {
            this.layoutStyle.alignment = textAnchor;
            this.renderStyle.alignment = textAnchor;
        }
        public void UpdateClipping(UnityEngine.TextClipping textClipping)
        {
            layoutStyle.clipping = textClipping;
            renderStyle.clipping = textClipping;
        }
        public void UpdateTextWrapping(bool wordWrap)
        {
            this.layoutStyle.wordWrap = wordWrap;
            this.renderStyle.wordWrap = wordWrap;
        }
        public void UpdateBorder(Thickness border)
        {
            // The same border values go to both styles, without scaling.
            this.layoutStyle.border = border;
            this.renderStyle.border = border;
        }
        public void UpdateStretchWidth(bool stretchWidth)
        {
            this.layoutStyle.stretchWidth = stretchWidth;
            this.renderStyle.stretchWidth = stretchWidth;
        }
        public void UpdateStretchHeight(bool stretchHeight)
        {
            this.layoutStyle.stretchHeight = stretchHeight;
            this.renderStyle.stretchHeight = stretchHeight;
        }
        public void UpdateForeground(Brush brush)
        {
            // The default control foreground is passed to RenderDataUtility.GetColor as its
            // fallback colour.
            var defaultColor = RenderColors.Control.Foreground;
            var color = RenderDataUtility.GetColor(brush, defaultColor);
            // Every normal and on state gets the same colour, so hover, focus and press do not
            // change the text colour.
            this.layoutStyle.normal.textColor = color;
            this.layoutStyle.active.textColor = color;
            this.layoutStyle.hover.textColor = color;
            this.layoutStyle.focused.textColor = color;
            this.layoutStyle.onNormal.textColor = color;
            this.layoutStyle.onActive.textColor = color;
            this.layoutStyle.onHover.textColor = color;
            this.layoutStyle.onFocused.textColor = color;
            this.renderStyle.normal.textColor = color;
            this.renderStyle.active.textColor = color;
            this.renderStyle.hover.textColor = color;
            this.renderStyle.focused.textColor = color;
            this.renderStyle.onNormal.textColor = color;
            this.renderStyle.onActive.textColor = color;
            this.renderStyle.onHover.textColor = color;
            this.renderStyle.onFocused.textColor = color;
        }
        public void UpdateBackground(Brush background)
        {
            // Loads a single-colour texture from TextureResources and applies it with no scaled
            // variant.
            var texture = TextureResources.Load(RenderDataUtility.GetColor(background));
            UpdateBackground(texture, null);
        }
        public void UpdateBackground(UETexture2D texture, UETexture2D scaledTexture)
        {
            // All eight states of both styles receive the same texture, so the background does not
            // change on hover, press or focus.
            SetTexture(application, this.layoutStyle.normal, texture, scaledTexture);
            SetTexture(application, this.layoutStyle.active, texture, scaledTexture);
            SetTexture(application, this.layoutStyle.hover, texture, scaledTexture);
            SetTexture(application, this.layoutStyle.focused, texture, scaledTexture);
            SetTexture(application, this.layoutStyle.onNormal, texture, scaledTexture);
            SetTexture(application, this.layoutStyle.onActive, texture, scaledTexture);
            SetTexture(application, this.layoutStyle.onHover, texture, scaledTexture);
            SetTexture(application, this.layoutStyle.onFocused, texture, scaledTexture);
            SetTexture(application, this.renderStyle.normal, texture, scaledTexture);
            SetTexture(application, this.renderStyle.active, texture, scaledTexture);
            SetTexture(application, this.renderStyle.hover, texture, scaledTexture);
            SetTexture(application, this.renderStyle.focused, texture, scaledTexture);
            SetTexture(application, this.renderStyle.onNormal, texture, scaledTexture);
            SetTexture(application, this.renderStyle.onActive, texture, scaledTexture);
            SetTexture(application, this.renderStyle.onHover, texture, scaledTexture);
            SetTexture(application, this.renderStyle.onFocused, texture, scaledTexture);
        }
        public void GenerateBackground(Thickness borderThickness, Thickness cornerRadius, Brush borderBrush, Brush background)
        {
            var color = RenderDataUtility.GetColor(background);
            var borderColor = RenderDataUtility.GetColor(borderBrush);
            // The brushes are resolved to colours first, and the Color overload does the work.
            GenerateBackground(borderThickness, cornerRadius, borderColor, color);
        }
        public void GenerateBackground(Thickness borderThickness, Thickness cornerRadius, Color borderColor, Color backgroundColor)
        {
            var scaleFactor = this.scale;
            // In the editor, a second texture rendered at factor 2 is made when PixelsPerPoint
            // (ppp) exceeds 1. Its border result is discarded, and the border from the scaleFactor
            // texture is used.
            if (application.IsEditor)
            {
                var ppp = this.application.PixelsPerPoint;
                // The texture generator returns both the texture and the border insets to use with
                // it.
                var (texture, border) = UEPixelPerfectTexture.Invoke(borderThickness, cornerRadius, borderColor, backgroundColor, scaleFactor);
                UETexture2D scaledTexture = null;
                if (ppp > 1)
                {
                    var (scaleTexture, _) = UEPixelPerfectTexture.Invoke(borderThickness, cornerRadius, borderColor, backgroundColor, 2f);
                    scaledTexture = scaleTexture;
                }
                UpdateBackground(texture, scaledTexture);
                UpdateBorder(border);
            }
            else
            {
                // Outside the editor, only the scaleFactor texture is made.
                var (texture, border) = UEPixelPerfectTexture.Invoke(borderThickness, cornerRadius, borderColor, backgroundColor, scaleFactor);
                UpdateBackground(texture, null);
                UpdateBorder(border);
            }
            // A generated background turns stretching off in both directions, overriding the
            // constructor defaults.
            UpdateStretchWidth(false);
            UpdateStretchHeight(false);
        }

        private static void SetTexture(Application application, UEGUIStyleState state, UETexture2D texture, UETexture2D scaledTexture)
        {
            // scaledBackgrounds is looked up by reflection on each call. Where GUIStyleState has
            // no such public property, the lookup yields null and only background is set.
            var property = typeof(UEGUIStyleState).GetProperty("scaledBackgrounds", (BindingFlags.Public | BindingFlags.Instance));
            (property)?.SetValue(state, new[] { scaledTexture });
            state.background = texture;
        }
    }
}
