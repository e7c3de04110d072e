/*
 * Names new objects the way the editor does: the base name when no sibling under the parent (or
 * no root object of the scene, without a parent) has it yet, else the base name followed by the
 * first free number, as in "CyneZa Object (1)".
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenrovik.CyneZa.Runtime
{
    public static class UMXNameUtility
    {
        public static string GenerateNewName(Transform parentTransform, string baseName)
        {
            var siblingNames = new HashSet<string>();
            if (parentTransform != null)
            {
                foreach (Transform child in parentTransform)
                {
                    siblingNames.Add(child.name);
                }
            }
            else
            {
                foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                {
                    siblingNames.Add(root.name);
                }
            }

            if (!siblingNames.Contains(baseName))
            {
                return baseName;
            }

            for (int number = 1; ; number++)
            {
                var name = $"{baseName} ({number})";
                if (!siblingNames.Contains(name))
                {
                    return name;
                }
            }
        }
    }
}
