/*
 * Sorted collection of (Order, member) pairs, ordered by Order ascending, with methods placed
 * ahead of other members when Order is equal.
 */
using System;
using System.Linq;
using System.Reflection;
using Zenrovik.UModeler.Collections;

namespace Zenrovik.UModeler.Models
{
    internal sealed class DependencyTargetCollection : SortedCollection<(int Order, MemberInfo MemberInfo)>
    {
        public DependencyTargetCollection() : base(Compare)
        {
        }

        private static int Compare((int Order, MemberInfo MemberInfo) x, (int Order, MemberInfo MemberInfo) y)
        {
            if (x.Order == y.Order)
            {
                // For example, (1, property), (1, method) and (0, property) sort as (0, property),
                // (1, method), (1, property); two methods with equal Order compare as equal.
                var a = x.MemberInfo is MethodInfo ? 0 : 1;
                var b = y.MemberInfo is MethodInfo ? 0 : 1;
                return a.CompareTo(b);
            }
            else
            {
                return x.Order.CompareTo(y.Order);
            }
        }
    }
}
