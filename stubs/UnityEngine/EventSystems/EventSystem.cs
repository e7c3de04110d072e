// Stand-in for UnityEngine.EventSystems: the pointer enter/exit handlers, their event data and the
// EventSystem, which sends enter/exit as the start moves the pointer over a UI object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position;
        public GameObject pointerEnter;

        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        GameObject over;

        void OnEnable() { current = this; }

        public bool IsPointerOverGameObject() { return over != null; }

        /// <summary>
        /// Stand-in only: the pointer now rests on target (null: on no UI object). Exit goes to the
        /// handlers on the old object and its parents, enter to those on the new one.
        /// </summary>
        public void SetPointerOver(GameObject target)
        {
            if (over == target) return;
            PointerEventData data = new PointerEventData(this) { position = Input.mousePosition, pointerEnter = target };
            if (over != null)
            {
                foreach (IPointerExitHandler h in over.GetComponentsInParent<IPointerExitHandler>()) h.OnPointerExit(data);
            }
            over = target;
            if (over != null)
            {
                foreach (IPointerEnterHandler h in over.GetComponentsInParent<IPointerEnterHandler>()) h.OnPointerEnter(data);
            }
        }
    }
}
