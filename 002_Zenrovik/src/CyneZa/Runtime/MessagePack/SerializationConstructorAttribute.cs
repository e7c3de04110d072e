/*
 * The name under which the data packs import MessagePack's SerializationConstructor attribute. It derives from the
 * package's own attribute, which MessagePackSerializer also finds in derived form.
 */
namespace Zenrovik.CyneZa.Runtime.MessagePack
{
    public class SerializationConstructorAttribute : global::MessagePack.SerializationConstructorAttribute
    {
    }
}
