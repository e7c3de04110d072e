/*
 * PathData's look-up of a transform by its path under another, in the form that the rigging code
 * calls it: on the transform the path starts from.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public static class PathDataExtensions
    {
        public static Transform FindRelativeTransform(this Transform fromTransform, PathData toPathData)
        {
            return PathData.FindRelativeTransform(fromTransform, toPathData);
        }
    }
}
