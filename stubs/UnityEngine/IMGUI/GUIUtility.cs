/*
 * Stand-in for Unity's GUIUtility: control ids handed out in order within a GUI pass, the hot
 * (mouse-captured) and keyboard controls, the copy buffer, and the conversion between the GUI
 * coordinates inside open groups and screen coordinates.
 */
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class GUIUtility
    {
        private static readonly Dictionary<string, int> idsByName = new Dictionary<string, int>();
        private static int lastControlID;

        public static int hotControl { get; set; }

        public static int keyboardControl { get; set; }

        public static string systemCopyBuffer { get; set; } = string.Empty;

        public static int GetControlID(FocusType focus)
        {
            var id = ++lastControlID;
            var name = GUI.TakeNextControlName();
            if (!string.IsNullOrEmpty(name))
            {
                idsByName[name] = id;
            }

            return id;
        }

        public static Vector2 GUIToScreenPoint(Vector2 guiPoint)
        {
            return GUIDrawRecorder.ToScreen(new Rect(guiPoint, Vector2.zero)).position;
        }

        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
        {
            return GUIDrawRecorder.ToGUI(screenPoint);
        }

        public static Rect GUIToScreenRect(Rect guiRect)
        {
            return GUIDrawRecorder.ToScreen(guiRect);
        }

        public static Rect ScreenToGUIRect(Rect screenRect)
        {
            var min = GUIDrawRecorder.ToGUI(screenRect.min);
            var max = GUIDrawRecorder.ToGUI(screenRect.max);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        internal static int GetNamedControlID(string name)
        {
            return idsByName.TryGetValue(name, out var id) ? id : 0;
        }

        internal static void ResetControlIDs()
        {
            lastControlID = 0;
        }
    }
}
