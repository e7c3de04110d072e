/*
 * Double-precision geometric predicates for the triangulation: an in-circle test, a scan-area test
 * that stops after the same two orientation checks, and a three-point orientation test with a
 * collinearity tolerance. Each one measures the points relative to its last argument.
 */
namespace UMX3rdParty.Poly2Tri
{
    using UnityEngine;

    public class TriangulationUtil
    {
        /// <summary>
        /// This is public, static and not readonly, so assigning it changes the collinearity band
        /// of every later Orient2d call.
        /// </summary>
        public static double EPSILON = 1e-12;


        public static bool SmartIncircle(TriangulationPoint pa, 
            TriangulationPoint pb, TriangulationPoint pc, 
            TriangulationPoint pd)
        {
            double pdx = pd.X;
            double pdy = pd.Y;
            double adx = pa.X - pdx;
            double ady = pa.Y - pdy;
            double bdx = pb.X - pdx;
            double bdy = pb.Y - pdy;

            double adxbdy = adx * bdy;
            double bdxady = bdx * ady;
            double oabd = adxbdy - bdxady;

            // oabd is the cross product of pa and pb taken around pd. Unless both it and ocad are
            // positive, the method answers false without computing the determinant.
            if (oabd <= 0)
            {
                return false;
            }

            double cdx = pc.X - pdx;
            double cdy = pc.Y - pdy;

            double cdxady = cdx * ady;
            double adxcdy = adx * cdy;
            double ocad = cdxady - adxcdy;

            if (ocad <= 0)
            {
                return false;
            }

            double bdxcdy = bdx * cdy;
            double cdxbdy = cdx * bdy;

            double alift = adx * adx + ady * ady;
            double blift = bdx * bdx + bdy * bdy;
            double clift = cdx * cdx + cdy * cdy;

            // Lifted in-circle determinant: with pd (0,0), pa (0,-1), pb (1,1) and pc (-1,1), oabd
            // = 1, ocad = 1, the lifts are 1, 2 and 2, and det = 1·2 + 2·1 + 2·1 = 6 > 0. So pd
            // lies inside the circle through the other three, which has centre (0, 0.25) and
            // radius 1.25.
            double det = alift * (bdxcdy - cdxbdy) + blift * ocad + clift * oabd;

            return det > 0;
        }

        public static bool InScanArea(TriangulationPoint pa,
            TriangulationPoint pb, TriangulationPoint pc, TriangulationPoint pd)
        {
            double pdx = pd.X;
            double pdy = pd.Y;
            double adx = pa.X - pdx;
            double ady = pa.Y - pdy;
            double bdx = pb.X - pdx;
            double bdy = pb.Y - pdy;

            double adxbdy = adx * bdy;
            double bdxady = bdx * ady;
            double oabd = adxbdy - bdxady;

            if (oabd <= 0)
            {
                return false;
            }

            double cdx = pc.X - pdx;
            double cdy = pc.Y - pdy;

            double cdxady = cdx * ady;
            double adxcdy = adx * cdy;
            double ocad = cdxady - adxcdy;

            if (ocad <= 0)
            {
                return false;
            }

            return true;
        }

        public static Orientation Orient2d(
            TriangulationPoint pa,
            TriangulationPoint pb,
            TriangulationPoint pc)
        {
            double detleft = (pa.X - pc.X) * (pb.Y - pc.Y);
            double detright = (pa.Y - pc.Y) * (pb.X - pc.X);
            double val = detleft - detright;
            // For pa (0,0), pb (1,0) and pc (0,1): detleft = 0, detright = -1 and val = 1, so the
            // result is CCW. Any |val| below EPSILON counts as Collinear.
            if (val > -EPSILON && val < EPSILON)
            {
                return Orientation.Collinear;
            }
            else if (val > 0)
            {
                return Orientation.CCW;
            }
            return Orientation.CW;
        }
    }
}
