/* Stand-in for Unity's GUILayoutUtility: GetRect reserves the size asked for at the group's origin. */
namespace UnityEngine
{
    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height)
        {
            return new Rect(0f, 0f, width, height);
        }
    }
}
