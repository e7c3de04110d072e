/*
 * Carries one typed character for text input.
 */
namespace Zenrovik.UModeler.UI.Input
{
    public class TextInputEventArgs : UIElementEventArgs
    {
        public char Character { get; }

        public TextInputEventArgs(char character)
        {
            this.Character = character;
        }
    }
}
