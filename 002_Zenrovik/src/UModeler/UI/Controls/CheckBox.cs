/*
 * Adds no members; all check box behavior comes from ToggleButton.
 */
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    public class CheckBox : ToggleButton
    {

    }
}
