/* The rest of the stand-in for Unity's Animator that the modeller uses: the avatar it animates. */
namespace UnityEngine
{
    public partial class Animator
    {
        public Avatar avatar { get; set; }
    }
}
