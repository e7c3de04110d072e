/* Part of the Unity stand-in: the frame driver that plays the Unity player's loop for the starts and the tests,
 * and the registry of the GameObjects in the scenes. */
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        /// <summary>The scene handle of objects that DontDestroyOnLoad moved out of the loaded scenes.</summary>
        public const int DontDestroyOnLoadScene = -1;

        /// <summary>The scene handle of prefabs: never active in the hierarchy, not found by Find; Instantiate copies them into the active scene.</summary>
        public const int PrefabScene = -2;

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();

        /// <summary>The handle of the scene that new GameObjects go to; SceneManager sets it.</summary>
        public static int ActiveScene { get; set; }

        /// <summary>Set by Application.Quit; the start stops running frames.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Raised at the start of each frame, after Time advanced and before Start and Update (input, physics).</summary>
        public static event Action FrameStarted;

        /// <summary>Raised at the end of each frame, after the objects marked by Destroy are gone.</summary>
        public static event Action FrameEnded;

        /// <summary>Raised by Reset after every object is gone, for other stand-ins to clear their state.</summary>
        public static event Action Resetting;

        /// <summary>
        /// Runs one frame: Time advances by deltaTime (scaled by Time.timeScale); each active, enabled component that has not
        /// started gets Start; then Update, the coroutines that may resume, LateUpdate, and the destruction of the objects that
        /// Destroy marked, with their OnDisable and OnDestroy.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            FrameStarted?.Invoke();
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (Component c in LiveComponents())
                {
                    if (c.m_Started || !c.m_EnableCalled || c.m_Destroyed)
                        continue;
                    c.m_Started = true;
                    any = true;
                    Lifecycle.Call(c, Lifecycle.Of(c.GetType()).Start);
                }
                if (!any)
                    break;
            }
            foreach (Component c in LiveComponents())
                if (c.m_Started && c.m_EnableCalled && !c.m_Destroyed)
                    Lifecycle.Call(c, Lifecycle.Of(c.GetType()).Update);
            foreach (Coroutine routine in coroutines.ToArray())
                if (routine.CanResume && !routine.m_Owner.m_Destroyed)
                    routine.Step();
            foreach (Component c in LiveComponents())
                if (c.m_Started && c.m_EnableCalled && !c.m_Destroyed)
                    Lifecycle.Call(c, Lifecycle.Of(c.GetType()).LateUpdate);
            ProcessDestroyQueue();
            coroutines.RemoveAll(routine => routine.m_Done || routine.m_Owner.m_Destroyed);
            FrameEnded?.Invoke();
        }

        /// <summary>Destroys every object (with OnDisable and OnDestroy) and resets Time, the active scene and the quit flag.</summary>
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
                if (go.transform.parent == null)
                    DestroyNow(go);
            gameObjects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            Time.Reset();
            ActiveScene = 0;
            QuitRequested = false;
            Resetting?.Invoke();
        }

        /// <summary>A new root GameObject in the prefab scene, to build a prefab under without running its scripts.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, PrefabScene);

        /// <summary>The handle of the scene that the object's root belongs to.</summary>
        public static int SceneOf(GameObject go) => go.transform.root.gameObject.m_Scene;

        /// <summary>The root GameObjects of a scene, in order.</summary>
        public static GameObject[] GetRootGameObjects(int scene)
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in gameObjects)
                if (go.transform.parent == null && go.m_Scene == scene && !go.m_Destroyed)
                    roots.Add(go);
            return roots.ToArray();
        }

        /// <summary>Destroys the objects of a scene at once, as unloading it does.</summary>
        public static void DestroySceneObjects(int scene)
        {
            foreach (GameObject root in GetRootGameObjects(scene))
                DestroyNow(root);
        }

        /// <summary>Makes Time.timeSinceLevelLoad count from now; SceneManager calls it when a scene has loaded.</summary>
        public static void MarkLevelLoaded() => Time.MarkLevelLoaded();

        internal static void Register(GameObject go) => gameObjects.Add(go);

        /// <summary>The GameObjects of the loaded scenes (prefabs left out), roots in order, each followed by its children depth first.</summary>
        internal static IEnumerable<GameObject> SceneGameObjects()
        {
            foreach (GameObject go in gameObjects.ToArray())
                if (go.transform.parent == null && go.m_Scene != PrefabScene && !go.m_Destroyed)
                    foreach (GameObject inTree in Walk(go))
                        yield return inTree;
        }

        private static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.m_Children.ToArray())
                foreach (GameObject inTree in Walk(child.gameObject))
                    yield return inTree;
        }

        internal static int RootIndex(GameObject go) => Array.IndexOf(GetRootGameObjects(go.m_Scene), go);

        private static List<Component> LiveComponents()
        {
            List<Component> live = new List<Component>();
            foreach (GameObject go in gameObjects)
                if (go.activeInHierarchy)
                    live.AddRange(go.m_Components);
            return live;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine routine in coroutines)
                if (routine.m_Owner == (object)owner)
                    routine.m_Done = true;
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if ((object)obj != null && !obj.m_Destroyed)
                destroyQueue.Add(obj);
        }

        /// <summary>Destroys what Destroy marked, and what their OnDestroy marks in turn.</summary>
        private static void ProcessDestroyQueue()
        {
            for (int pass = 0; pass < 8 && destroyQueue.Count > 0; pass++)
            {
                Object[] due = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in due)
                    DestroyNow(obj);
            }
        }

        /// <summary>Destroys at once: OnDisable where OnEnable ran, then OnDestroy where Awake ran; a GameObject takes its children with it.</summary>
        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed)
                return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy)
                        Lifecycle.Deactivate(go);
                    DestroyTree(go);
                    go.transform.parent?.m_Children.Remove(go.transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    Lifecycle.Disable(c);
                    DestroyComponent(c);
                    c.gameObject.m_Components.Remove(c);
                    break;
                case ScriptableObject asset:
                    Lifecycle.DestroyAsset(asset);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
                DestroyComponent(c);
            foreach (Transform child in go.transform.m_Children.ToArray())
                DestroyTree(child.gameObject);
            go.m_Destroyed = true;
            gameObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour behaviour)
                StopCoroutines(behaviour);
            if (c.m_Awoken)
                Lifecycle.Call(c, Lifecycle.Of(c.GetType()).OnDestroy);
            c.m_Destroyed = true;
        }
    }
}
