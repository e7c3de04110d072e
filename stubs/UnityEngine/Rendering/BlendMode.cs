// Stand-in for UnityEngine.Rendering.BlendMode: the two factors the game sets, with Unity's values.
namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10,
    }
}
