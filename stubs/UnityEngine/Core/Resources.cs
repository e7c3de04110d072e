/*
 * Stand-in for Unity's Resources. The assets the project loads are art that is not in the
 * repository: Load hands back a blank placeholder of the asked type, named after the path and the
 * same one for each path, when the type can be made blank (a material, a compute shader, a
 * ScriptableObject); for any other type (a texture, which needs its pixels) nothing is found and
 * Load returns null, as Unity does for a missing resource.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            if (!loaded.TryGetValue(key, out var asset) || asset == null)
            {
                if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
                    asset = ScriptableObject.CreateInstance(systemTypeInstance);
                else if (!systemTypeInstance.IsAbstract && systemTypeInstance != typeof(Object) && systemTypeInstance.GetConstructor(Type.EmptyTypes) != null)
                    asset = (Object)Activator.CreateInstance(systemTypeInstance);
                else
                    return null;
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
                loaded[key] = asset;
            }
            return asset;
        }
    }
}
