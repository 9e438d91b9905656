/*
 * Drives a button's Animator from pointer events and from calls by other code, through the bools
 * "Selected", "Disabled", "MouseOver" and "Pressed". The selected and disabled states are also
 * cached in fields, and OnEnable pushes them back to the Animator each time the object is enabled
 * again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonAnimator : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    private bool m_WasDisabled;
    private bool m_WasSelected;
    public Animator m_Animator;

    private bool m_Selected;

    public bool Selected
    {
        set
        {
            m_Selected = value;
            this.m_Animator.SetBool("Selected", m_Selected);
            m_WasSelected = m_Selected;
        }
        
    }

    void OnEnable()
    {
        // Unity Animators reset their parameters when their object is deactivated by default, so
        // without this re-apply a re-enabled button would lose its selected or disabled look.
        Selected = m_WasSelected;
        if (!m_WasDisabled)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    public void Enable()
    {
        this.m_Animator.SetBool("Disabled", false);
        m_WasDisabled = false;
    }

    public void Disable()
    {

        this.m_Animator.SetBool("Disabled", true);
        m_WasDisabled = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_Animator.SetBool("MouseOver", true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_Animator.SetBool("MouseOver", false);
        // Leaving the button also clears Pressed, so a press dragged off the button is not left
        // showing as pressed.
        m_Animator.SetBool("Pressed", false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_Animator.SetBool("Pressed", true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_Animator.SetBool("Pressed", false);
    }
}
