/*
 * Reports whether the pointer is over this panel, both through IsMouseOverPanel and by setting
 * GM.IH.overPanel on enter and exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPanelDetector : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool isMouseOver;
    public GameManager GM;

    void Start()
    {
        // GM is looked up only when a GameManager object exists; otherwise the inspector value
        // stays.
        if(GameObject.Find("GameManager"))
        {
            GM = GameObject.Find("GameManager").GetComponent<GameManager>();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMouseOver = true;
        GM.IH.overPanel = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMouseOver = false;
        GM.IH.overPanel = false;
    }

    public bool IsMouseOverPanel()
    {
        return isMouseOver;
    }
}
