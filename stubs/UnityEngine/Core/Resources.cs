/* Stand-in for Unity's Resources: the stand-in has no asset database, so no resource path is found and Load returns null, as Unity does for a missing one. */
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance)
        {
            return null;
        }
    }
}
