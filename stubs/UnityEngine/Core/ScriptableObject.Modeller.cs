/* The rest of the stand-in for Unity's ScriptableObject that the modeller uses: CreateInstance by class name. */
using System;
using System.Linq;

namespace UnityEngine
{
    public partial class ScriptableObject
    {
        /// <summary>
        /// The ScriptableObject class of that name (full or short) among the loaded assemblies, or
        /// null when there is none, as Unity logs and returns.
        /// </summary>
        public static ScriptableObject CreateInstance(string className)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => typeof(ScriptableObject).IsAssignableFrom(t) && (t.FullName == className || t.Name == className));
            if (type == null)
            {
                Debug.LogWarning($"Instance of {className} couldn't be created because there is no script with that name.");
                return null;
            }
            return CreateInstance(type);
        }
    }
}
