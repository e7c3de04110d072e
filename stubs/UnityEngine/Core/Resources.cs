/*
 * Stand-in for Unity's Resources. The assets the project loads (materials, compute shaders) are
 * art that is not in the repository: Load hands back a blank placeholder of the asked type, named
 * after the path, the same one for each path.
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
                asset = typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)
                    ? ScriptableObject.CreateInstance(systemTypeInstance)
                    : (Object)Activator.CreateInstance(systemTypeInstance, true);
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
                loaded[key] = asset;
            }
            return asset;
        }
    }
}
