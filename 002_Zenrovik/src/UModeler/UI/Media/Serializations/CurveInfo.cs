/*
 * Serializable pairing of a name with an AnimationCurve.
 */
using System;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Media.Serializations
{
    [Serializable]
    public struct CurveInfo
    {
        public string name;
        public AnimationCurve curve;
    }
}
