/*
 * The UI framework as the start drives it: a window shown on a RuntimeWindowComponent through the
 * start's `ui` lines (open, click, type, key, wait, close), one frame and repaint after each.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;
using Zenrovik.Start;
using Zenrovik.UModeler.UI;

namespace Zenrovik.Tests.UI
{
    public abstract class UITestBase : IDisposable
    {
        private UserInterface userInterface;

        protected UITestBase()
        {
            Engine.Reset();
        }

        public void Dispose()
        {
            userInterface?.Close();
        }

        protected T Open<T>(T window) where T : Window
        {
            userInterface = new UserInterface(TextWriter.Null, () => window);
            Ui("ui open");
            return window;
        }

        /// <summary>
        /// The texts that the last repaint drew, in drawing order.
        /// </summary>
        protected static string[] Drawn()
        {
            return GUIDrawRecorder.Records.Select(record => record.Text).Where(text => text.Length > 0).ToArray();
        }

        protected void Ui(params string[] lines)
        {
            foreach (var line in lines)
            {
                if (!userInterface.Do(line))
                {
                    throw new ArgumentException(line);
                }
            }
        }
    }
}
