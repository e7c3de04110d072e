/* Stand-in for Unity's RuntimePlatform: the platforms that the project's code names, and the one the stand-in runs as. */
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }
}
