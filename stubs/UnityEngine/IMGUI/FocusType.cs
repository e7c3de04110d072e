/* Stand-in for Unity's FocusType: whether a control takes keyboard focus. */
namespace UnityEngine
{
    public enum FocusType
    {
        Keyboard = 1,
        Passive = 2,
    }
}
