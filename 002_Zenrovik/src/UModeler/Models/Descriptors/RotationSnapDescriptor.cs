/*
 * Describes a float-array property whose default is the six rotation snap steps 15, 30, 45, 60, 75
 * and 90, rising by 15 each time. JSON storage and parsing are inherited from
 * UMPropertyDescriptorFloatArray.
 */
using System.Reflection;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// Float array property descriptor whose default value is the list of rotation snap steps.
    /// </summary>
    public class RotationSnapDescriptor : UMPropertyDescriptorFloatArray
    {
        /// <summary>
        /// This array is held per instance, so each descriptor owns its own list of steps.
        /// </summary>
        private float[] defaultRotationSnaps = new float[6] { 15f, 30f, 45f, 60f, 75f, 90f };

        /// <summary>
        /// Initializes a new instance of the <see cref="RotationSnapDescriptor"/> class.
        /// </summary>
        /// <param name="propertyInfo">Source property descriptor</param>
        public RotationSnapDescriptor(PropertyInfo propertyInfo) :
            base(propertyInfo)
        {
        }

        public override object DefaultValue => new SerializableFloatArray(defaultRotationSnaps);
    }
}
