/*
 * Brackets a group of IMGUI controls between two passive control IDs and, on Dispose, brings the
 * element's focus in line with IMGUI. The constructor takes the start ID and names the next
 * control. Dispose takes an end ID and checks the focused name or whether the keyboard control
 * lies strictly between the IDs. Create it before the controls are drawn and dispose it after
 * them, in the same GUI pass.
 */
namespace Zenrovik.UModeler.UI.RenderDatas.Scopes
{
    using System;
    using UnityEngine;

    /// <summary>
    /// 포커스 Scope입니다. FocusScope단위로 컨트롤이 Focus를 얻습니다.
    /// </summary>
    internal class FocusScope : IDisposable
    {
        private readonly FrameworkElement frameworkElement;

        private readonly string controlName;
        private readonly string focusedControlName;

        private readonly int startControlId;

        public FocusScope(FrameworkElement frameworkElement, string controlName)
        {
            this.frameworkElement = frameworkElement;
            this.controlName = controlName;
            this.focusedControlName = GUI.GetNameOfFocusedControl();
            // IDs are handed out in call order, so this is the lower bound for the enclosed
            // controls' IDs.
            this.startControlId = GUIUtility.GetControlID(FocusType.Passive);

            GUI.SetNextControlName(controlName);
        }

        public void Dispose()
        {
            var focusedName = GUI.GetNameOfFocusedControl();
            var keyboardControl = GUIUtility.keyboardControl;
            var startId = this.startControlId;
            var endId = GUIUtility.GetControlID(FocusType.Passive);

            // Strict bounds: with start 10 and end 15, control 12 is inside, while 10 and 15 are
            // not.
            bool isInRange = keyboardControl > startId && keyboardControl < endId;

            if (focusedName == controlName)
            {
                if (!this.frameworkElement.IsKeyboardFocused && this.frameworkElement.IsFocusable)
                    this.frameworkElement.Focus();
            }
            else if (endId > startId && isInRange)
            {
                if (!this.frameworkElement.IsKeyboardFocused && this.frameworkElement.IsFocusable)
                    this.frameworkElement.Focus();
            }
            else if (endId > startId && this.frameworkElement.IsKeyboardFocused)
            {
                // Keyboard focus has moved outside this span, so the element gives up focus.
                this.frameworkElement.ReleaseFocus();
            }
        }
    }
}
