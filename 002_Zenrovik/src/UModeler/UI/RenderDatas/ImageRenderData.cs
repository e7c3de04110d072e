/*
 * Draws an image whose ImageSource may be a string path, an icon path, a built-in icon or a
 * Texture. Each kind is resolved into a GUIContent plus the image's natural size. UpdateContent
 * rebuilds both when the source, grayscale settings or tooltip change. Arranging turns the natural
 * size into an arranged size according to StretchType, and rendering scales that by
 * Application.Scale and draws the texture, clipped to the element's rect when ClipToBounds is set.
 */
using System;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Size = Zenrovik.UModeler.UI.Data.Size;
using Rect = Zenrovik.UModeler.UI.Data.Rect;
using GUI = UnityEngine.GUI;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(Image))]
    class ImageRenderData<T> : FrameworkElementRenderData<T> where T : Image
    {
        private readonly T image;
        private GUIContent imageContent = new GUIContent();
        private ITextureProvider textureProvider;

        /// <summary>
        /// Natural size of the loaded image; Size.Empty when nothing resolved.
        /// </summary>
        private Size imageSize;
        /// <summary>
        /// Chosen in OnArranged from StretchType; OnRender multiplies it by the application scale.
        /// </summary>
        private Size arrangedSize;

        public ImageRenderData(T image, Application application) : base(image, application)
        {
            this.image = image;

            textureProvider = application.GetService(typeof(ITextureProvider)) as ITextureProvider;

            UpdateContent();
        }

        protected override Size OnMeasure(Size availableSize, GUIStyle style)
        {
            // The desired size is the natural image size grown by the style padding.
            return imageSize + style.padding;
        }

        protected override void OnArranged(Rect rect)
        {
            base.OnArranged(rect);

            // UniformToFill and Uniform take the size of the fitted rect, Fill takes the whole
            // rect, and any other stretch type keeps the natural size.
            if (image.StretchType == StretchType.UniformToFill)
            {
                Rect fillRect = rect.UniformToFill(imageSize);
                arrangedSize = fillRect.Size;
                return;
            }

            if (image.StretchType == StretchType.Uniform)
            {
                Rect uniformRect = rect.Uniform(imageSize);
                arrangedSize = uniformRect.Size;
                return;
            }

            if (image.StretchType == StretchType.Fill)
            {
                arrangedSize = rect.Size;
            }
            else
            {
                arrangedSize = imageSize;
            }
        }

        protected override bool OnRender(Rect rect, GUIStyle style)
        {
            base.OnRender(rect, style);

            using (new RenderState(image, global::UnityEngine.Matrix4x4.identity))
            using (new Scopes.ContentTooltipScope(image, imageContent))
            {
                float scale = Application.Scale;
                // For example, an arranged size of 32×32 at scale 2 renders as 64×64.
                Size renderSize = arrangedSize * scale;
                var imageRect = rect.Arrange(renderSize);
                GUIContent visibleImageContent = imageContent;
                if (image.ClipToBounds)
                {
                    using (new GUI.ClipScope(rect))
                    {
                        // Inside GUI.ClipScope, drawing coordinates start at rect's corner, so the
                        // image rect is shifted by rect's location to stay in place.
                        imageRect.Location -= rect.Location;
                        DrawTexture(imageRect, visibleImageContent);
                    }
                }
                else
                {
                    DrawTexture(imageRect, visibleImageContent);
                }
            }

            return true;
        }

        private static void DrawTexture(UnityEngine.Rect imageRect, GUIContent imageContent)
        {
            if (imageContent.image != null)
            {
                GUI.DrawTexture(imageRect, imageContent.image);
            }

            // A label over the same rect carries the tooltip. The texture is removed from the
            // content for that call so it is not drawn twice, then restored because imageContent
            // is reused every frame.
            if (imageContent.tooltip != string.Empty)
            {
                Texture savedImage = imageContent.image;
                imageContent.image = null;
                GUI.Label(imageRect, imageContent);
                imageContent.image = savedImage;
            }
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (Equals(e.Property, Image.ImageSourceProperty))
            {
                UpdateContent();
            }
            else if (Equals(e.Property, Image.IsGrayscaleProperty))
            {
                UpdateContent();
            }
            else if (Equals(e.Property, Image.GrayscaleGammaProperty))
            {
                UpdateContent();
            }
            else if (Equals(e.Property, TooltipUtility.TooltipProperty))
            {
                UpdateContent();
            }
        }

        protected override bool HasStyle => true;

        private void UpdateContent()
        {
            if (image.ImageSource is string text)
            {
                CreateContent(text);
            }
            else if (image.ImageSource is IconPath icon)
            {
                CreateContent(icon);
            }
            else if (image.ImageSource is BuiltInIconPath builtInIcon)
            {
                CreateContent((IconPath)builtInIcon);
            }
            else if (image.ImageSource is Texture texture)
            {
                // A destroyed Unity texture still matches the type pattern but compares equal to
                // null through Unity's overloaded ==, so it falls back to empty content.
                if (texture != null)
                {
                    imageSize = new Size(texture.width, texture.height);
                    imageContent = new GUIContent(texture);
                }
                else
                {
                    imageSize = Size.Empty;
                    imageContent = new GUIContent();
                }
            }
            else
            {
                // Any other source is shown as its string form and has no image size.
                imageSize = Size.Empty;
                imageContent = new GUIContent($"{image.ImageSource}");
            }

            if (image.IsGrayscale)
            {
                // Only a Texture2D is swapped for the grayscale copy from TextureResources, using
                // GrayscaleGamma; other texture types stay in color.
                if (imageContent.image is Texture2D imageSource)
                {
                    imageContent.image = TextureResources.GetGrayscale(imageSource, image.GrayscaleGamma);
                }
            }

            string tooltip = TooltipUtility.GetTooltip(image);
            // A null tooltip leaves the new content's default tooltip in place.
            if (tooltip != null)
            {
                imageContent.tooltip = tooltip;
            }
        }

        private void CreateContent(string text)
        {
            if (text != string.Empty)
            {
                // An absolute URI with the unity scheme names a built-in icon. Its LocalPath
                // starts with a slash, which Substring(1) drops before the lookup. Any other
                // non-empty string goes to the provider's general Load.
                if (Uri.TryCreate(text, UriKind.Absolute, out Uri uri) && uri.Scheme == "unity")
                {
                    string path = uri.LocalPath.Substring(1);
                    Texture2D texture = textureProvider.LoadBuiltInIcon(path, out Size size);
                    imageSize = size;
                    imageContent = new GUIContent(texture);
                }
                else
                {
                    var texture = textureProvider.Load(text, out Size size);
                    imageSize = size;
                    imageContent = new GUIContent(texture);
                }
            }
            else
            {
                imageSize = Size.Empty;
                imageContent = new GUIContent();
            }
        }
    }
}
