/*
 * Size value made of a kind and a number; the float constructor makes a Pixel length, and the
 * kind-only constructor sets the number to 0.
 */
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    public struct GridLength
    {
        public GridLength(GridLengthType Type)
        {
            this.Type = Type;
            this.Value = 0;
        }
        public GridLength(float value)
        {
            Type = GridLengthType.Pixel;
            Value = value;
        }

        public float Value { get; set; }
        public GridLengthType Type { get; set; }
    }
}
