/* Stand-in for Unity's audio: clips are names and a source keeps what it was asked to play; no sound. */
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void Play()
        {
        }
    }
}
