/*
 * Scans loaded assemblies whose full name contains umodelercommon and uses reflection to find two
 * types and a public static UModelerMigration method, caching all three in static fields.
 * IsUModelerClassicLibrary reports whether both types were found and warns when only the main type
 * exists. GetMinorgrationDataJSON uses that check, invokes the migration method on an object of
 * the main type, and serializes the result with JsonUtility.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UModelerClassicAccessor
    {
        public static Type UModelerClassic;
        public static Type UModelerFaceMigrationData;
        public static MethodInfo UModelerMigration;
        public static bool IsUModelerClassicLibrary()
        {
            // The scan repeats on every call until both types are found. A missing
            // UModelerMigration alone does not trigger it.
            if (UModelerClassic == null || UModelerFaceMigrationData == null)
            {
                if (AppDomain.CurrentDomain != null)
                {
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    if (assemblies != null)
                    {
                        for (int i = 0; i < assemblies.Length; ++i)
                        {
                            // Lowercases the name before matching, so case does not matter and the
                            // text may appear anywhere in the full name. When several assemblies
                            // match, the first one holding each member wins, because fields
                            // already found are not overwritten.
                            if (assemblies[i] != null
                                    && !string.IsNullOrEmpty(assemblies[i].FullName)
                                    && assemblies[i].FullName.ToLower().Contains("umodelercommon")
                                    )
                            {
                                if (UModelerFaceMigrationData == null)
                                    UModelerFaceMigrationData = assemblies[i].GetType("zenrovik.UModeler.UModelerFaceMigrationData");

                                if (UModelerClassic == null)
                                {
                                    UModelerClassic = assemblies[i].GetType("zenrovik.UModeler.UModeler");

                                }
                                if (UModelerMigration == null)
                                {
                                    var migration = assemblies[i].GetType("zenrovik.UModeler.UModelerMigrator");
                                    if (migration != null)
                                    {
                                        UModelerMigration = migration
                                            .GetMethod("UModelerMigration", BindingFlags.Public | BindingFlags.Static);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (UModelerClassic != null && UModelerFaceMigrationData == null)
            {
                UnityEngine.Debug.LogWarning("UModeler was detected, but it's an outdated version. Use the latest version of UModeler to convert the UModeler data to CyneZa one.");
            }

            return UModelerClassic != null && UModelerFaceMigrationData != null;
        }

        public static string GetMinorgrationDataJSON(object umodelerClassicObject)
        {
            if (umodelerClassicObject == null || !IsUModelerClassicLibrary())
            {
                return string.Empty;
            }

            // Requires an exact type match, so a subclass of the main type also yields an empty
            // string.
            if (umodelerClassicObject.GetType() != UModelerClassic)
                return string.Empty;

            var result = UModelerMigration.Invoke(null, new object[] { umodelerClassicObject });
            // JsonUtility serializes the returned object's serializable fields. An empty string is
            // returned instead for null input or when the types are not found.
            return JsonUtility.ToJson(result);
        }
    }
}
