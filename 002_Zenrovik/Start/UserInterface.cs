/*
 * Plays the editor's part for the UI framework: `ui` lines put a RuntimeWindowComponent showing
 * the example window on a GameObject and drive it as Unity does, a frame (Update) after each
 * action and a GUI pass (OnGUI) for each IMGUI event, a Layout pass before each other event.
 * Positions are in the UI's units; the runtime application draws at Scale screen pixels a unit,
 * so events carry them multiplied by Scale. The lines:
 *   ui open                            shows the example window
 *   ui click <x> <y> [left|right|middle] [double]   presses and releases a mouse button
 *   ui press|release <x> <y> [left|right|middle]    presses or releases it alone (a drag between)
 *   ui move <x> <y>                    moves the mouse
 *   ui drag <x> <y>                    moves the mouse with the left button held
 *   ui type <text>                     types the text into the focused element
 *   ui key <KeyCode> [shift] [control] [alt]        presses and releases a key
 *   ui wait <seconds>                  runs frames for that long (animations advance)
 *   ui print                           prints what the last repaint drew: each drawing's kind, its
 *                                      rect in screen pixels (x, y, width, height: Scale times the
 *                                      units), its text and (disabled) when it was drawn disabled
 *   ui close                           closes the window and releases the application
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.UI.Runtimes;

namespace Zenrovik.Start
{
    public sealed class UserInterface
    {
        private const float FrameTime = 0.05f;
        private readonly TextWriter output;
        private readonly Func<Zenrovik.UModeler.UI.Window> createWindow;
        private GameObject host;
        private Vector2 mousePosition;

        /// <summary>
        /// createWindow makes the window that `ui open` shows; the example window when it is null.
        /// </summary>
        public UserInterface(TextWriter output, Func<Zenrovik.UModeler.UI.Window> createWindow = null)
        {
            this.output = output;
            this.createWindow = createWindow ?? ExampleWindow.Create;
        }

        /// <summary>
        /// Runs a `ui` line; false when the line is not one.
        /// </summary>
        public bool Do(string line)
        {
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || words[0] != "ui")
                return false;
            switch (words[1])
            {
                case "open":
                    Open();
                    break;
                case "close":
                    Close();
                    break;
                case "click":
                case "press":
                case "release":
                    RequireOpen();
                    Click(Position(words, 2), words.Length > 4 ? Button(words[4]) : 0, Array.IndexOf(words, "double") > 0 ? 2 : 1, words[1]);
                    break;
                case "move":
                    RequireOpen();
                    Send(new Event { type = EventType.MouseMove, mousePosition = mousePosition = Position(words, 2) });
                    break;
                case "drag":
                    RequireOpen();
                    var to = Position(words, 2);
                    Send(new Event { type = EventType.MouseDrag, mousePosition = to, delta = to - mousePosition });
                    mousePosition = to;
                    break;
                case "type":
                    RequireOpen();
                    foreach (var c in line.Substring(line.IndexOf("type", StringComparison.Ordinal) + 4).TrimStart())
                        Send(new Event { type = EventType.KeyDown, character = c, keyCode = KeyCode.None });
                    break;
                case "key":
                    RequireOpen();
                    Key(words);
                    break;
                case "wait":
                    RequireOpen();
                    for (var t = float.Parse(words[2], CultureInfo.InvariantCulture); t > 0; t -= FrameTime)
                        Engine.Frame(FrameTime);
                    break;
                case "print":
                    RequireOpen();
                    Print();
                    return true;
                default:
                    return false;
            }
            Repaint();
            return true;
        }

        public void Open()
        {
            if (host != null)
                throw new InvalidOperationException("the example window is already open.");
            // The editor's bootstrap starts the logger; the application flushes it every update.
            typeof(UMLogger).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            host = new GameObject("UI");
            host.SetActive(false);
            host.AddComponent<RuntimeWindowComponent>().CreateWindow = createWindow;
            host.SetActive(true);
            Engine.Frame(FrameTime);
            output.WriteLine("opened the example window");
        }

        public void Close()
        {
            if (host == null)
                return;
            UnityEngine.Object.DestroyImmediate(host);
            host = null;
            output.WriteLine("closed the example window");
        }

        private void RequireOpen()
        {
            if (host == null)
                throw new InvalidOperationException("no window is open: use 'ui open' first.");
        }

        private static float Scale => RuntimeApplication.Current.Scale;

        private static Vector2 Position(string[] words, int index)
        {
            if (words.Length < index + 2)
                throw new ArgumentException($"'ui {words[1]}' needs x and y.");
            return new Vector2(float.Parse(words[index], CultureInfo.InvariantCulture), float.Parse(words[index + 1], CultureInfo.InvariantCulture)) * Scale;
        }

        private static int Button(string name)
        {
            switch (name)
            {
                case "left": return 0;
                case "right": return 1;
                case "middle": return 2;
                default: return name == "double" ? 0 : throw new ArgumentException($"unknown button '{name}'.");
            }
        }

        private void Click(Vector2 position, int button, int clickCount, string kind)
        {
            if (position != mousePosition)
                Send(new Event { type = EventType.MouseMove, mousePosition = position });
            mousePosition = position;
            if (kind != "release")
                Send(new Event { type = EventType.MouseDown, mousePosition = position, button = button, clickCount = clickCount });
            if (kind != "press")
                Send(new Event { type = EventType.MouseUp, mousePosition = position, button = button, clickCount = clickCount });
        }

        private void Key(string[] words)
        {
            if (words.Length < 3)
                throw new ArgumentException("'ui key' needs a key name.");
            var keyCode = (KeyCode)Enum.Parse(typeof(KeyCode), words[2], true);
            var modifiers = EventModifiers.None;
            for (var i = 3; i < words.Length; i++)
                modifiers |= (EventModifiers)Enum.Parse(typeof(EventModifiers), words[i], true);
            // Unity marks the arrows, Home, End, Backspace and Delete as function keys.
            if (keyCode == KeyCode.Backspace || keyCode == KeyCode.Delete || (keyCode >= KeyCode.UpArrow && keyCode <= KeyCode.End))
                modifiers |= EventModifiers.FunctionKey;
            Send(new Event { type = EventType.KeyDown, keyCode = keyCode, modifiers = modifiers });
            Send(new Event { type = EventType.KeyUp, keyCode = keyCode, modifiers = modifiers });
        }

        /// <summary>
        /// A GUI pass for the event, after the Layout pass that Unity sends before each event.
        /// </summary>
        private void Send(Event e)
        {
            e.mousePosition = e.type == EventType.KeyDown || e.type == EventType.KeyUp ? mousePosition : e.mousePosition;
            GUIDrawRecorder.OnGUI(new Event { type = EventType.Layout, mousePosition = e.mousePosition, modifiers = e.modifiers });
            GUIDrawRecorder.OnGUI(e);
        }

        private void Repaint()
        {
            Engine.Frame(FrameTime);
            Send(new Event { type = EventType.Repaint, mousePosition = mousePosition });
        }

        private void Print()
        {
            foreach (var record in GUIDrawRecorder.Records)
            {
                var rect = record.Rect;
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,-10} ({1:0.#}, {2:0.#}, {3:0.#}, {4:0.#}){5}{6}",
                    record.Kind, rect.x, rect.y, rect.width, rect.height,
                    record.Text.Length > 0 ? $" \"{record.Text.Replace("\n", "\\n")}\"" : string.Empty,
                    record.Enabled ? string.Empty : " (disabled)"));
            }
        }
    }
}
