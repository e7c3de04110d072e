/*
 * Loads Unity objects by path, trying Resources.Load first and then a fixed list of resolvers. The
 * resolvers are found once, when the class is first used, by scanning StartupAssemblies for
 * IResourceResolver types marked with ResourceResolverAttribute.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    public static class ResourceUtility
    {
        private static readonly IResourceResolver[] resolvers;

        /// <summary>
        /// Each matching type is instantiated through its parameterless constructor.
        /// </summary>
        static ResourceUtility()
        {
            resolvers =
                (from assembly in StartupAssemblies.Items
                 from type in assembly.GetTypes()
                 where typeof(IResourceResolver).IsAssignableFrom(type)
                 let attribute = Attribute.GetCustomAttribute(type, typeof(ResourceResolverAttribute)) as ResourceResolverAttribute
                 where attribute != null
                 select Activator.CreateInstance(type) as IResourceResolver).ToArray();
        }

        public static UnityEngine.Object Load(string resourcePath, Type resourceType)
        {
            if (resourcePath == null)
            {
                throw new ArgumentNullException(nameof(resourcePath));
            }
            if (resourceType == null)
            {
                throw new ArgumentNullException(nameof(resourceType));
            }
            // Rejects types that are not UnityEngine.Object or derived from it, before any load is
            // tried.
            if (!typeof(UnityEngine.Object).IsAssignableFrom(resourceType))
            {
                throw new ArgumentException($"'{resourceType}' must be a derived class of '{typeof(UnityEngine.Object)}'", nameof(resourceType));
            }

            UnityEngine.Object resource = Resources.Load(resourcePath, resourceType); ;
            // Resolvers are asked in array order only when Resources.Load finds nothing; the first
            // non-null result wins, and null is returned if every resolver fails.
            if (resource == null)
            {
                foreach (IResourceResolver resolver in resolvers)
                {
                    resource = resolver.Resolve(resourcePath, resourceType);
                    if (resource != null)
                    {
                        break;
                    }
                }
            }

            return resource;
        }

        public static T Load<T>(string resourcePath) where T : UnityEngine.Object
        {
            // The as-cast yields null when the loaded object is not a T.
            return Load(resourcePath, typeof(T)) as T;
        }
    }
}
