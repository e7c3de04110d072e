/* The rest of the stand-in for Unity's GameObject that the modeller uses: the scene it lives in. */
namespace UnityEngine
{
    public sealed partial class GameObject
    {
        /// <summary>
        /// The loaded scene of its root; an object of a prefab asset belongs to no scene (an invalid one).
        /// </summary>
        public SceneManagement.Scene scene
        {
            get
            {
                int handle = StandIn.Engine.SceneOf(this);
                var active = SceneManagement.SceneManager.GetActiveScene();
                if (handle == StandIn.Engine.PrefabScene)
                    return new SceneManagement.Scene();
                if (handle == StandIn.Engine.DontDestroyOnLoadScene)
                    return new SceneManagement.Scene { name = "DontDestroyOnLoad", buildIndex = handle };
                return active.buildIndex == handle ? active : new SceneManagement.Scene();
            }
        }
    }
}
