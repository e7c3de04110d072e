/*
 * Describes a float-array property whose default is the six move snap steps 0.0625, 0.125, 0.25,
 * 0.5, 1 and 2, each double the one before. Storage and parsing are inherited from
 * UMPropertyDescriptorFloatArray.
 */
using System.Reflection;
using Zenrovik.UModeler.Models;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// Float array property descriptor whose default value is the list of move snap steps.
    /// </summary>
    public class MoveSnapDescriptor : UMPropertyDescriptorFloatArray
    {
        private float[] defaultMoveSnaps = new float[6] { 0.0625f, 0.125f, 0.25f, 0.5f, 1f, 2f };

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveSnapDescriptor"/> class.
        /// </summary>
        /// <param name="propertyInfo">Source property descriptor</param>
        public MoveSnapDescriptor(PropertyInfo propertyInfo) :
            base(propertyInfo)
        {
        }

        /// <summary>
        /// A new SerializableFloatArray is built from the field on every read.
        /// </summary>
        public override object DefaultValue => new SerializableFloatArray(defaultMoveSnaps);
    }
}
