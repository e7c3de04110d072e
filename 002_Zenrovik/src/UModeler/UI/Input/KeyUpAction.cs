/*
 * Key action with no rules of its own; matching comes from KeyAction.
 */
namespace Zenrovik.UModeler.UI.Input
{
    public class KeyUpAction : KeyAction
    {
    }
}
