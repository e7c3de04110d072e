/*
 * Geometric predicate contract: orientation and in-circle tests return doubles. The circumcentre
 * lookups also return xi and eta through ref arguments, and one overload takes an extra
 * offconstant.
 */
using TriangleNet.Geometry;

namespace TriangleNet
{
    public interface IPredicates
    {
        double CounterClockwise(Point a, Point b, Point c);

        double InCircle(Point a, Point b, Point c, Point p);

        Point FindCircumcenter(Point org, Point dest, Point apex, ref double xi, ref double eta);

        Point FindCircumcenter(Point org, Point dest, Point apex, ref double xi, ref double eta, double offconstant);
    }
}
