/*
 * Stand-in for Unity's IMGUI Event: the event that OnGUI code reads through Event.current. The
 * host (here, the start) sets Event.current before each GUI pass; Use marks it as consumed.
 */
namespace UnityEngine
{
    public sealed class Event
    {
        public Event()
        {
        }

        public Event(Event other)
        {
            this.type = other.type;
            this.mousePosition = other.mousePosition;
            this.delta = other.delta;
            this.button = other.button;
            this.clickCount = other.clickCount;
            this.modifiers = other.modifiers;
            this.keyCode = other.keyCode;
            this.character = other.character;
        }

        public static Event current { get; set; }

        public EventType type { get; set; } = EventType.Layout;

        public Vector2 mousePosition { get; set; }

        public Vector2 delta { get; set; }

        public int button { get; set; }

        public int clickCount { get; set; }

        public EventModifiers modifiers { get; set; }

        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        public bool shift => (this.modifiers & EventModifiers.Shift) != 0;

        public bool control => (this.modifiers & EventModifiers.Control) != 0;

        public bool alt => (this.modifiers & EventModifiers.Alt) != 0;

        public bool command => (this.modifiers & EventModifiers.Command) != 0;

        public bool capsLock => (this.modifiers & EventModifiers.CapsLock) != 0;

        /// <summary>
        /// Any event type becomes Used here, without the warning Unity logs when Use is called on a
        /// Repaint or Layout event.
        /// </summary>
        public void Use()
        {
            this.type = EventType.Used;
        }

        public override string ToString()
        {
            return $"Event:{this.type}";
        }
    }
}
