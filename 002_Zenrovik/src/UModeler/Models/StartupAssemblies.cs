/*
 * Collects this library's assembly and every assembly in the current AppDomain that references it,
 * once, in the static constructor. Assemblies loaded later are not included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    public static class StartupAssemblies
    {
        private static readonly HashSet<Assembly> assemblies;

        static StartupAssemblies()
        {
            assemblies = new HashSet<Assembly>();

            {
                Assembly currentAssembly = typeof(StartupAssemblies).Assembly;
                string currentAssemblyName = $"{currentAssembly.GetName()}";
                // References are compared as full display-name strings, so name, version, culture
                // and public key token must all match.
                IEnumerable<Assembly> domainAssemblies = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.GetReferencedAssemblies().Select(item => $"{item}").Contains(currentAssemblyName));
                assemblies.Add(currentAssembly);
                foreach (Assembly assembly in domainAssemblies)
                {
                    assemblies.Add(assembly);
                }
            }

        }

        public static IEnumerable<Assembly> Items => assemblies;
    }
}
