/* Part of the Unity stand-in: hooks the engine parts that run on their own into the frame driver. At the start of a
 * frame a scene that was asked for is loaded, triggers are checked and NavMesh agents walk; at its end the input's
 * down/up edges are cleared. */
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Hooks
    {
        [ModuleInitializer]
        internal static void Init()
        {
            Engine.FrameStarted += () =>
            {
                SceneManagement.SceneManager.LoadPending();
                Physics.Step();
                AI.NavMeshAgent.Step();
            };
            Engine.FrameEnded += Input.EndFrame;
            Engine.Resetting += () =>
            {
                SceneManagement.SceneManager.active = new SceneManagement.Scene();
                SceneManagement.SceneManager.pending = null;
                Physics.Reset();
                Devices.Reset();
            };
        }
    }
}
