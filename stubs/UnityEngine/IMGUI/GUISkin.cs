/* Stand-in for Unity's GUISkin: the styles that the built-in IMGUI controls draw with. */
namespace UnityEngine
{
    /// <summary>
    /// A plain class built with new, where Unity's GUISkin is a ScriptableObject.
    /// </summary>
    public sealed class GUISkin
    {
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };

        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };

        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };

        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle { name = "verticalscrollbarthumb" };

        public GUIStyle verticalScrollbarUpButton { get; set; } = new GUIStyle { name = "verticalscrollbarupbutton" };

        public GUIStyle verticalScrollbarDownButton { get; set; } = new GUIStyle { name = "verticalscrollbardownbutton" };
    }
}
