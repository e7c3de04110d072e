/*
 * Animated menu panel: IsOpen reads and writes the Animator's IsOpen bool, and the panel takes
 * input only while layer 0 is in the Open state.
 */
using UnityEngine;

public class UIMenu : MonoBehaviour
{
    private Animator _animator;
    private CanvasGroup _canvasGroup;

    public bool IsOpen
    {
        get { return _animator.GetBool("IsOpen"); }
        set { _animator.SetBool("IsOpen", value); }
    }

    public void Awake()
    {
        _animator = GetComponent<Animator>();
        _canvasGroup = GetComponent<CanvasGroup>();

        RectTransform rectTransform = GetComponent<RectTransform>();
        Vector2 offset = new Vector2(0f, 0f);
        // Zero offsets stretch the panel to fill its anchors.
        rectTransform.offsetMin = offset;
        rectTransform.offsetMax = offset;
    }

    public void Update()
    {
        AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
        // In any other state the panel neither blocks raycasts nor accepts input.
        if (!stateInfo.IsName("Open"))
        {
            _canvasGroup.blocksRaycasts = _canvasGroup.interactable = false;
            return;
        }

        _canvasGroup.blocksRaycasts = _canvasGroup.interactable = true;
    }
}
