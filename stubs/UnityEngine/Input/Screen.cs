/* Stand-in for Unity's Screen: the size of a 1920x1080 window, which the start may change. */
namespace UnityEngine
{
    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }
}
