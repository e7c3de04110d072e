/* Stand-in for Unity's AddComponentMenu: places a component in the Add Component menu. */
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
            componentMenu = menuName;
        }

        public string componentMenu { get; }
    }
}
