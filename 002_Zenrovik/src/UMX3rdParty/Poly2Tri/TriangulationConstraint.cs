/*
 * Holds two triangulation points, P and Q, as public fields.
 */
using UnityEngine;

namespace UMX3rdParty.Poly2Tri
{
    public class TriangulationConstraint
    {
        public TriangulationPoint P;
        public TriangulationPoint Q;
    }
}
