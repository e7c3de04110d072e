/* Stand-in for UnityEngine.Rendering.CompareFunction: the depth/stencil test a material sets. */
namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8,
    }
}
