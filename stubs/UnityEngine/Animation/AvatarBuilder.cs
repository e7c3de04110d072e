/*
 * Stand-in for Unity's AvatarBuilder: a humanoid avatar is valid when every human bone it maps
 * names a bone of the skeleton that exists under the given root.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class AvatarBuilder
    {
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription)
        {
            var names = new List<string>();
            CollectNames(go.transform, names);
            bool isValid = humanDescription.human != null && humanDescription.human.Length > 0
                && humanDescription.human.All(h => names.Contains(h.boneName));
            return new Avatar(humanDescription, isValid) { name = go.name };
        }

        private static void CollectNames(Transform transform, List<string> names)
        {
            names.Add(transform.name);
            for (int i = 0; i < transform.childCount; i++)
            {
                CollectNames(transform.GetChild(i), names);
            }
        }
    }
}
