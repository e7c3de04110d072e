/* Stand-in for Unity's UI package (UnityEngine.UI): the components the game's screens use, keeping their state;
 * nothing is drawn. */
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : MonoBehaviour
    {
        public float minValue;
        public float maxValue = 1f;
        float _value;

        /// <summary>Kept between minValue and maxValue.</summary>
        public float value
        {
            get { return _value; }
            set { _value = Mathf.Clamp(value, minValue, maxValue); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0f : (value - minValue) / (maxValue - minValue); }
        }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }
}
