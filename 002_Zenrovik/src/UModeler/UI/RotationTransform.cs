/*
 * Exposes a registered Angle property whose change callback rebuilds the transform's Value matrix
 * as a rotation about the Z axis.
 */
using UnityEngine;

namespace Zenrovik.UModeler.UI
{
    public class RotationTransform : Transform
    {
        public static readonly UIElementProperty AngleProperty = UIElementProperty.Register<RotationTransform, float>( "Angle",
            new FrameworkElementPropertySettings<RotationTransform, float>()
            {
                ChangedCallback = AnglePropertyChangedCallback
            } );

        public float Angle
        {
            get { return (float)GetValue( AngleProperty ); }
            set { SetValue( AngleProperty, value ); }
        }
        private static void AnglePropertyChangedCallback( RotationTransform rotationTransform, float oldValue, float newValue )
        {
            // Angle is in degrees, since Quaternion.Euler takes degrees, so 90 gives a quarter
            // turn, while exactly 0 sets the identity matrix directly.
            if( 0.0f != newValue )
                rotationTransform.Value = Matrix4x4.Rotate( Quaternion.Euler( 0.0f, 0.0f, newValue ) );
            else
                rotationTransform.Value = Matrix4x4.identity;
        }
    }
}
