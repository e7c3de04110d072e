/*
 * Shows an image source as a framework element, with optional grayscale rendering and a stretch
 * mode, each held in a registered property. The static constructor registers the properties once
 * for the type: the source and stretch mode carry the Layout flag, while the grayscale switch and
 * its gamma carry the Render flag. It also overrides ClipToBounds so that images clip to their
 * bounds by default. Setting GrayscaleGamma outside 0 to 1 throws.
 */
using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Size = Zenrovik.UModeler.UI.Data.Size;

namespace Zenrovik.UModeler.UI.Controls
{
    public class Image : FrameworkElement
    {
        public static readonly UIElementProperty ImageSourceProperty;
        public static readonly UIElementProperty IsGrayscaleProperty;
        public static readonly UIElementProperty GrayscaleGammaProperty;
        public static readonly UIElementProperty StretchTypeProperty;

        static Image()
        {
            ImageSourceProperty = UIElementProperty.Register<Image, object>(
                nameof(ImageSource),
                new FrameworkElementPropertySettings<Image, object>(FrameworkElementPropertyFlags.Layout));
            IsGrayscaleProperty = UIElementProperty.Register<Image, bool>(nameof(IsGrayscale), FrameworkElementPropertyFlags.Render);
            // Gamma defaults to 1, the top of the range its validate callback allows.
            GrayscaleGammaProperty = UIElementProperty.Register<Image, float>(
                nameof(GrayscaleGamma),
                new FrameworkElementPropertySettings<Image, float>(FrameworkElementPropertyFlags.Render)
                {
                    DefaultValue = 1f,
                    ValidateCallback = GrayscaleGammaPropertyValidateCallback
                });
            StretchTypeProperty = UIElementProperty.Register<Image, StretchType>(nameof(StretchType), FrameworkElementPropertyFlags.Layout);
            // Changes only the default for Image; other element types keep their own ClipToBounds
            // default.
            ClipToBoundsProperty.AddOverride(typeof(Image),
                    new UIElementPropertySettings()
                    {
                        DefaultValue = true
                    });
        }
        public object ImageSource
        {
            get
            {
                return GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        public bool IsGrayscale
        {
            get
            {
                return (bool)GetValue(IsGrayscaleProperty);
            }
            set
            {
                SetValue(IsGrayscaleProperty, value);
            }
        }

        public float GrayscaleGamma
        {
            get
            {
                return (float)GetValue(GrayscaleGammaProperty);
            }
            set
            {
                SetValue(GrayscaleGammaProperty, value);
            }
        }

        public StretchType StretchType
        {
            get
            {
                return (StretchType)GetValue(StretchTypeProperty);
            }
            set
            {
                SetValue(StretchTypeProperty, value);
            }
        }

        /// <summary>
        /// Adds nothing to the base arrangement; the image takes whatever size the base class
        /// returns.
        /// </summary>
        protected override Size OnArrange(Size availableSize)
        {
            return base.OnArrange(availableSize);
        }

        private static void GrayscaleGammaPropertyValidateCallback(Image image, float value)
        {
            // Both ends are inclusive: 0 and 1 pass, while -0.1 or 1.5 throws
            // ArgumentOutOfRangeException.
            if (value < 0 || value > 1f)
            {
                throw new System.ArgumentOutOfRangeException(nameof(value));
            }
        }
    }
}
