/*
 * A transform that moves content by X and Y. Both values are registered element properties, and a
 * change to either one recomputes Value as a translation matrix built from the current X and Y
 * with zero depth.
 */
using UnityEngine;

namespace Zenrovik.UModeler.UI
{
    public class TranslationTransform : Transform
    {
        public static readonly UIElementProperty XProperty = UIElementProperty.Register<TranslationTransform, float>(nameof(X), new FrameworkElementPropertySettings<TranslationTransform, float>
        {
            ChangedCallback = XPropertyChangedCallback
        });

        private static void XPropertyChangedCallback(TranslationTransform translationTransform, float oldValue, float newValue)
        {
            translationTransform.Update();
        }

        public static readonly UIElementProperty YProperty = UIElementProperty.Register<TranslationTransform, float>(nameof(Y), new FrameworkElementPropertySettings<TranslationTransform, float>
        {
            ChangedCallback = YPropertyChangedCallback
        });

        private static void YPropertyChangedCallback(TranslationTransform translationTransform, float oldValue, float newValue)
        {
            translationTransform.Update();
        }

        public float X
        {
            get { return (float)this.GetValue(XProperty); }
            set { this.SetValue(XProperty, value); }
        }

        public float Y
        {
            get { return (float)this.GetValue(YProperty); }
            set { this.SetValue(YProperty, value); }
        }

        /// <summary>
        /// Reads both properties, so changing only X keeps the current Y; X=5 and Y=-3 give a
        /// matrix translating by (5,-3,0).
        /// </summary>
        private void Update()
        {
            this.Value = Matrix4x4.Translate(new Vector3(this.X, this.Y));
        }
    }
}
