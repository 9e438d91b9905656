/*
 * Turns a click into a flip of a two-state slider, or into a Shake animation while Activate(false)
 * has locked it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderToggleButton : MonoBehaviour
{
    public Slider m_Slider;
    
    [SerializeField] private Animator mSliderAnimator;

    private bool mIsActivated = true;

    public void ChangeSliderValue()
    {
        if (mIsActivated)
        {
            // Flips between 0 and 1: (0+1)%2 gives 1 and (1+1)%2 gives 0.
            m_Slider.value = (m_Slider.value + 1) % 2;
        }
        else if(mSliderAnimator != null)
        {
            mSliderAnimator.SetTrigger("Shake");
        }
    }

    public void Activate(bool aIsActive)
    {
        mIsActivated = aIsActive;
    }
}
