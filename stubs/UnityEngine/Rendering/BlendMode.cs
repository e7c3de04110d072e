/* Stand-in for UnityEngine.Rendering.BlendMode: the blend factors the game and the modeller set, with Unity's values. */
namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10,
    }
}
