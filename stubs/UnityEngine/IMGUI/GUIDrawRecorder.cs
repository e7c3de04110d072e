/*
 * Stand-in helper (no Unity type) that plays the host's part in IMGUI: OnGUI runs one GUI pass
 * for an event as Unity does, calling OnGUI on every enabled script of the loaded scenes; Begin
 * starts the pass (control ids, groups, matrix and colour reset; a Repaint pass clears the
 * record), and the drawing calls of GUI, GUIStyle and TextEditor add what they were given to Records, with
 * the rectangle moved into screen coordinates by the open groups and GUI.matrix. A drawing that
 * falls wholly outside the open groups is clipped away and not recorded.
 */
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class GUIDrawRecorder
    {
        private static readonly Stack<(Vector2 Origin, Rect Clip)> groups = new Stack<(Vector2, Rect)>();

        public static List<GUIDrawRecord> Records { get; } = new List<GUIDrawRecord>();

        /// <summary>
        /// Starts a GUI pass for the event, which becomes Event.current.
        /// </summary>
        public static void Begin(Event e)
        {
            Event.current = e;
            groups.Clear();
            GUIUtility.ResetControlIDs();
            GUI.matrix = Matrix4x4.identity;
            GUI.color = Color.white;
            GUI.enabled = true;
            if (e.type == EventType.Repaint)
            {
                Records.Clear();
            }
        }

        /// <summary>
        /// One GUI pass for the event: Begin, then OnGUI of each enabled script in scene order.
        /// </summary>
        public static void OnGUI(Event e)
        {
            Begin(e);
            foreach (GameObject go in Engine.SceneGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }

                foreach (Component component in go.m_Components.ToArray())
                {
                    if (component is MonoBehaviour && component.m_EnableCalled && !component.m_Destroyed)
                    {
                        Lifecycle.Call(component, FindOnGUI(component.GetType()));
                    }
                }
            }
        }

        internal static Vector2 Origin => groups.Count > 0 ? groups.Peek().Origin : Vector2.zero;

        internal static void PushGroup(Rect position, Vector2 scroll)
        {
            var origin = Origin + position.position;
            var clip = ToScreen(position);
            if (groups.Count > 0)
            {
                clip = Intersect(clip, groups.Peek().Clip);
            }

            groups.Push((origin - scroll, clip));
        }

        internal static void PopGroup()
        {
            if (groups.Count > 0)
            {
                groups.Pop();
            }
        }

        internal static Rect ToScreen(Rect rect)
        {
            var min = GUI.matrix.MultiplyPoint3x4(Origin + rect.min);
            var max = GUI.matrix.MultiplyPoint3x4(Origin + rect.max);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        internal static Vector2 ToGUI(Vector2 screenPoint)
        {
            return (Vector2)GUI.matrix.inverse.MultiplyPoint3x4(screenPoint) - Origin;
        }

        internal static void Add(string kind, Rect rect, string text, GUIStyle style)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint)
            {
                return;
            }

            var screenRect = ToScreen(rect);
            if (groups.Count > 0 && !groups.Peek().Clip.Overlaps(screenRect))
            {
                return;
            }

            Records.Add(new GUIDrawRecord(kind, screenRect, text, style?.name, GUI.color, GUI.enabled, style?.normal.background));
        }

        private static MethodInfo FindOnGUI(System.Type type)
        {
            for (var t = type; t != null && !Lifecycle.IsEngineBase(t); t = t.BaseType)
            {
                var method = t.GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }

            return null;
        }

        private static Rect Intersect(Rect a, Rect b)
        {
            return Rect.MinMaxRect(Mathf.Max(a.xMin, b.xMin), Mathf.Max(a.yMin, b.yMin), Mathf.Min(a.xMax, b.xMax), Mathf.Min(a.yMax, b.yMax));
        }
    }
}
