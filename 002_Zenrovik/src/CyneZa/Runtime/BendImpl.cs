/*
 * Bends a copy of an editable mesh around a pivot. The input is cloned into outMesh with bone
 * weights off, and the vertex bounds give the mesh's extent along the bend axis. Each vertex is
 * then mapped onto circular arcs whose total turn is the given angle. Each side of the pivot gets
 * a share of the angle in proportion to its length. With LimitEffect, only the range between the
 * lower and upper limits curves, and points past it continue straight along the arc's end tangent.
 * Bend2 places a point on an arc, Bend3 adds that straight run, and Right turns the sideways
 * offset.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class BendImpl
    {
        public static EdMesh Bend(EdMesh inEdMesh, EdMesh outMesh, BendModifier.Properties properties)
        {
            inEdMesh.Clone(outMesh, false);
            outMesh.DisableBoneWeights();

            float angle = (float)Math.PI / 180.0f * properties.Angle;
            float dir = (float)Math.PI / 180.0f * properties.Direction;

            Bounds bounds = new Bounds();
            int boundsCount = 0;
            // The first vertex seeds the box with zero size; starting from the default Bounds
            // would pull the origin into the extent.
            foreach (int v in new VertexIter(outMesh))
            {
                Vector3 pos = outMesh.VertexPool.GetPos(v);
                if (boundsCount++ == 0)
                {
                    bounds = new Bounds(pos, Vector3.zero);
                }
                else
                {
                    bounds.Encapsulate(pos);
                }
            }

            Vector3 right;
            Vector3 forward;
            Vector3 up;
            // right is the axis the bend runs along (y below), up is the way the mesh curves
            // toward (x), and forward is left unchanged (z).
            if (properties.BendAxis == BendModifier.EBendAxis.X)
            {
                up = Vector3.down;
                right = Vector3.right;
                forward = Vector3.forward;
            }
            else if (properties.BendAxis == BendModifier.EBendAxis.Y)
            {
                up = Vector3.right;
                right = Vector3.up;
                forward = Vector3.forward;
            }
            else
            {
                up = Vector3.right;
                right = Vector3.forward;
                forward = Vector3.up;
            }

            // Direction spins up and forward about right by -dir, which turns the plane the mesh
            // curves in without changing the bend axis.
            if (dir != 0.0f)
            {
                float cos = Mathf.Cos(-dir);
                float sin = Mathf.Sin(-dir);
                Vector3 up2 = up * cos + forward * sin;
                Vector3 forward2 = -up * sin + forward * cos;
                up = up2;
                forward = forward2;
            }

            // These are the signed extents along the bend axis, measured from the pivot; the bend
            // angle is split between the positive and negative sides by these lengths.
            float upper = Vector3.Dot(bounds.max - properties.Pivot, right);
            float lower = Vector3.Dot(bounds.min - properties.Pivot, right);

            if (angle != 0.0f)
            {
                foreach (int v in new VertexIter(outMesh))
                {
                    Vector3 pos = outMesh.VertexPool.GetPos(v) - properties.Pivot;

                    float x = Vector3.Dot(pos, up);
                    float y = Vector3.Dot(pos, right);
                    float z = Vector3.Dot(pos, forward);
                    float x2;
                    float y2;
                    if (properties.LimitEffect == true)
                    {
                        float upperL = Mathf.Clamp(properties.UpperLimit, 0f, upper);
                        float lowerL = Mathf.Clamp(properties.LowerLimit, lower, 0f);
                        if (y >= 0.0f)
                        {
                            // ww is how far into the curved range the vertex lies, from 0 at the
                            // pivot to 1 at the limit, so points beyond the limit get the full
                            // share of the angle.
                            float ww = (upperL == 0) ? 1.0f : Mathf.Min(y / upperL, 1.0f);
                            // Example: upperL 3, lowerL -1 and angle 90 degrees give 67.5 degrees
                            // here, and the negative branch gives -22.5 degrees, so the two arcs
                            // together turn 90 degrees.
                            float angle2 = (upperL - lowerL) == 0 ? angle : (angle * upperL / (upperL - lowerL));
                            // Bend3 adds the distance past the limit along the arc's end tangent,
                            // and Right(angle2 * ww) rotates the perpendicular offset x by the
                            // angle reached at this point.
                            Vector2 v2 = Bend3(angle2, ww, upperL, Mathf.Max(0.0f, y - upperL)) + Right(angle2 * ww) * x;
                            x2 = v2.x;
                            y2 = v2.y;
                        }
                        else
                        {
                            float ww = (lowerL == 0) ? 1.0f : Mathf.Min(y / lowerL, 1.0f);
                            float angle2 = (upperL - lowerL) == 0 ? -angle : (-angle * lowerL / (lowerL - upperL));
                            Vector2 v2 = Bend3(angle2, ww, lowerL, -Mathf.Max(0.0f, lowerL - y)) + Right(angle2 * ww) * x;
                            x2 = v2.x;
                            y2 = v2.y;
                        }
                    }
                    else
                    {
                        float upperL = Mathf.Max(0f, upper);
                        float lowerL = Mathf.Min(0f, lower);
                        if (y >= 0.0f)
                        {
                            float ww = (upperL == 0.0f) ? 1.0f : Mathf.Min(y / upperL, 1.0f);
                            float angle2 = (upperL - lowerL) == 0.0f ? angle : (angle * upperL / (upperL - lowerL));
                            Vector2 v2 = Bend2(angle2, ww, upperL) + Right(angle2 * ww) * x;
                            x2 = v2.x;
                            y2 = v2.y;
                        }
                        else
                        {
                            float ww = (lowerL == 0.0f) ? 1.0f : Mathf.Min(y / lowerL, 1.0f);
                            // Reaching this branch needs a vertex below the pivot, so lower and
                            // lowerL are negative and lowerL - upperL cannot be zero.
                            float angle2 = (-angle * lowerL / (lowerL - upperL));
                            Vector2 v2 = Bend2(angle2, ww, lowerL) + Right(angle2 * ww) * x;
                            x2 = v2.x;
                            y2 = v2.y;
                        }
                    }

                    // Maps the bent (x2, y2) back through the frame; z along forward is kept as
                    // is.
                    outMesh.VertexPool.SetPos(v, up * x2 + right * y2 + forward * z + properties.Pivot);
                }
            }

            // Loop positions and UVs are refreshed from the moved vertices before the cache is
            // invalidated.
            outMesh.UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
            outMesh.InvalidateCache();

            return outMesh;
        }

        private static Vector2 Bend3(float rad, float ww, float lower, float y)
        {
            return Bend2(rad, ww, lower) + new Vector2(Mathf.Sin(rad), Mathf.Cos(rad)) * y;
        }

        private static Vector2 Bend2(float rad, float ww, float pos)
        {
            // A zero turn has no finite radius, so the arc offset is the origin.
            if (rad == 0.0f)
            {
                return Vector2.zero;
            }

            // cos(pi + a) + 1 equals 1 - cos a, and -sin(pi + a) equals sin a, so with radius pos
            // / rad the point lies on a circle at arc length pos * ww. Example: rad pi/2, pos 2
            // and ww 1 give a radius of about 1.27 and the point (1.27, 1.27), a quarter turn.
            float x = (Mathf.Cos((float)Math.PI + rad * ww) + 1.0f);
            float y = (-Mathf.Sin((float)Math.PI + rad * ww));

            return new Vector2(x, y) * (pos / rad);
        }

        private static Vector2 Right(float rad)
        {
            // Unit vector of the up axis after turning by rad; it carries the sideways offset
            // around the bend.
            return new Vector2(Mathf.Cos(rad), -Mathf.Sin(rad));
        }
    }
}
