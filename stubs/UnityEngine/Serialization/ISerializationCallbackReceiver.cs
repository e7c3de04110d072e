/* Stand-in for Unity's ISerializationCallbackReceiver: an object told before it is serialized and after it is
 * deserialized; the stand-in's JsonUtility and Instantiate call it. */
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
