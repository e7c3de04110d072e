/*
 * The rest of DependencyAttributeCollectionBase: the members of a type that the collection
 * searches for attributes. Those are the members of the member kind M that the attribute's usage
 * allows (Predicate), so property accessors, event methods and overrides of inherited methods are
 * left out.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    internal abstract partial class DependencyAttributeCollectionBase<A, M>
    {
        private M[] CreateMemberInfos(Type type, BindingFlags bindingFlags)
        {
            return type.GetMembers(bindingFlags)
                       .OfType<M>()
                       .Where(item => Predicate(item))
                       .ToArray();
        }
    }
}
