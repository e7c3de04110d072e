/*
 * Stand-in for Unity's GUI: the IMGUI state that code reads and sets (skin, colour, enabled,
 * matrix, the focused control's name) and the drawing calls, which record what they were given
 * (see GUIDrawRecorder). Groups, clip scopes and scroll views make the coordinates inside them
 * relative, as Unity's do. The slider follows the mouse while it is pressed on it.
 */
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class GUI
    {
        private static string nextControlName;
        private static string focusedControlName = string.Empty;

        public static GUISkin skin { get; set; } = new GUISkin();

        public static Color color { get; set; } = Color.white;

        public static bool enabled { get; set; } = true;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, GUIContent content)
        {
            GUIDrawRecorder.Add("Label", position, content?.text, null);
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            GUIDrawRecorder.Add("Label", position, content?.text, style);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            GUIDrawRecorder.Add("Box", position, text, style);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            GUIDrawRecorder.Add("Texture", position, image?.name, null);
        }

        public static void BeginGroup(Rect position, GUIStyle style)
        {
            GUIDrawRecorder.Add("Box", position, string.Empty, style);
            GUIDrawRecorder.PushGroup(position, Vector2.zero);
        }

        public static void EndGroup()
        {
            GUIDrawRecorder.PopGroup();
        }

        /// <summary>
        /// Unlike Unity, this draws no scrollbars and takes no wheel or drag input, so the scroll
        /// position comes back as passed, viewRect and the two always-show flags are ignored, and
        /// only the offset of the contents is applied.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            GUIDrawRecorder.PushGroup(position, scrollPosition);
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            GUIDrawRecorder.PopGroup();
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            var id = GUIUtility.GetControlID(FocusType.Passive);
            var e = Event.current;
            if (enabled && e != null && position.width > 0)
            {
                var mouse = GUIDrawRecorder.ToGUI(e.mousePosition);
                var pressed = e.type == EventType.MouseDown && position.Contains(mouse);
                if (pressed)
                {
                    GUIUtility.hotControl = id;
                }

                if (pressed || (e.type == EventType.MouseDrag && GUIUtility.hotControl == id))
                {
                    var t = Mathf.Clamp01((mouse.x - position.x) / position.width);
                    value = leftValue + (rightValue - leftValue) * t;
                    e.Use();
                }
                else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id)
                {
                    GUIUtility.hotControl = 0;
                    e.Use();
                }
            }

            // The thumb style is ignored and no thumb is recorded, where Unity draws one. The
            // record's text is the value with up to three decimals, so 0.5 shows as 0.5 and one
            // third as 0.333.
            GUIDrawRecorder.Add("Slider", position, value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), slider);
            return value;
        }

        public static void SetNextControlName(string name)
        {
            nextControlName = name;
        }

        public static string GetNameOfFocusedControl()
        {
            return focusedControlName;
        }

        public static void FocusControl(string name)
        {
            focusedControlName = name ?? string.Empty;
            GUIUtility.keyboardControl = GUIUtility.GetNamedControlID(focusedControlName);
        }

        /// <summary>
        /// The name given by SetNextControlName, handed to the next control id once.
        /// </summary>
        internal static string TakeNextControlName()
        {
            var name = nextControlName;
            nextControlName = null;
            return name;
        }

        public sealed class ClipScope : IDisposable
        {
            public ClipScope(Rect position)
            {
                GUIDrawRecorder.PushGroup(position, Vector2.zero);
            }

            public void Dispose()
            {
                GUIDrawRecorder.PopGroup();
            }
        }
    }
}
