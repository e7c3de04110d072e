/*
 * A composite command with an empty constructor and an ExecuteCommandsImpl that does nothing.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class UVEditorCompositeCommand : UMXCompositeCommand
    {
        public UVEditorCompositeCommand()
        {
        }

        protected override void ExecuteCommandsImpl()
        {
        }
    }
}
