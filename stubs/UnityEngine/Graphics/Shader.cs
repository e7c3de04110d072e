/*
 * Stand-in for Unity's Shader. The project's shaders are art that is not in the repository:
 * Find hands back a blank placeholder with the asked name, the same one each time.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        /// <summary>
        /// The plain renderer takes any shader, with its one pass.
        /// </summary>
        public bool isSupported => true;
        public int passCount => 1;

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader) || shader == null)
            {
                shader = new Shader { name = name };
                shaders[name] = shader;
            }
            return shader;
        }
    }
}
