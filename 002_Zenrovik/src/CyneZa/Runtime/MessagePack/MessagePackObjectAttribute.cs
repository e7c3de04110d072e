/*
 * The name under which the data packs import MessagePack's MessagePackObject attribute. It derives from the
 * package's own attribute, which MessagePackSerializer also finds in derived form.
 */
namespace Zenrovik.CyneZa.Runtime.MessagePack
{
    public class MessagePackObjectAttribute : global::MessagePack.MessagePackObjectAttribute
    {
        public MessagePackObjectAttribute(bool keyAsPropertyName = false)
            : base(keyAsPropertyName)
        {
        }
    }
}
