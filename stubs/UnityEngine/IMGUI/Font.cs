/* Stand-in for Unity's Font: a name only, since text is measured plainly (see GUIStyle). */
namespace UnityEngine
{
    public class Font
    {
        public string name { get; set; } = string.Empty;
    }
}
