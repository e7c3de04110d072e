/* Stand-in for UnityEngine.EventSystems: the pointer enter/exit handlers, their event data and the EventSystem, which
 * sends enter/exit as the start moves the pointer over a UI object. */
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        GameObject over;

        void OnEnable() { current = this; }

        /// <summary>
        /// Stand-in only: the pointer now rests on target (null: on no UI object). Exit goes to the
        /// handlers on the old object and its parents, enter to those on the new one.
        /// </summary>
        public void SetPointerOver(GameObject target)
        {
            if (over == target) return;
            PointerEventData data = new PointerEventData(this);
            for (Transform t = over != null ? over.transform : null; t != null; t = t.parent)
            {
                foreach (Component c in t.gameObject.m_Components.ToArray()) (c as IPointerExitHandler)?.OnPointerExit(data);
            }
            over = target;
            for (Transform t = over != null ? over.transform : null; t != null; t = t.parent)
            {
                foreach (Component c in t.gameObject.m_Components.ToArray()) (c as IPointerEnterHandler)?.OnPointerEnter(data);
            }
        }
    }
}
