/*
 * Transform that scales along X and Y, held in two float properties that default to 1. Changing
 * either property rebuilds the inherited Value matrix from both current values, with Z kept at 1.
 */
namespace Zenrovik.UModeler.UI
{
    public class ScaleTransform : Transform
    {
        public static readonly UIElementProperty ScaleWidthProperty = UIElementProperty.Register<ScaleTransform, float>("ScaleWidth", new FrameworkElementPropertySettings<ScaleTransform, float>() { DefaultValue = 1.0f, ChangedCallback = ScaleWidthPropertyChangedCallback });
        public static readonly UIElementProperty ScaleHeightProperty = UIElementProperty.Register<ScaleTransform, float>("ScaleHeight", new FrameworkElementPropertySettings<ScaleTransform, float>() { DefaultValue = 1.0f, ChangedCallback = ScaleHeightPropertyChangedCallback });

        public float ScaleWidth
        {
            get { return (float)GetValue(ScaleWidthProperty); }
            set { SetValue(ScaleWidthProperty, value); }
        }

        public float ScaleHeight
        {
            get { return (float)GetValue(ScaleHeightProperty); }
            set { SetValue(ScaleHeightProperty, value); }
        }

        /// <summary>
        /// Both callbacks ignore the old and new values and recompute from the properties, so the
        /// order in which the two scales change does not matter.
        /// </summary>
        static void ScaleWidthPropertyChangedCallback(ScaleTransform scaleTransform, float oldValue, float newValue)
        {
            scaleTransform.Update();
        }

        static void ScaleHeightPropertyChangedCallback(ScaleTransform scaleTransform, float oldValue, float newValue)
        {
            scaleTransform.Update();
        }

        /// <summary>
        /// For example, ScaleWidth 2 and ScaleHeight 0.5 give a matrix whose diagonal is 2, 0.5, 1,
        /// 1.
        /// </summary>
        void Update()
        {
            Value = UnityEngine.Matrix4x4.Scale(new UnityEngine.Vector3(ScaleWidth, ScaleHeight, 1.0f));
        }
    }
}
