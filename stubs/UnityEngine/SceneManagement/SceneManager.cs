/* Stand-in for UnityEngine.SceneManagement: scenes are builder callbacks that the start registers by build index and
 * name (UnityEngine.StandIn.Scenes). Loading one, at the start of the next frame, destroys the objects of the scene
 * before, except those kept by DontDestroyOnLoad, and runs its builder. */
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }

        public bool IsValid() { return name != null; }
    }

    public static class SceneManager
    {
        internal static Scene active;
        internal static Scene? pending;

        public static Scene GetActiveScene() { return active; }

        /// <summary>The loaded scene of that name, or an invalid scene.</summary>
        public static Scene GetSceneByName(string name)
        {
            return active.name == name ? active : new Scene();
        }

        public static bool SetActiveScene(Scene scene)
        {
            return scene.IsValid() && scene.name == active.name;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            pending = StandIn.Scenes.Get(s => s.buildIndex == sceneBuildIndex, "build index " + sceneBuildIndex);
        }

        public static void LoadScene(string sceneName)
        {
            pending = StandIn.Scenes.Get(s => s.name == sceneName, sceneName);
        }

        /// <summary>Called at the start of a frame: unloads the scene before and builds the one asked for.</summary>
        internal static void LoadPending()
        {
            if (pending == null) return;
            Scene scene = pending.Value;
            pending = null;
            if (active.IsValid()) StandIn.Engine.DestroySceneObjects(active.buildIndex);
            active = scene;
            StandIn.Engine.ActiveScene = scene.buildIndex;
            StandIn.Scenes.builders[scene.buildIndex]();
            StandIn.Engine.MarkLevelLoaded();
        }
    }
}

namespace UnityEngine.StandIn
{
    public static class Scenes
    {
        internal static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        static readonly List<SceneManagement.Scene> registered = new List<SceneManagement.Scene>();

        /// <summary>Makes a scene loadable: build creates its objects, as Unity loads them from the scene file.</summary>
        public static void Register(int buildIndex, string name, Action build)
        {
            registered.RemoveAll(s => s.buildIndex == buildIndex);
            registered.Add(new SceneManagement.Scene { name = name, buildIndex = buildIndex });
            builders[buildIndex] = build;
        }

        internal static SceneManagement.Scene Get(Predicate<SceneManagement.Scene> match, string what)
        {
            int i = registered.FindIndex(match);
            if (i < 0) throw new ArgumentException("Scene " + what + " couldn't be loaded because it has not been added to the build settings");
            return registered[i];
        }

        /// <summary>Every live GameObject, active or not.</summary>
        public static List<GameObject> AllObjects()
        {
            return Engine.gameObjects.FindAll(go => Engine.SceneOf(go) != Engine.PrefabScene);
        }
    }
}
