/* The rest of the stand-in for Unity's Scene that the modeller uses: its handle, load state, root objects and equality. */
namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        /// <summary>Every valid scene of the stand-in is loaded; the handle is its build index.</summary>
        public bool isLoaded => IsValid();
        public int handle => buildIndex;

        public GameObject[] GetRootGameObjects() => StandIn.Engine.GetRootGameObjects(buildIndex);

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.name == rhs.name && lhs.buildIndex == rhs.buildIndex;
        public static bool operator !=(Scene lhs, Scene rhs) => !(lhs == rhs);
        public override bool Equals(object other) => other is Scene scene && this == scene;
        public override int GetHashCode() => buildIndex;
    }
}
