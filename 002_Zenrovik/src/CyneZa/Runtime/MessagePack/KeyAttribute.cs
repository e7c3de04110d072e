/*
 * The name under which the data packs import MessagePack's Key attribute. It derives from the
 * package's own attribute, which MessagePackSerializer also finds in derived form.
 */
namespace Zenrovik.CyneZa.Runtime.MessagePack
{
    public class KeyAttribute : global::MessagePack.KeyAttribute
    {
        public KeyAttribute(int x)
            : base(x)
        {
        }

        public KeyAttribute(string x)
            : base(x)
        {
        }
    }
}
