/* Stand-in for Unity's Application: the program runs as a playing Linux player; Quit asks the start to stop. */
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Application
    {
        private Application()
        {
        }

        public static bool isPlaying => true;

        public static string unityVersion => "2022.3.20f1";

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>The Assets folder of a Unity project; here under the current directory.</summary>
        public static string dataPath => Path.Combine(Environment.CurrentDirectory, "Assets");

        /// <summary>Asks the start to stop: sets UnityEngine.StandIn.Engine.QuitRequested.</summary>
        public static void Quit()
        {
            StandIn.Engine.QuitRequested = true;
        }
    }
}
