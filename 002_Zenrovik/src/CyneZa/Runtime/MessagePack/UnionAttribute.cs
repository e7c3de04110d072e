/*
 * The name under which the data packs import MessagePack's Union attribute. It derives from the
 * package's own attribute, which MessagePackSerializer also finds in derived form.
 * The usage is repeated here because the runtime does not take it from the base class, and a
 * union must be read from the base type alone.
 */
using System;

namespace Zenrovik.CyneZa.Runtime.MessagePack
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
    public class UnionAttribute : global::MessagePack.UnionAttribute
    {
        public UnionAttribute(int key, Type subType)
            : base(key, subType)
        {
        }
    }
}
