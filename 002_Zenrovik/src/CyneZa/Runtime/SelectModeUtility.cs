/*
 * Maps the held modifier keys to a selection mode: Ctrl subtracts, Shift adds, Ctrl wins when both
 * are held, and neither key resets.
 */
using Zenrovik.UModeler.UI.Input;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public static class SelectModeUtility
    {
        public static SelectMode GetSelectMode()
        {
            return KeyboardUtility.IsCtrlPressed() ? SelectMode.Subtract : (KeyboardUtility.IsShiftPressed() ? SelectMode.Plus : SelectMode.Reset);
        }
    }


    
}
